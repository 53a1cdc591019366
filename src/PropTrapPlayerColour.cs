/*
 * Recolours a trap prop with the acting player's material when the base trap accepts an action,
 * and hides or resets it when the player lets go. If the optional child transform is set, it
 * receives the material and is shown and hidden as an indicator; otherwise the prop's own renderer
 * is recoloured. Once a release has happened, the indicator's return on a later action is delayed
 * through Invoke.
 */
using UnityEngine;

public class PropTrapPlayerColour : PropTrap {

    // Defaults
    [SerializeField]
    [Space(5)]
    [Header("Player Colours")]
    Material m_materialDefault;

    // Player colours
    [SerializeField]
    Material[] m_materialPlayers;

    // Boss-only colours
    [SerializeField]
    Material m_materialBossOnlyPlayer;

    // Optional transform below the prop to apply the material to
    [SerializeField]
    Transform m_playerColourObject;

    static readonly float PLAYERRELEASEDINDICATOROFFTIMER = 0.15f;
    /// <summary>
    /// Set to the release delay by OnPlayerReleased and not cleared afterwards, so every action
    /// after the first release shows the indicator only after that delay.
    /// </summary>
    float m_playerReleasedIndicatorOffTimer;

    // PropTrap
    public override bool OnAction(Player actioner, bool altButton) {
        bool ok = base.OnAction(actioner, altButton);
        if (ok) {
            Material newColour = m_materialDefault;
            if (actioner.GetPlayerData().IsBossOnlyBot) {
                newColour = m_materialBossOnlyPlayer;
            }
            else {
                // Indexed by player id, so the array needs one material for each id that can act
                // here.
                newColour = m_materialPlayers[actioner.GetPlayerData().Id];
            }

            SetMaterial(m_playerColourObject == null ? transform : m_playerColourObject, newColour);

            if (m_playerReleasedIndicatorOffTimer > 0.0f) {
                Invoke("EnableIndicator", m_playerReleasedIndicatorOffTimer);
            }
            else if (m_playerColourObject != null) {
                m_playerColourObject.gameObject.SetActive(true);
            }
        }
        return ok;
    }

    // PropTrap
    protected override void OnPlayerReleased() {
        if (m_playerColourObject != null) {
            m_playerColourObject.gameObject.SetActive(false);
        }
        else {
            SetMaterial(m_playerColourObject == null ? transform : m_playerColourObject, m_materialDefault);
        }
        m_playerReleasedIndicatorOffTimer = PLAYERRELEASEDINDICATOROFFTIMER;
    }

    static void SetMaterial(Transform trans, Material material) {
        // The material is only set when it actually changes, and after a swap any ColorTinterBase
        // is told to reapply its tint.
        if (trans.GetComponent<Renderer>() != null && material != null && material != trans.GetComponent<Renderer>().material) {
            trans.GetComponent<Renderer>().material = material;

            ColorTinterBase colorTint = trans.GetComponent<ColorTinterBase>();
            if (colorTint != null) {
                colorTint.ReapplyTint();
            }
        }
    }

    void EnableIndicator() {
        if (m_playerColourObject != null) {
            m_playerColourObject.gameObject.SetActive(true);
        }
    }
}
