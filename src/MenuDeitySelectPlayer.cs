/*
 * A per-player deity picker. Start fills a main menu with a Random entry, one entry per non-trial
 * deity and a final Trials entry, while trial deities go to a separate trials menu. Each frame,
 * Update reads the selected entry of whichever menu is active and previews it through Set* methods
 * that return early when nothing changed, so animations are not restarted. Confirming an entry
 * arrives as the message named on that item; it resolves Random to a real deity, stores the deity
 * on the player and queues the DeitySelected state upward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuDeitySelectPlayer : MonoBehaviour
{

    /* VARIABLES */
    #region Variables

    [SerializeField]
    private string m_textRandomName = "Random";
    [SerializeField]
    private string m_textRandomDescription = "Follow a random deity";

    [SerializeField]
    private string m_textTrialName = "No-one";
    [SerializeField]
    private string m_textTrialDescription = "Taunt the gods, and face their wrath";

    /// <summary>
    /// A per-player-name replacement for the portrait, the displayed deity name and the flavour
    /// text. It applies only in the main menu, only when easter eggs are on, and only when the
    /// unlock named after the player is not locked.
    /// </summary>
    [Serializable]
    private class DeityOverride
    {
        public exSpriteAnimClip m_deityPortrait;
        public string m_playerName = string.Empty;
        public string m_deityName = string.Empty;
        public string m_deityText = string.Empty;
    }

    [SerializeField]
    private List<DeityOverride> m_deityOverrides = new List<DeityOverride>();

    private enum eMenuItemType
    {
        None,
        Deity,
        Random,
        Locked,
        Trials
    }

    [UnityEngine.SerializeField]
    private exSpriteAnimation m_portrait;
	[UnityEngine.SerializeField]
	private TextMesh m_name;
	[UnityEngine.SerializeField]
	private exSprite[] m_monsters;
    [UnityEngine.SerializeField]
    private GUIText m_text;
    [UnityEngine.SerializeField]
    private GUIText m_textFlavour;
    [UnityEngine.SerializeField]
    private MenuTextMenu m_menu;
    [UnityEngine.SerializeField]
    private MenuTextMenu m_menuTrials;

	public void SetPlayerId( int playerId )
	{
		m_playerId = playerId;
	}

    public void ResetMenu()
    {
        // Item 0 of the main menu is the Random entry.
        m_menu.SetSelectedItem(0);
        m_menuTrials.SetSelectedItem(0);
    }

	[UnityEngine.SerializeField]
	private exSpriteAnimClip m_deityPortraitRandom;
	[UnityEngine.SerializeField]
	private exSpriteAnimClip m_deityPortraitDefault;
	[UnityEngine.SerializeField]
	private exSpriteAnimClip m_deityPortraitLocked;
    [UnityEngine.SerializeField]
    private exSpriteAnimClip m_deityPortraitTrialsMenu;
    [SerializeField]
    private exSpriteAnimClip m_animPortraitTrials;

	[UnityEngine.SerializeField]
	private MenuItemImage m_prefabMenuItem;
	[UnityEngine.SerializeField]
	private MenuItemImage m_prefabMenuItemLocked;
    [UnityEngine.SerializeField]
    private MenuItemImage m_prefabMenuItemTrial;

    [SerializeField]
    private GameObject m_arrowL;
    [SerializeField]
    private GameObject m_arrowR;

    /// <summary>
    /// The unlock key, checked against the deity system's object, that opens the Trials entry.
    /// </summary>
    private static readonly string STR_UNLOCK_TRIALS = "Trials";
    private Deity m_deity = null;
	private int m_playerId = -1;
    /// <summary>
    /// The kind of entry now previewed; the Set* methods compare against it to skip work when
    /// called again for the same entry.
    /// </summary>
    private eMenuItemType m_selectedItemType;
    /// <summary>
    /// The deity last shown by the Random cycling, or -1 before the first pick.
    /// </summary>
    private int m_randomDietyIdPrev = -1;
    private float m_randomAnimTimer = 0;
    /// <summary>
    /// True while a player-name override is on screen; it suppresses the selection sound in
    /// OnSelect.
    /// </summary>
    private bool m_deityOverriden = false;

    #endregion

    /* MENU EVENTS */
    #region Menu Events

    void Start()
    {
        bool unlocked = false;
        MenuItemImage item = null;

        m_menu.SetPlayerId( m_playerId );
        m_menuTrials.SetPlayerId( m_playerId );

        // Entry 0 is Random, using the normal prefab and the MsgOnSelect handler.
        item = m_menu.AddItem(new MenuTextMenuItemData()
        {
            m_enabled = true,
            m_prefabMenuItem = m_prefabMenuItem,
            m_message = "MsgOnSelect"
        }) as MenuItemImage;
        item.SetAnim(m_deityPortraitRandom);

		var deities = SystemDeity.GetDeities();
		for ( int i = 0; i < deities.Count; i++ )
		{
            Deity deity = deities[i];
            unlocked = SystemDeity.GetUnlocked( deity );
            // Each deity goes to the trials menu or the main menu by its trial flag. Locked ones
            // get the locked prefab and the empty MsgOnSelectLocked handler, so confirming them
            // does nothing.
            MenuTextMenu menu = deity.GetIsTrial() ? m_menuTrials : m_menu;
            string messageName = unlocked ? (deity.GetIsTrial() ? "MsgOnSelectTrial" : "MsgOnSelect") : "MsgOnSelectLocked";
            MenuItemImage prefab = unlocked ? m_prefabMenuItem : m_prefabMenuItemLocked;

            item = menu.AddItem(new MenuTextMenuItemData()
            {
                m_enabled = true,
				m_prefabMenuItem = prefab,
                m_message = messageName
            }) as MenuItemImage;

            if (unlocked)
            {
                item.SetAnim(m_deityPortraitDefault);
            }
            else
            {
                item.SetAnim(m_deityPortraitLocked);
            }
		}

		// The Trials entry is appended last, which is why Update finds it at GetItemCount() - 1.
		unlocked = SystemUnlocks.GetUnlocked(Singleton<SystemDeity>.Instance.gameObject, STR_UNLOCK_TRIALS);
        item = m_menu.AddItem(new MenuTextMenuItemData()
        {
            m_enabled = true,
            m_prefabMenuItem = (unlocked ? m_prefabMenuItemTrial : m_prefabMenuItemLocked),
            m_message = (unlocked ? "MsgOnSelectTrials" : "MsgOnSelectLocked")
        }) as MenuItemImage;

        if (unlocked)
        {
            item.SetAnim(m_deityPortraitTrialsMenu);
        }
        else
        {
            item.SetAnim(m_deityPortraitLocked);
        }
	}

	void OnEnable()
	{
		if ( SystemTime.Unpausing )
		{
			return;
		}

        StartCoroutine(CoroutineFirstUpdateOnEnable());
	}

    IEnumerator CoroutineFirstUpdateOnEnable()
    {
        yield return Wait.WaitForEndOfFrame(this);

        PlayerData playerData = SystemPlayers.GetPlayer(m_playerId);
        // A bot confirms whatever main-menu entry is selected at the end of the enabling frame; if
        // that is Random, OnSelect resolves it to a random unlocked deity.
        if (playerData != null && playerData.IsBot == true)
        {
            OnSelect(false);
        }
    }

	void Update()
	{
        bool trials = m_menuTrials.gameObject.activeSelf;
        MenuTextMenu menu = trials ? m_menuTrials : m_menu;

        if (trials)
        {
            // The trials menu index is passed straight to GetTrialDeity, and trial previews never
            // allow a name override.
            SetDeity(SystemDeity.GetTrialDeity(menu.GetSelectedId()), false);
        }
        else
        {
            if (menu.GetSelectedId() == 0)
            {
                SetRandomDeity();
            }
            else if (menu.GetSelectedId() == menu.GetItemCount() - 1)
            {
                SetTrialsDeity();
            }
            else
            {
                // Main-menu entries between Random and Trials map to deity id equal to index minus
                // one; for example, entry 3 previews GetDeity(2).
                int id = menu.GetSelectedId() - 1;
                Deity deity = SystemDeity.GetDeity(id);
                SetDeity(deity, true);
            }
        }

        m_arrowL.SetActive(menu.HasPrevColumn());
        m_arrowR.SetActive(menu.HasNextColumn());

        // While Random is previewed, the portrait and monsters cycle every 0.15 s through unlocked
        // deities. Picks are redrawn until they differ from the previous one, so no deity shows
        // twice in a row, and m_deity stays null throughout.
        if (m_selectedItemType == eMenuItemType.Random)
        {
            m_randomAnimTimer -= Time.deltaTime;
            if (m_randomAnimTimer < 0)
            {
                int randomId = m_randomDietyIdPrev;
                while (randomId == m_randomDietyIdPrev)
                {
                    m_randomDietyIdPrev = SystemDeity.GetRandomUnlockedDeityId();
                }

                Deity deity = SystemDeity.GetDeity(m_randomDietyIdPrev);
                SetDeityPortrait(deity);
                SetDeityMonsters(deity);
                m_randomAnimTimer = 0.15f;
            }
        }
    }

    void MsgOnSelectTrials()
    {
        // Opening the trials list is passed to a parent as a state change rather than being a
        // deity choice.
        SendMessageUpwards("MsgQueueState", "DeityTrialSelect");
    }

    void MsgOnSelect()
    {
        OnSelect(false);
    }

    void MsgOnSelectTrial()
    {
        OnSelect(true);
    }

    void MsgOnSelectLocked()
    {
    }

    void OnSelect(bool trials)
    {
        Deity deity = null;
        if(!trials)
        {
            int id = m_menu.GetSelectedId() - 1;
            // Index -1 is the Random entry. A random unlocked deity is drawn and the menu
            // selection is moved onto its entry (id + 1), so the next Update previews the deity
            // that was actually chosen.
            if (id == -1)
            {   // Random deity selected, select a random deity
                id = SystemDeity.GetRandomUnlockedDeityId();
                m_menu.SetSelectedItem(id + 1);
            }

            if (id >= 0)
            {
                deity = SystemDeity.GetDeity(id);
                SetDeity(deity, true);
            }
        }
        else
        {
            deity = SystemDeity.GetTrialDeity(m_menuTrials.GetSelectedId());
            SetDeity(deity, false);
        }

        // Queued upward whether or not a deity was resolved.
        SendMessageUpwards("MsgQueueState", "DeitySelected");

        m_portrait.SendMessage("MsgPlaySpawnEffect");

        PlayerData playerData = SystemPlayers.GetPlayer(m_playerId);
        // The sound plays for human players only, when a deity was resolved, and not while an
        // override portrait is shown.
        if (!m_deityOverriden && playerData != null && playerData.IsBot == false && deity != null)
        {
            SystemAudio.Play(deity.GetSoundSelected());
        }
    }

	/* Other Methods */

    private void SetRandomDeity()
    {
        // The early return stops Update's per-frame call from replaying the default portrait and
        // resetting the texts.
        if (m_selectedItemType == eMenuItemType.Random)
        {
            return;
        }

        m_selectedItemType = eMenuItemType.Random;
        m_deity = null;
        m_portrait.PlayDefault();
        for (int i = 0; i < 3; i++)
        {
            m_monsters[i].gameObject.SetActive(false);
        }
        m_name.text = m_textRandomName;
        m_text.SetText(m_textRandomDescription);
        m_portrait.GetComponent<Glitch>().enabled = true;
    }

    private void SetTrialsDeity()
    {
        if (m_selectedItemType == eMenuItemType.Trials)
        {
            return;
        }

        // A locked Trials entry previews as locked instead.
        if (SystemUnlocks.GetLocked(Singleton<SystemDeity>.Instance.gameObject, STR_UNLOCK_TRIALS))
        {
            SetLockedDeity();
            return;
        }
        m_selectedItemType = eMenuItemType.Trials;
        m_deity = null;
        m_portrait.PlayDefault();
        for (int i = 0; i < 3; i++)
        {
            m_monsters[i].gameObject.SetActive(false);
        }
        m_name.text = m_textTrialName;
        m_text.SetText(m_textTrialDescription);
        m_portrait.GetComponent<Glitch>().enabled = true;
        // The trials clip is added to the portrait once, looked up by its name, and then played by
        // that name.
        if (m_portrait.GetAnimation(m_animPortraitTrials.name) == null)
        {
            m_portrait.AddAnimation(m_animPortraitTrials);
        }
        m_portrait.Play(m_animPortraitTrials.name);
    }

    private void SetLockedDeity()
    {
        if (m_selectedItemType == eMenuItemType.Locked)
        {
            return;
        }

        m_selectedItemType = eMenuItemType.Locked;
        m_deity = null;
        // Plays the portrait clip named DeityLocked by name; unlike the other previews, no clip is
        // added here first.
        m_portrait.Play("DeityLocked");
        for (int i = 0; i < 3; i++)
        {
            m_monsters[i].gameObject.SetActive(false);
        }
        m_name.text = "Locked";
        m_text.SetText("Deity\nnot yet discovered");
        m_portrait.GetComponent<Glitch>().enabled = false;
    }

    private void SetDeity(Deity deity, bool allowPlayerNameOverride)
    {
        // Skips repeat calls for the deity already shown, so Update can call this every frame.
        // After a Random or Trials preview m_deity is null, so a real deity is applied again.
        if (deity == m_deity)
        {
            if (m_selectedItemType == eMenuItemType.Deity || m_selectedItemType == eMenuItemType.Locked)
            {
                return;
            }
        }

        // A locked deity previews as locked and is not stored on the player.
        if (SystemDeity.GetLocked(deity))
        {
            SetLockedDeity();
            return;
        }

        m_selectedItemType = eMenuItemType.Deity;
        m_deity = deity;

        SetDeityPortrait(deity);
        SetDeityMonsters(deity);

        m_name.text = deity.GetName();
        m_text.SetText(deity.GetText());
        m_textFlavour.SetText(deity.GetTextFlavour());

        // Cleared for each newly applied deity and set again below only when an override is shown.
        m_deityOverriden = false;
        PlayerData playerData = SystemPlayers.GetPlayer(m_playerId);

        if(playerData != null && allowPlayerNameOverride && SystemMenu.GetEasterEggsEnabled())
        {
            // The match is by exact player name, and a matching entry is still dropped when the
            // unlock named after the player is locked.
            DeityOverride deityOverride = m_deityOverrides.Find(listDeity => listDeity.m_playerName == playerData.Name);
            if (deityOverride != null && SystemUnlocks.GetLocked(Singleton<SystemDeity>.Instance.gameObject, playerData.Name))
            {
                deityOverride = null;
            }
            // An override replaces the portrait, name and flavour text. The description text, the
            // monsters and the deity stored on the player stay those of the real deity.
            if (deityOverride != null)
            {
                m_deityOverriden = true;
                if (m_portrait.GetAnimation(deityOverride.m_deityPortrait.name) == null)
                {
                    m_portrait.AddAnimation(deityOverride.m_deityPortrait);
                }
                m_portrait.Play(deityOverride.m_deityPortrait.name);
                m_name.text = deityOverride.m_deityName;
                m_textFlavour.SetText(deityOverride.m_deityText);
            }
        }

        if (playerData != null)
        {
            // The player's deity follows the preview as the selection moves, not just on
            // confirmation.
            playerData.SetDeity( deity );
        }

        // The glitch effect stays on for the Random and Trials previews and is switched off here.
        m_portrait.GetComponent<Glitch>().enabled = false;
    }

    void SetDeityPortrait(Deity deity)
    {
        // Adds the deity's portrait clip once, keyed by clip name, then plays it.
        if (m_portrait.GetAnimation(deity.GetPortraitAnim().name) == null)
        {
            m_portrait.AddAnimation(deity.GetPortraitAnim());
        }
        m_portrait.Play(deity.GetPortraitAnim().name);
    }

    void SetDeityMonsters(Deity deity)
    {
        // Expects at least three entries in m_monsters, one per starting-monster slot.
        for (int i = 0; i < 3; i++ )
        {
            GameObject monsterPrefab = deity.GetStartingMonster(i);
            if ( monsterPrefab != null )
            {
                // The slot's exPlane is taken out of its exClipping while SetupPortrait changes
                // the sprite, then added back afterwards.
                exClipping monsterClipping = m_monsters[i].GetComponent<exClipping>();
                monsterClipping.RemovePlane(m_monsters[i].GetComponent<exPlane>());
                m_monsters[i].gameObject.SetActive(true);

                Player monsterPlayer = monsterPrefab.GetComponent<Player>();
                monsterPlayer.SetupPortrait(m_monsters[i], false);

                monsterClipping.AddPlane( m_monsters[i].GetComponent<exPlane>() );
            }
            else
            {
                // Slots without a starting monster are hidden.
                m_monsters[i].gameObject.SetActive( false );
            }
        }
    }

    #endregion
}
