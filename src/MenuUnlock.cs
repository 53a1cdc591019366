/*
 * Shows each unlock from SystemUnlocks in turn, driven by the states of a sibling
 * MenuStateMachine. "UnlockIn" fills the caption and icons for the current unlock.
 * "UnlockFinished" advances the index and returns to "UnlockIn" or moves on to "Finished".
 * "Finished" resets the new game and loads the main menu. Monster unlocks with an evolve parent
 * show the parent and child icons with an arrow.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuUnlock : MonoBehaviour
{
	[SerializeField] private	string				m_textStartingMonsterUnlock = "NEW MONSTER UNLOCKED";
	[SerializeField] private	string				m_textMonsterUnlock		= "NEW EVOLUTION UNLOCKED";
	[SerializeField] private	string				m_textUnlockPostFix		= " UNLOCKED";
	[SerializeField] private	exSpriteAnimation	m_icon					= null;
	[SerializeField] private	exSprite			m_iconMonster			= null;
	[SerializeField] private	exSprite			m_iconMonsterFrom		= null;
	[SerializeField] private	exSprite			m_monsterArrow			= null;
	[SerializeField] private	TextMesh			m_text					= null;

	private MenuStateMachine m_states = null;
	private List<SystemUnlocks.Unlock> m_unlocks = null;
	private int m_currUnlock = 0;
	private GUIText m_guiText = null;

	private void Start()
	{
		m_unlocks = Singleton<SystemUnlocks>.Get.GetLastUnlocks();

		m_states = GetComponent<MenuStateMachine>();
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateUpdateState(OnUpdateState);
		m_states.SetDelegateOnExitState(OnExitState);

		// With no active players, the debug unlock list replaces the one just read.
		if (SystemPlayers.GetNumActivePlayers() == 0)
		{
			m_unlocks = Singleton<SystemUnlocks>.Get.GetLastUnlocksDebug();
		}
		// When the TextMesh object carries no GUIText, captions are written to the TextMesh text
		// directly.
		m_guiText = m_text.GetComponent<GUIText>();
	}

	private void Update()
	{
	}

	private void OnEnterState(int oldStateId, string oldState)
	{
		switch (m_states.GetStateName())
		{
		case "UnlockIn":
		{
			string text = null;
			// m_currUnlock must index the list, so entering "UnlockIn" with an empty list throws.
			SystemUnlocks.Unlock unlock = m_unlocks[m_currUnlock];
			// The caption is the description, else the type, else the prefab name, followed by the
			// postfix and upper-cased; for example a type of "claw" gives "CLAW UNLOCKED".
			if (!string.IsNullOrEmpty(unlock.m_description))
			{
				text = (unlock.m_description + m_textUnlockPostFix).ToUpper();
			}
			else if (!string.IsNullOrEmpty(unlock.m_type))
			{
				text = (unlock.m_type + m_textUnlockPostFix).ToUpper();
			}
			else
			{
				text = (unlock.m_prefab.name + m_textUnlockPostFix).ToUpper();
			}

			// reset stuff
			m_icon.gameObject.SetActive(false);
			m_iconMonster.gameObject.SetActive(false);
			m_iconMonsterFrom.gameObject.SetActive(false);
			m_monsterArrow.gameObject.SetActive(false);

			// The icon comes from the unlock's animation when it has one, otherwise from the
			// prefab's sprite and material.
			if (unlock.m_iconAnimation != null)
			{
				m_icon.gameObject.SetActive(true);
				m_icon.AddAnimation(unlock.m_iconAnimation);
				m_icon.Play(unlock.m_iconAnimation.name);
			}
			else
			{
				exSprite sprite = unlock.m_prefab.GetComponent<exSprite>();
				if (sprite != null)
				{
					m_icon.gameObject.SetActive(true);
					m_icon.GetComponent<exSprite>().SetSprite(sprite.atlas, sprite.index, false);
					m_icon.GetComponent<Renderer>().material = sprite.GetComponent<Renderer>().sharedMaterial;
				}
			}

			// Player prefabs override the caption: a starting monster, or one without an evolve
			// parent, gets the starting text; otherwise the evolution text is shown.
			Player player = unlock.m_prefab.GetComponent<Player>();
			if (player != null)
			{
				text = m_textMonsterUnlock;

				if (SystemDeity.GetIsStartingMonster(player.gameObject))
				{
					text = m_textStartingMonsterUnlock;
				}
				else
				{
					Player parent = SystemPlayers.CalculateEvolveParent(player);
					if (parent != null)
					{
						text = m_textMonsterUnlock;

						m_icon.gameObject.SetActive(false);
						m_monsterArrow.gameObject.SetActive(true);
						// m_iconMonster copies whatever sprite m_icon currently holds, which is
						// the unlocked monster, while m_iconMonsterFrom shows the parent.
						exSprite prev = m_icon.GetComponent<exSprite>();
						m_iconMonster.gameObject.SetActive(true);
						m_iconMonster.SetSprite(prev.atlas, prev.index, false);
						m_iconMonster.GetComponent<Renderer>().material = prev.GetComponent<Renderer>().sharedMaterial;

						exSprite newSprite = parent.GetComponent<exSprite>();
						if (newSprite != null)
						{
							m_iconMonsterFrom.gameObject.SetActive(true);
							m_iconMonsterFrom.GetComponent<exSprite>().SetSprite(newSprite.atlas, newSprite.index, false);
							m_iconMonsterFrom.GetComponent<Renderer>().material = newSprite.GetComponent<Renderer>().sharedMaterial;
						}
					}
					else
					{
						text = m_textStartingMonsterUnlock;
					}
				}
			}

			if (m_guiText != null)
			{
				m_guiText.SetText(text);
			}
			else
			{
				m_text.text = text;
			}
		} break;
		case "UnlockFinished":
		{
			// Advancing past the last unlock ends the sequence; otherwise "UnlockIn" runs again
			// for the next entry.
			++m_currUnlock;

			if (m_currUnlock >= m_unlocks.Count)
			{
				m_states.SetState("Finished");
			}
			else
			{
				m_states.SetState("UnlockIn");
			}
		} break;
		case "Finished":
		{
			// load menu main!
			SystemMain.ResetNewGame();
			SystemMain.LoadLevel("SceneMenuMain");
		} break;
		}
	}

	private void OnUpdateState(int stateId, string state)
	{
	}

	private void OnExitState(int newStateId, string newState)
	{
	}
}
