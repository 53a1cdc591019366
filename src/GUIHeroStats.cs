/*
 * Shows the hero's three stats, the weapon name, the swappable powerup name and a vertical list of
 * artifact icons, and scrolls that list up and down when it holds more than five entries. Show
 * binds the player data and lays out the list. Update then refreshes the text every frame and
 * calls UpdateArtifactIcons, which rebuilds the icons only when the artifact count has changed.
 * Icons are pooled by index and surplus ones are deactivated, not removed. The scroll ratio, speed
 * and pause timer are shared by Show, UpdateArtifactIcons and UpdateArtifactText, and
 * UpdateArtifactText fades each label by its vertical position.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIHeroStats : MonoBehaviour
{
    [SerializeField]
    private TextMesh m_vitality;

    [SerializeField]
    private TextMesh m_strength;

    [SerializeField]
    private TextMesh m_agility;

    [SerializeField]
    private TextMesh m_weaponNoSplit;

    [SerializeField]
    private TextMesh m_weaponSplit1;

    [SerializeField]
    private TextMesh m_weaponSplit2;

    [SerializeField]
    private TextMesh m_spell;

    [SerializeField]
    private GameObject m_artifactIconPrefab;
    [SerializeField]
    private Transform m_artifactContainer;
    [SerializeField]
    private exClipping m_artifactClipper;

    private PlayerGameData m_player;

    [SerializeField]
    private float m_backgroundGuiOffset = 10.0f;
    [SerializeField]
    private Vector2 m_playerGuiOffset = new Vector2(0.0f, 12.0f);
    [SerializeField]
    private Vector2 m_playerGuiOffsetNoArtifacts = new Vector2(0.0f, 12.0f);

    [SerializeField]
    private float m_artifactSpacing = 4.0f;
    [SerializeField]
    private float m_artifactTextCutoffTop = 0.5f;
    [SerializeField]
    private float m_artifactTextCutoffBottom = -12.4f;
    [SerializeField]
    private float m_artifactFadeDist = 1.0f;
    [SerializeField]
    private float m_artifactsScrollSpeedMult = 1.0f;
    [SerializeField]
    private float m_artifactsScrollPauseTime = 1.0f;

    /// <summary>
    /// The pool only grows: index i always holds slot i. Each icon is parented, positioned and
    /// added to the clipper only when it is spawned.
    /// </summary>
    private List<GUIArtifactIcon> m_artifactIcons = new List<GUIArtifactIcon>();
    private int m_numArtifacts;
    /// <summary>
    /// The sign gives the direction: positive moves the container toward the scroll top, negative
    /// moves it back toward zero.
    /// </summary>
    private float m_artifactsScrollSpeed = 1.0f;
    private float m_artifactsScrollPauseTimer;
    /// <summary>
    /// Runs from 0 to 1 and is eased before lerping between y 0 and the scroll top.
    /// </summary>
    private float m_artifactPosRatio;

    /// <summary>
    /// Passing false forces a relabel of every icon even if the count is the same; Update passes
    /// true so the work happens only when the count changes.
    /// </summary>
    public void UpdateArtifactIcons(bool onlyIfCountChanged)
    {
        if (m_player == null)
            return;

        var artifacts = m_player.GetPowerups().FindAll(powerup => powerup.GetPurchasableType() == ePurchasableType.Artifact);

        bool changed = m_numArtifacts != artifacts.Count || !onlyIfCountChanged;

        if (changed)
        { 
            m_numArtifacts = artifacts.Count;

            for(int i = 0; i < m_numArtifacts; ++i)
            {
                var artifact = artifacts[i];

                GUIArtifactIcon icon = null;
                if(m_artifactIcons.Count > i)
                {
                    icon = m_artifactIcons[i];
                    icon.gameObject.SetActive(true);
                }
                else
                {
                    var iconObject = ExtentionsMethodsPool.Spawn(m_artifactIconPrefab);
                    icon = iconObject.GetComponent<GUIArtifactIcon>();
                    icon.GetTransform().parent = m_artifactContainer;
                    // Slot i sits i spacings below the container origin, so with spacing 4 the
                    // third icon is at y -8; the container alone is moved for centering and
                    // scrolling.
                    icon.GetTransform().localPosition = new Vector2(0.0f, i * -m_artifactSpacing);
                    m_artifactClipper.AddPlane(icon.m_planeBack);
                    m_artifactClipper.AddPlane(icon.m_plane);
                    m_artifactIcons.Add(icon);
                }
                    
                icon.m_text.text = string.IsNullOrEmpty(artifact.m_displayNameHud) ? artifact.m_displayName.ToUpper() : artifact.m_displayNameHud.ToUpper();
                if (artifact.GetGUIIcon() != null)
                {
                    if ((object)icon.m_anim.GetAnimation(artifact.GetGUIIcon().name) == null)
                    {
                        icon.m_anim.AddAnimation(artifact.GetGUIIcon());
                    }
                    icon.m_anim.Play(artifact.GetGUIIcon().name);
                    icon.m_sprite.enabled = true;
                }
                else
                    icon.m_sprite.enabled = false;
            }
            // Icons beyond the current count are hidden, not released, so a later increase can
            // reuse them.
            for (int i = m_numArtifacts; i < m_artifactIcons.Count; ++i)
            {
                m_artifactIcons[i].gameObject.SetActive(false);
            }

            // Only the per-frame path lands here. It jumps the list to its end with ratio 1, so
            // the next frame reverses direction and pauses before scrolling back.
            if (onlyIfCountChanged)
            {
                m_artifactsScrollPauseTimer = 0.0f;
                m_artifactPosRatio = 1.0f;
                m_artifactsScrollSpeed = CalcArtifactScrollSpeed();
                UpdateArtifactText(CalcArtifactScrollTop());
                if (m_numArtifacts == 1) //hud is repositioned here to avoid player jumping by perceived heigth change
                {                        //this also updates musicGUI and BossHeatlhbar position
                    SystemLevel.GetGUI().RepositionHeroStats();
                }
            }

        }

        // Example: 7 artifacts with spacing 4 give a scroll top of 8; the ratio moves at mult/2
        // per second, so each eased leg takes 2/mult seconds and is followed by the pause.
        if (m_numArtifacts > MAX_ARTIFACTS)
        {
            if (m_artifactsScrollPauseTimer > 0)
            {
                m_artifactsScrollPauseTimer -= Time.deltaTime;
            }
            else
            {
                Vector3 localPos = m_artifactContainer.localPosition;
                float scrollTop = CalcArtifactScrollTop();
                m_artifactPosRatio += Time.deltaTime * m_artifactsScrollSpeed;
                localPos.y = Mathf.Lerp(0.0f, scrollTop, Utils.EaseCubic(m_artifactPosRatio));
                // On reaching either end the ratio and position are clamped, the direction flips
                // and the pause timer restarts.
                if (m_artifactsScrollSpeed >= 0f)
                {                    
                    if (m_artifactPosRatio >= 1.0f)
                    {
                        m_artifactPosRatio = 1.0f;
                        localPos.y = scrollTop;
                        m_artifactsScrollSpeed = -CalcArtifactScrollSpeed();
                        m_artifactsScrollPauseTimer = m_artifactsScrollPauseTime;
                    }
                }
                else if (m_artifactPosRatio <= 0.0f)
                {
                    m_artifactPosRatio = 0.0f;
                    localPos.y = 0.0f;
                    m_artifactsScrollSpeed = CalcArtifactScrollSpeed();
                    m_artifactsScrollPauseTimer = m_artifactsScrollPauseTime;
                }
                m_artifactContainer.localPosition = new Vector2(0, localPos.y);
                UpdateArtifactText(localPos.y);
            }
        }
        else if (changed)
        {
            // Five or fewer icons are centered in the five-slot area; for example 3 artifacts with
            // spacing 4 give an offset of -(5-3)*0.5*4 = -4.
            float offset = -(MAX_ARTIFACTS - m_numArtifacts) * 0.5f * m_artifactSpacing;
            m_artifactContainer.localPosition = new Vector2(0.0f, offset);
            m_artifactPosRatio = 0.0f;
            UpdateArtifactText(offset);
        }
    }

    /// <summary>
    /// Declared as a float so the count differences below stay in float arithmetic.
    /// </summary>
    private static readonly float MAX_ARTIFACTS = 5;

    private float CalcArtifactScrollSpeed()
    {
        // Dividing by the overflow count keeps the travel speed near spacing*mult units per
        // second, however long the list is.
        return m_artifactsScrollSpeedMult / (m_numArtifacts - MAX_ARTIFACTS);
    }

    private float CalcArtifactScrollTop()
    {
        return m_artifactSpacing * (m_numArtifacts - MAX_ARTIFACTS);
    }

    /// <summary>
    /// Fades any label that is past the top or bottom cutoff over m_artifactFadeDist units.
    /// Example: a label at y -13 with bottom -12.4 and fade 1 gets alpha 1-0.6 = 0.4.
    /// </summary>
    private void UpdateArtifactText(float currPosY)
    {
        for (int i = 0; i < m_numArtifacts; ++i)
        {
            float localPosY = currPosY - i * m_artifactSpacing;
            float alpha = 1.0f;
            if (localPosY < m_artifactTextCutoffBottom)
            {
                alpha = Mathf.Clamp01(1.0f - ((m_artifactTextCutoffBottom - localPosY) / m_artifactFadeDist));
            }
            else if (localPosY > m_artifactTextCutoffTop)
            {
                alpha = Mathf.Clamp01(1.0f - ((localPosY - m_artifactTextCutoffTop) / m_artifactFadeDist));
            }

            m_artifactIcons[i].m_text.color = m_artifactIcons[i].m_text.color.WithAlpha(alpha);
            // Labels that reach zero alpha are switched off, not just made transparent.
            m_artifactIcons[i].m_text.gameObject.SetActive(alpha > 0);
        }
    }

    public bool IsShown()
    {
        return gameObject.activeSelf;
    }

	/// <summary>
	/// The first icon update sets the count before the scroll speed is computed, and the pause
	/// timer makes the list hold before it starts scrolling. The second update puts back the
	/// centering offset that the zeroed position overwrote when there are five or fewer artifacts.
	/// </summary>
	public void Show(PlayerData player)
	{
        gameObject.SetActive(true);
		m_player = player.GameData;
		UpdateText();
        UpdateArtifactIcons(false);
        m_artifactContainer.localPosition = Vector2.zero;
        m_artifactsScrollSpeed = CalcArtifactScrollSpeed();
        m_artifactPosRatio = 0.0f;
        m_artifactsScrollPauseTimer = m_artifactsScrollPauseTime;
        UpdateArtifactText(0.0f);
        UpdateArtifactIcons(false);
    }

	public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Update()
	{		
		UpdateText();
        UpdateArtifactIcons(true);
	}

    /// <summary>
    /// The amount is floored for display, so 7.9 shows as 7; values at or beyond the configured
    /// limits for the stat show MIN or MAX.
    /// </summary>
    public static string GetStatText(float amount, eHeroStatTypes type)
    {
        int i = Mathf.FloorToInt(amount);
        if (amount <= Constants.Get.m_heroStats[(int)type].m_min)
            return "MIN";
        else if (amount >= Constants.Get.m_heroStats[(int)type].m_max)
            return "MAX";
        else
            return i.ToString();
    }

    private void UpdateText()
	{
		// Nothing is shown until a player with weapon data is bound.
		if (m_player == null || m_player.GetWeaponData() == null)
		{
			return;
		}

        m_vitality.text = GetStatText(m_player.HeroVitality, eHeroStatTypes.Vitality);
        m_strength.text = GetStatText(m_player.HeroStrength, eHeroStatTypes.Strength);
        m_agility.text = GetStatText(m_player.HeroDexterity, eHeroStatTypes.Dexterity);

        // A non-empty prefix switches to the two-part layout: the prefix is upper-cased and the
        // postfix is shown as given.
        bool splitName = !string.IsNullOrEmpty(m_player.GetWeaponData().GetDisplayNamePrefix());

        m_weaponNoSplit.gameObject.SetActive(!splitName);
        m_weaponSplit1.gameObject.SetActive(splitName);
        m_weaponSplit2.gameObject.SetActive(splitName);

        if (splitName)
        {
            m_weaponSplit1.text = m_player.GetWeaponData().GetDisplayNamePrefix().ToUpper();
            m_weaponSplit2.text = m_player.GetWeaponData().GetDisplayNamePostfix();
        }
        else
        {
            m_weaponNoSplit.text = m_player.GetWeaponData().GetDisplayName();
        }

		m_spell.text = m_player.GetPowerupSwappablePrefab().GetDisplayName();
    }

    public float GetBackgroundGuiOffset()
    {
        return m_backgroundGuiOffset;
    }


    public Vector2 GetPlayerGuiOffset()
    {
        // The player offset depends only on whether at least one artifact is listed.
        return m_numArtifacts > 0 ? m_playerGuiOffset : m_playerGuiOffsetNoArtifacts;
    }

}
