/*
 * Drives one player's panel on the level results screen through a MenuStateMachine. Initialise
 * shows the name, level and vitae as they stood before this level. The states then flash the name,
 * count the level up to the game total, and let the player pick a monster and buy one of its
 * evolutions with vitae. Humans use two menus whose items send the Msg callbacks, while bots keep
 * picking a random affordable evolution until none is found and then go to Ready. Initialise must
 * run before any state is entered, since every stage reads m_data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuLevelResultsPlayer : MonoBehaviour
{
  //nodes
  [SerializeField] OverlayText m_name;
  [SerializeField] MenuLevelResultsHero m_hero;
  [SerializeField] ColorTinter m_heroBackground;

  [SerializeField] GameObject[] m_objectsToUsePlayerColour;

  [SerializeField] MenuFlashEffect[] m_nameFlashables;

  [SerializeField] OverlayText m_levelText;
  [SerializeField] GameObject m_levelTextEffect;

  [SerializeField] GUIBar m_levelBar;
  [SerializeField] MenuFlashEffect[] m_levelFlashables;

  [SerializeField] TextMesh m_vitaeTextNum;
  [SerializeField] MenuFlashEffect[] m_vitaeFlashables;

  [SerializeField] MenuTextMenu m_selectMonsterMenu;
  [SerializeField] MenuTextMenu m_selectUpgradeMenu;

  [SerializeField] GameObject m_upgradeTreePrev;
  [SerializeField] GameObject m_upgradeTreeOne;
  [SerializeField] GameObject m_upgradeTreeTwo;

  [SerializeField] exSprite m_upgradeMonsterSprite;

  [SerializeField] MenuItemMonster m_prefabMenuItemMonster;
  [SerializeField] MenuItemTextButton m_prefabMenuItemTextButton;

  //audio
  [SerializeField] AudioCue m_soundLevelResultPlayer;
  [SerializeField] AudioCue m_soundLevelResultLevel;
  [SerializeField] AudioCue m_upgradeSound;

  //tint amounts
  [SerializeField] Color m_heroTint = Color.white;
  [SerializeField] Color m_heroBackgroundTint = Color.white;

  /// <summary>
  /// Seconds between level ticks once counting has begun; the first tick waits 0.1s instead.
  /// </summary>
  [SerializeField] float m_levelIncreaseTime = 0.25f;
  MenuStateMachine m_stateMachine;
  int m_playerId;
  PlayerData m_data;

  /// <summary>
  /// The level shown so far, counted up one step at a time from the value before this level to the
  /// game total.
  /// </summary>
  float m_levelCurr;
  float m_levelIncreaseTimer;

  float m_vitaeCurr;

  /// <summary>
  /// Objects still waiting for the player colour; Update drops each one the first frame it is
  /// active in the hierarchy.
  /// </summary>
  List<GameObject> m_objectsToUsePlayerColourCopy = new List<GameObject>();

  GameObject m_owner;
  /// <summary>
  /// Index into the monster data list; the three monster items are the first three menu slots, so
  /// menu id and index match.
  /// </summary>
  int m_selectedMonster;
  /// <summary>
  /// Index into the chosen monster's evolved prefabs, not a menu slot; see the slot mapping in
  /// MsgOnSelectUpgrade.
  /// </summary>
  int m_selectedUpgrade;

  bool m_debug = false;

  void Awake()
  {
    m_stateMachine = GetComponent<MenuStateMachine>();
  }

  void Start()
  {
    // Until these delegates are set, state changes on the machine reach no handler in this panel.
    m_stateMachine.SetDelegateOnEnterState(OnEnterState);
    m_stateMachine.SetDelegateUpdateState(OnUpdateState);
  }

  public void Initialise(GameObject owner, int playerId, bool debug)
  {
    m_owner = owner;
    m_debug = debug;
    m_playerId = playerId;
    m_data = SystemPlayers.GetPlayer(m_playerId);

    //set player name
    if(m_name && m_data.Name != string.Empty)
    {
      m_name.SetText(m_data.Name);
    }

    // Inactive players get no stats, hero or menu setup unless debugging, though the colour list
    // is still filled below.
    if (m_data.IsActive || m_debug)
    {
      //get level and vitae amount to use
      m_levelCurr = GetStatOld(PlayerStats.eStat.Level);
      // Spendable vitae before this level: for example, 30 earned and 12 spent gives 18.
      m_vitaeCurr = GetStatOld(PlayerStats.eStat.VitaeEarned) - GetStatOld(PlayerStats.eStat.VitaeSpent);

      //set level and vitae values
      m_levelBar.SetValue(Mathf.Min(10.0f, m_levelCurr));
      m_levelBar.SetMax(Mathf.Min(10.0f, m_levelCurr));

      m_levelText.SetText(Mathf.FloorToInt(m_levelCurr).ToString());
      m_vitaeTextNum.text = Mathf.FloorToInt(m_vitaeCurr).ToString();

      //init actor stuff
      m_hero.Initialise(m_playerId);
      // These tints stay on until CoroutineNameFlash removes them by the same colours.
      m_hero.GetComponent<ColorTinterBase>().AddTint(m_heroTint, 100000.0f);
      m_heroBackground.AddTint(m_heroBackgroundTint, 100000.0f);

      m_name.GetComponent<MenuFlashEffect>().StartFlash(m_heroBackgroundTint, 1.0f);

      m_stateMachine.SetPlayerId(m_playerId);
      m_selectMonsterMenu.SetPlayerId(m_playerId);
      m_selectUpgradeMenu.SetPlayerId(m_playerId);
    }

    // The list is a copy, so Update can remove entries without altering the serialized array.
    m_objectsToUsePlayerColourCopy.AddRange(m_objectsToUsePlayerColour);
  }

  //state machine
  public void SetState(string stateName)
  {
    m_stateMachine.SetState(stateName);
  }

  public string GetStateName()
  {
    return m_stateMachine.GetStateName();
  }

  public PlayerData GetPlayerData()
  {
    return m_data;
  }

  //
  public void AddVitae(float amount)
  {
    // Only the displayed total changes here; no player data is written.
    m_vitaeCurr += amount;
    m_vitaeTextNum.text = Mathf.FloorToInt(m_vitaeCurr).ToString();

    foreach (MenuFlashEffect flashable in m_vitaeFlashables)
    {
      flashable.Flash(Color.white, 1.1f, 0.1f);
    }
  }

  /// <summary>
  /// Returns the value before this level: the game total minus what this level added, so a game
  /// level of 7 with 2 gained this level gives 5. In debug the level is faked as playerId + 1.
  /// </summary>
  float GetStatOld(PlayerStats.eStat stat)
  {
    //?!?! so much hack
    if(m_debug && stat == PlayerStats.eStat.Level)
    {
      return (m_playerId + 1) * 1;
    }

    return m_data.StatsGame.GetStat(stat) - m_data.StatsLevel.GetStat(stat);
  }

  /// <summary>
  /// Returns the total that the level counter climbs to. In debug it is the faked old level plus
  /// playerId + 1, so player 1 counts from 2 to 4.
  /// </summary>
  float GetStatTotal(PlayerStats.eStat stat)
  {
    //?!?! so much hack
    if (m_debug && stat == PlayerStats.eStat.Level)
    {
      return GetStatOld(stat)+m_playerId + 1;
    }

    return m_data.StatsGame.GetStat(stat);
  }

  void Update()
  {
    // Walks backwards so RemoveAt does not skip the next entry. Inactive objects stay queued;
    // active ones are removed whether or not they had a TextMesh to colour, and uncoloured if
    // m_data is still null.
    for(int i = (m_objectsToUsePlayerColourCopy.Count-1); i >= 0;i--)
    {
      if (m_objectsToUsePlayerColourCopy[i].activeInHierarchy == false)
        continue;

        TextMesh text = m_objectsToUsePlayerColourCopy[i].GetComponent<TextMesh>();
        if(text != null && m_data != null)
        {
          text.color = m_data.Setup.m_colourLevelResults;
        }

        m_objectsToUsePlayerColourCopy.RemoveAt(i);
    }
  }

  //state callbacks
  void OnEnterState(int oldStateId, string oldState)
  {
    // The callback's arguments are unused; the machine's current state name picks the branch.
    switch (m_stateMachine.GetStateName())
    {
      case "Intro":
        break; //continue

      case "IntroDone":
        break; //continue
      
      case "NameFlash":
      {
        // StartCoroutine cannot run on an inactive object, and the coroutine is what moves on to
        // Level, so an inactive panel stays in NameFlash.
        if (gameObject.activeInHierarchy)
          StartCoroutine(CoroutineNameFlash());
      }
        break; //continue
        
      case "Level": //flash level and increment
        {
          // The first tick comes after 0.1s, and the counter restarts from the value before this
          // level.
          m_levelIncreaseTimer = 0.1f;
          m_levelCurr = GetStatOld(PlayerStats.eStat.Level);
        }
        break; //continue

      case "UpgradeIntro":
        break;

      case "Upgrade":
        break;

      case "SelectMonster":
        {
          //don't show for bots
          if (!m_data.IsBot)
          {
            m_selectMonsterMenu.Clear();

            // Exactly three monster slots are built, so GetMonsterData must hold at least three
            // entries.
            for (int i = 0; i < 3; i++)
            {
              MenuTextMenuItemData newItemData = new MenuTextMenuItemData();
              newItemData.m_enabled = true;
              newItemData.m_message = "MsgOnSelectMonster";
              newItemData.m_prefabMenuItem = m_prefabMenuItemMonster;
              MenuTextMenuItem newItem = m_selectMonsterMenu.AddItem(newItemData);

              MenuItemMonster menuMonster = newItem as MenuItemMonster;
              if (menuMonster != null)
              {
                PlayerMonsterData data = m_data.GameData.GetMonsterData()[i];
                menuMonster.SetMonster(data.GetPrefab().GetComponent<Player>(), m_data);
              }
            }

            m_selectMonsterMenu.AddItem(new MenuTextMenuItemData { m_enabled = true, m_text = "READY", m_message = "MsgOnReady", m_prefabMenuItem = m_prefabMenuItemTextButton});

            // Restores the last chosen monster, so coming back from an upgrade keeps the cursor on
            // it.
            m_selectMonsterMenu.SetSelectedItem(m_selectedMonster);
          }
          else
          {
            // Up to three attempts each pick a random monster, repeats possible, and scan all of
            // its evolutions from a random start, wrapping round. The first one that is affordable
            // and unlocked is taken, though a circular evolution passes only on a 2% roll.
            int monsterToUpgrade = -1;
            int prefabToUpgrade = -1;

            for (int monsterCount = 0; monsterCount < 3 && (monsterToUpgrade < 0 && prefabToUpgrade < 0); monsterCount++)
            {
              int monster = Random.Range(0, 3);
              PlayerMonsterData monsterData = m_data.GameData.GetMonsterData()[monster];

              if (monsterData != null)
              {
                int prefabStart = Random.Range(0, monsterData.GetEvolvedPrefabs().Length);
                for (int prefabCount = 0; prefabCount < monsterData.GetEvolvedPrefabs().Length && (monsterToUpgrade < 0 && prefabToUpgrade < 0); prefabCount++)
                {
                  Player targetPrefab = monsterData.GetEvolvedPrefabs()[prefabStart];

                  //check we can afford the prefab
                  if ((m_data.GameData.Vitae >= targetPrefab.GetEvolveCost(m_data.GameData, monsterData.GetPrefab())) && SystemUnlocks.GetUnlocked(targetPrefab.gameObject))
                  {
                    //check circular
                    if (!targetPrefab.GetIsEvolveCircular(monsterData.GetPrefab()) || (Random.value < 0.02f))
                    {
                      monsterToUpgrade = monster;
                      prefabToUpgrade = prefabStart;
                    }
                  }

                  // Wrapping to 0 checks every prefab once; with 2 prefabs starting at 1, the
                  // order is 1 then 0.
                  prefabStart++;
                  if (prefabStart >= monsterData.GetEvolvedPrefabs().Length)
                  {
                    prefabStart = 0;
                  }
                }

                monster++;
                if (monster >= 3)
                {
                  monster = 0;
                }
              }
            }

            if (monsterToUpgrade >= 0 && prefabToUpgrade >= 0)
            {
              m_stateMachine.SetState("SelectUpgrade");

              m_selectedMonster = monsterToUpgrade;
              m_selectedUpgrade = prefabToUpgrade;

              // Converts the prefab index to its menu slot. With one evolution the layout is
              // blank, prefab, so prefab 0 sits in slot 1; with two it is prefab, blank, prefab,
              // so prefab 1 moves to slot 2 and prefab 0 stays in slot 0.
              if (prefabToUpgrade > 0 || m_data.GameData.GetMonsterData()[m_selectedMonster].GetEvolvedPrefabs().Length == 1)
              {
                prefabToUpgrade++;
              }

              // Pads with plain items so that slot 2 exists for SetSelectedItem whenever the menu
              // holds fewer than three.
              while (m_selectUpgradeMenu.GetItemCount() < 3)
              {
                m_selectUpgradeMenu.AddItem(new MenuTextMenuItemData { m_enabled = true });
              }

              m_selectUpgradeMenu.SetSelectedItem(prefabToUpgrade);

              // Reuses the human handler, which reads the slot back, spends the vitae and moves to
              // Upgrading.
              MsgOnSelectUpgrade();
            }
            else
            {
              // No affordable upgrade was found, so the bot goes straight to Ready.
              MsgOnReady();
            }
          }
        }
        break; //continue

      case "SelectUpgrade":
        {
          PlayerMonsterData monsterData = m_data.GameData.GetMonsterData()[m_selectedMonster];
          if (monsterData != null)
          {
            Player[] ugradeArray = monsterData.GetEvolvedPrefabs();
            int upgradeCount = ugradeArray.Length;

            // The tree shows a link back unless this is a starting monster, plus a one- or
            // two-branch shape matching the evolution count.
            m_upgradeTreePrev.SetActive(!m_data.GameData.GetDeity().IsStartingMonster(monsterData.GetPrefab()));
            m_upgradeTreeOne.SetActive(upgradeCount == 1);
            m_upgradeTreeTwo.SetActive(upgradeCount == 2);

            m_selectUpgradeMenu.Clear();

            // With one evolution the items are blank, monster, blank, blank, BACK; with two they
            // are monster, blank, monster, blank, BACK. BACK is the fifth item in both cases.
            if(upgradeCount == 1)
            {
              m_selectUpgradeMenu.AddItem(new MenuTextMenuItemData { m_enabled = false, m_text = string.Empty, m_prefabMenuItem = null});
            }

            for (int i = 0; i < upgradeCount; i++)
            {
              MenuTextMenuItemData newItemData = new MenuTextMenuItemData();
              newItemData.m_enabled = true;
              newItemData.m_message = "MsgOnSelectUpgrade";
              newItemData.m_prefabMenuItem = m_prefabMenuItemMonster;
              MenuTextMenuItem newItem = m_selectUpgradeMenu.AddItem(newItemData);

              MenuItemMonster menuMonster = newItem as MenuItemMonster;
              if (menuMonster != null)
              {
                menuMonster.SetMonsterPurchasable(ugradeArray[i], m_data, monsterData);
              }

              m_selectUpgradeMenu.AddItem(new MenuTextMenuItemData { m_enabled = false, m_text = string.Empty, m_prefabMenuItem = null});
            }

            if (upgradeCount == 1)
            {
              m_selectUpgradeMenu.AddItem(new MenuTextMenuItemData { m_enabled = false, m_text = string.Empty, m_prefabMenuItem = null});
            }


            m_selectUpgradeMenu.AddItem(new MenuTextMenuItemData { m_enabled = true, m_text = "BACK", m_message = "MsgOnBack", m_prefabMenuItem = m_prefabMenuItemTextButton});

            // Disabled blanks are skipped, so the cursor starts on the first evolution.
            m_selectUpgradeMenu.SelectFirstEnabledItem();

            //set up sprite
            exSprite sprite = monsterData.GetPrefab().GetComponent<exSprite>();
            // The preview shows the current monster's sprite and takes its shared material.
            m_upgradeMonsterSprite.SetSprite(sprite.atlas, sprite.index, false);
            m_upgradeMonsterSprite.GetComponent<Renderer>().material = sprite.GetComponent<Renderer>().sharedMaterial;
          }
        }
        break; //continue
        
      case "SelectUpgradeMaxed":
        {
          PlayerMonsterData monsterData = m_data.GameData.GetMonsterData()[m_selectedMonster];
          if (monsterData != null)
          {
            // Same five-slot shape, but only BACK is enabled, for a monster with no further
            // evolution.
            m_selectUpgradeMenu.Clear();

            //Fill menu spots
            m_selectUpgradeMenu.AddItem(new MenuTextMenuItemData { m_enabled = false, m_text = string.Empty, m_prefabMenuItem = null});
            m_selectUpgradeMenu.AddItem(new MenuTextMenuItemData { m_enabled = false, m_text = string.Empty, m_prefabMenuItem = null});
            m_selectUpgradeMenu.AddItem(new MenuTextMenuItemData { m_enabled = false, m_text = string.Empty, m_prefabMenuItem = null});
            m_selectUpgradeMenu.AddItem(new MenuTextMenuItemData { m_enabled = false, m_text = string.Empty, m_prefabMenuItem = null});

            m_selectUpgradeMenu.AddItem(new MenuTextMenuItemData { m_enabled = true, m_text = "BACK", m_message = "MsgOnBack", m_prefabMenuItem = m_prefabMenuItemTextButton});

            m_selectUpgradeMenu.SelectFirstEnabledItem();

            //set up sprite
            exSprite sprite = monsterData.GetPrefab().GetComponent<exSprite>();
            m_upgradeMonsterSprite.SetSprite(sprite.atlas, sprite.index, false);
            m_upgradeMonsterSprite.GetComponent<Renderer>().material = sprite.GetComponent<Renderer>().sharedMaterial;
          }
        }
        break; //continue

      case "Upgrading":
        {
          // The coroutine leaves Upgrading by itself when its animation ends.
          StartCoroutine(CoroutineUpgradeMonster());
        }
        break;

      case "Ready":
        break; //continue

      default:
        break; //continue
    }
  }

  void OnUpdateState(int stateID, string state)
  {
    switch (state)
    {
      case "Level":
        {
          // Each tick adds one level after m_levelIncreaseTime, plays a sound, tells the owner and
          // flashes; once the total is reached the state becomes LevelDone, so going from 5 to 7
          // takes two ticks.
          if (m_levelCurr < GetStatTotal(PlayerStats.eStat.Level))
          {
            m_levelIncreaseTimer -= Time.deltaTime;
            if (m_levelIncreaseTimer <= 0.0f)
            {
              //increase sound
              if (m_soundLevelResultLevel != null)
              {
                m_soundLevelResultLevel.Play();
              }

              m_levelIncreaseTimer = m_levelIncreaseTime;
              ++m_levelCurr;
              // Only the bar's maximum follows the count; its value stays where Initialise set it.
              m_levelBar.SetMax(Mathf.Min(10.0f, m_levelCurr));
              m_levelText.SetText(Mathf.FloorToInt(m_levelCurr).ToString());

              // Needs m_owner, which is set only by Initialise.
              m_owner.SendMessage("MsgOnAddLevel");

              foreach (MenuFlashEffect flashable in m_levelFlashables)
              {
                flashable.Flash(Color.white, 1.0f, 0.1f);
              }

              //spawn effect
              if (m_levelTextEffect != null)
              {
                // The effect spawns at the level text offset by -1 on z.
                Instantiate(m_levelTextEffect, m_levelText.transform.position + Vector3.back, Quaternion.identity);
              }
            }
          }
          else
          {
            SetState("LevelDone");
          }
        }
        break;

      case "Upgrade":
        break;

      case "Ready": //do nothing, parent script moves on next tick
        break;

      default:
        break; //continue
    }
  }

  //flash name coroutine
  IEnumerator CoroutineNameFlash()
  {
    // After half a second the hero runs, the tints from Initialise are lifted, and the name
    // flashables flash twice 0.1s apart before the state moves to Level.
    yield return Wait.WaitForTime(this, 0.5f);

    //run characters
    m_hero.Run();
    m_hero.GetComponent<ColorTinterBase>().RemoveTint(m_heroTint);
    m_heroBackground.RemoveTint(m_heroBackgroundTint);

    //remove tint from text
    m_name.GetComponent<MenuFlashEffect>().EndFlash();

    //play name sound
    if (m_soundLevelResultPlayer != null)
    {
      m_soundLevelResultPlayer.Play();
    }

    //flash stuff
    for (int i = 0; i < 2; i++)
    {
      foreach (MenuFlashEffect flashable in m_nameFlashables)
      {
        flashable.Flash(Color.white, 1.1f, 0.05f);
      }

      yield return Wait.WaitForTime(this, 0.1f);
    }

    m_stateMachine.SetState("Level");
  }

  /// <summary>
  /// Flickers between the current and chosen evolution sprites with gaps growing from 0.1s to 0.3s
  /// and ends on the new one. It then evolves the data and rests a second before picking the next
  /// state.
  /// </summary>
  IEnumerator CoroutineUpgradeMonster()
  {
    PlayerMonsterData monsterData = m_data.GameData.GetMonsterData()[m_selectedMonster];
    if (monsterData != null)
    {
      exSprite m_upgradingFrom = monsterData.GetPrefab().GetComponent<exSprite>();
      // m_selectedUpgrade must already be a prefab index, as MsgOnSelectUpgrade leaves it.
      exSprite m_upgradingTo = monsterData.GetEvolvedPrefabs()[m_selectedUpgrade].GetComponent<exSprite>();

      //play sound?
      if (m_upgradeSound != null)
      {
        m_upgradeSound.Play();
      }

      //swap to new monster
      yield return Wait.WaitForTime(this, 0.1f);
      m_upgradeMonsterSprite.SetSprite(m_upgradingTo.atlas, m_upgradingTo.index, false);
      m_upgradeMonsterSprite.GetComponent<Renderer>().material = m_upgradingTo.GetComponent<Renderer>().sharedMaterial;
      yield return Wait.WaitForTime(this, 0.1f);
      m_upgradeMonsterSprite.SetSprite(m_upgradingFrom.atlas, m_upgradingFrom.index, false);
      m_upgradeMonsterSprite.GetComponent<Renderer>().material = m_upgradingFrom.GetComponent<Renderer>().sharedMaterial;
      yield return Wait.WaitForTime(this, 0.15f);
      m_upgradeMonsterSprite.SetSprite(m_upgradingTo.atlas, m_upgradingTo.index, false);
      m_upgradeMonsterSprite.GetComponent<Renderer>().material = m_upgradingTo.GetComponent<Renderer>().sharedMaterial;
      yield return Wait.WaitForTime(this, 0.15f);
      m_upgradeMonsterSprite.SetSprite(m_upgradingFrom.atlas, m_upgradingFrom.index, false);
      m_upgradeMonsterSprite.GetComponent<Renderer>().material = m_upgradingFrom.GetComponent<Renderer>().sharedMaterial;
      yield return Wait.WaitForTime(this, 0.2f);
      m_upgradeMonsterSprite.SetSprite(m_upgradingTo.atlas, m_upgradingTo.index, false);
      m_upgradeMonsterSprite.GetComponent<Renderer>().material = m_upgradingTo.GetComponent<Renderer>().sharedMaterial;
      yield return Wait.WaitForTime(this, 0.2f);
      m_upgradeMonsterSprite.SetSprite(m_upgradingFrom.atlas, m_upgradingFrom.index, false);
      m_upgradeMonsterSprite.GetComponent<Renderer>().material = m_upgradingFrom.GetComponent<Renderer>().sharedMaterial;
      yield return Wait.WaitForTime(this, 0.3f);
      m_upgradeMonsterSprite.SetSprite(m_upgradingTo.atlas, m_upgradingTo.index, false);
      m_upgradeMonsterSprite.GetComponent<Renderer>().material = m_upgradingTo.GetComponent<Renderer>().sharedMaterial;

      //actually evolve
      monsterData.Evolve(m_selectedUpgrade);

      //have a little rest
      yield return Wait.WaitForTime(this, 1.0f);

      //exit
      if (!m_data.IsBot)
      {
        // Humans return to upgrading the same monster entry, or to the maxed view once it has
        // nothing left; bots go back to SelectMonster to look for another upgrade.
        if (monsterData.GetHasEvolution())
        {
          m_stateMachine.SetState("SelectUpgrade");
        }
        else
        {
          m_stateMachine.SetState("SelectUpgradeMaxed");
        }
      }
      else
      {
        m_stateMachine.SetState("SelectMonster");
      }
    }

    yield break;
  }

  void MsgOnSelectMonster()
  {
    // The menu id is used directly as the monster index, which holds because the three monster
    // items come first; READY sends MsgOnReady instead.
    m_selectedMonster = m_selectMonsterMenu.GetSelectedId();

    PlayerMonsterData monsterData = m_data.GameData.GetMonsterData()[m_selectedMonster];
    if (monsterData != null)
    {
      if (monsterData.GetHasEvolution())
      {
        m_stateMachine.SetState("SelectUpgrade");
      }
      else
      {
        m_stateMachine.SetState("SelectUpgradeMaxed");
      }
    }
  }

  void MsgOnReady()
  {
    m_stateMachine.SetState("Ready");
  }

  void MsgOnSelectUpgrade()
  {
    // Maps the menu slot back to a prefab index: slots 1 and 2 become 0 and 1, and slot 0 stays 0.
    m_selectedUpgrade = m_selectUpgradeMenu.GetSelectedId();

    if(m_selectedUpgrade > 0)
    {
      m_selectedUpgrade--;
    }

    PlayerMonsterData monsterData = m_data.GameData.GetMonsterData()[m_selectedMonster];
    // An index outside the prefab array, or a purchase SpendVitae refuses, leaves the state
    // unchanged.
    if (monsterData != null && monsterData.GetEvolvedPrefabs().IsIndexValid(m_selectedUpgrade))
    {
      Player upgradePrefab = monsterData.GetEvolvedPrefabs()[m_selectedUpgrade];
      if(m_data.GameData.SpendVitae(upgradePrefab.GetEvolveCost(m_data.GameData, monsterData.GetPrefab())))
      {
        // Shows the remaining vitae from game data, replacing the value counted on screen.
        m_vitaeTextNum.text = Mathf.FloorToInt(m_data.GameData.Vitae).ToString();
        m_stateMachine.SetState("Upgrading");
      }
    }
  }

  void MsgOnBack()
  {
    // Returns to the monster menu, whose enter step restores the last chosen monster.
    m_stateMachine.SetState("SelectMonster");
  }
}
