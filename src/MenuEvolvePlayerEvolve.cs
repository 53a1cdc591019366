/*
 * Runs one player's evolve menu, which shows the current monster in the centre and up to two
 * evolution choices on a left hand (menu item 0) and a right hand (item 1); items 2 and 3 are the
 * bottom row. Initialise loads the player data and OnShow resets the view, builds the menu and
 * starts a timed spawn sequence. Each frame, Update reacts when the menu selection changes by
 * switching the reticule and starting select or deselect coroutines, then moves both hands toward
 * their target heights. MsgLeft and MsgRight try to spend vitae and tell the owner to switch
 * state. OnEvolve plays the evolve sequence, which evolves the monster data, swaps the sprite and
 * either rebuilds the hands or shows the peak-reached marker.
 */
using System;
using System.Collections;
using UnityEngine;

public class MenuEvolvePlayerEvolve : MonoBehaviour
{
    /// <summary>
    /// Per-hand view state. The serialized references are set in the inspector; the hidden fields
    /// are filled by ResetHand or updated at runtime.
    /// </summary>
    [Serializable]
    private class HandData
    {
        public Transform m_container;
        public AnimStateMachine m_states;
        public TextMesh m_textCost;
        public GameObject m_lockIcon;
        public exSprite m_monster;
        public GameObject m_outline;
        public GameObject m_smokeDropper;

        /// <summary>
        /// These cached components stay null until ResetHand runs from OnShow, so coroutines that
        /// use them depend on OnShow having run first.
        /// </summary>
        [HideInInspector] public ColorTinterBase m_tint;
        [HideInInspector] public Transform m_monsterTransform;
        [HideInInspector] public exSpriteAnimation m_monsterAnim;
        [HideInInspector] public ColorTinterBase m_monsterTint;

        /// <summary>
        /// Lock and affordability are refreshed by SetupMonsterElements and UpdateMonsterHandData.
        /// Update reads them to choose the "locked" or "not enough" text.
        /// </summary>
        [HideInInspector] public bool m_locked;
        [HideInInspector] public bool m_selected;
        /// <summary>
        /// Seconds since m_selected last changed. It sets the phase of the selected bob and the
        /// 0.42 s dip window in UpdateHandHeight.
        /// </summary>
        [HideInInspector] public float m_selectedStateTime;
        /// <summary>
        /// m_height is the current unsnapped height, and the spring in UpdateHandHeight moves it
        /// toward m_targetHeight.
        /// </summary>
        [HideInInspector] public float m_height;
        [HideInInspector] public float m_targetHeight;
        /// <summary>
        /// Starts true, so the "not enough" text does not flash before real cost data has been
        /// read.
        /// </summary>
        [HideInInspector] public bool m_canAfford = true;
    };

    [SerializeField] private AnimStateMachine m_selectionReticule;

    [SerializeField] private GameObject m_containerWrath;
    [SerializeField] private TextMesh m_textWrath;
    /// <summary>
    /// Shown instead of the wrath amount while a locked hand is selected.
    /// </summary>
    [SerializeField] private string m_stringLocked = "locked";
    [SerializeField] private string m_stringCantAfford = "not enough";
    /// <summary>
    /// Half-period of the "not enough" blink. With 0.7 the text is visible in the second half of
    /// each 1.4 s cycle.
    /// </summary>
    [SerializeField] private float m_cantAffordFlashTime = 0.7f;
    [SerializeField] private TextMesh m_textCantBuy;
    [SerializeField] private AudioCue m_soundCantBuy;
    [SerializeField] private GameObject m_textBack;

    /// <summary>
    /// The centre sprite for the current monster. Awake caches its transform and its animation
    /// component.
    /// </summary>
    [SerializeField] private exSprite m_monsterCurr;

    private Transform m_monsterTransformCurr;
    private exSpriteAnimation m_monsterAnimCurr;

    [SerializeField] private MenuButtonMenu m_menu;
    /// <summary>
    /// Index 0 is spawned before the monster sprite is swapped and index 1 after it, so at least
    /// two entries are needed.
    /// </summary>
    [SerializeField] private GameObject[] m_prefabEvolveEffects;
    /// <summary>
    /// Shown only when the current monster has no further evolution.
    /// </summary>
    [SerializeField] private AnimStateMachine m_peakReached;

    [SerializeField] private HandData m_handLeft = new HandData();
    [SerializeField] private HandData m_handRight = new HandData();

    [Header("Hand motion")]
    [SerializeField] private float m_handHeightUnselected;
    [SerializeField] private float m_handHeightSelected;
    [SerializeField] private float m_handHeightEvolve;
    /// <summary>
    /// Bob amplitude and angular rate for the selected hand: target + m_handSinMag * sin(time *
    /// m_handSinDelta).
    /// </summary>
    [SerializeField] private float m_handSinMag;
    [SerializeField] private float m_handSinDelta;
    /// <summary>
    /// Multiplied by Time.deltaTime to give the fraction of the remaining gap closed each frame.
    /// </summary>
    [SerializeField] private float m_heightSpringSpeed;

    [Header("Colours")]
    [SerializeField] private Color m_colourBlack = Color.black;
    [SerializeField] private Color m_colourRed = Color.red;
    [SerializeField] private Color m_colourWhite = Color.white;
    /// <summary>
    /// Purple is the silhouette tint for locked hand monsters. Hot pink and light purple colour the
    /// cost text when it is affordable or not.
    /// </summary>
    [SerializeField] private Color m_colourPurple = Color.blue;
    [SerializeField] private Color m_colourHotPink = Color.red;
    [SerializeField] private Color m_colourLightPurple = Color.blue;

    /// <summary>
    /// Receives Constants.MSG_SETSTATE messages through SendMessage.
    /// </summary>
    private GameObject m_owner;
    private int m_playerId;
    /// <summary>
    /// Index into the player's monster data list. OnShow sets it, and Initialise also reads it, so
    /// either call order finds the same entry.
    /// </summary>
    private int m_monsterId;
    private PlayerData m_playerData;
    private PlayerMonsterData m_monsterDataCurr;
    /// <summary>
    /// The last menu id that Update acted on. -1 means it has not been read yet, and Update fills
    /// it on its first frame.
    /// </summary>
    private int m_selectedItem = -1;
    /// <summary>
    /// True from OnEvolve until CoroutineEvolve ends, or until OnHide. While true, Update stops
    /// recomputing height targets and UpdateHandHeight stops the bob and dip.
    /// </summary>
    private bool m_evolving = false;
    /// <summary>
    /// The displayed wrath amount, which lags behind PlayerData.Vitae while CoroutineWrathTickDown
    /// counts it down.
    /// </summary>
    private float m_wrathCurr;

    void Awake()
    {
        m_monsterTransformCurr = m_monsterCurr.transform;
        m_monsterAnimCurr = m_monsterCurr.GetComponent<exSpriteAnimation>();
    }

    /// <summary>
    /// Must run before OnShow can do anything, because OnShow, SetupMonsterElements and the
    /// coroutines return early while m_playerData is null.
    /// </summary>
    public void Initialise(GameObject owner, int playerId)
    {
        m_owner = owner;
        m_playerId = playerId;

        m_menu.SetOwner(gameObject);
        m_menu.SetPlayerId(playerId);
        // Lets SetupMenu run again once the menu has finished its own initialisation.
        m_menu.RegisterInitCallback(OnMenuInitialised);

        m_playerData = SystemPlayers.GetPlayer(m_playerId);
        // If the index is invalid, m_monsterDataCurr keeps whatever it held before, which may be
        // null.
        if (m_playerData.GameData.GetMonsterData().IsIndexValid(m_monsterId))
        {
            m_monsterDataCurr = m_playerData.GameData.GetMonsterData()[m_monsterId];
        }

        m_wrathCurr = m_playerData.Vitae;
        // Floored for display; for example, 12.7 vitae shows "12".
        m_textWrath.text = Mathf.FloorToInt(m_wrathCurr).ToString();
    }

    public bool GetEvolveInProgress()
    {
        return m_evolving;
    }

    public MenuButtonMenu GetMenu()
    {
        return m_menu;
    }

    /// <summary>
    /// Hides every part of the hand, re-caches its components and clears lock and afford flags so
    /// values from a previously shown monster do not carry over.
    /// </summary>
    void ResetHand(HandData hand)
    {
        hand.m_container.gameObject.SetActive(false);
        hand.m_monster.gameObject.SetActive(false);
        hand.m_smokeDropper.SetActive(false);
        hand.m_textCost.gameObject.SetActive(false);
        hand.m_lockIcon.SetActive(false);
        hand.m_outline.SetActive(false);
        hand.m_tint = hand.m_container.GetComponent<ColorTinterBase>();
        hand.m_monsterAnim = hand.m_monster.GetComponent<exSpriteAnimation>();
        hand.m_monsterTransform = hand.m_monster.transform;
        hand.m_monsterTint = hand.m_monster.GetComponent<ColorTinterBase>();
        hand.m_monsterTint.Clear();
        hand.m_monsterTransform.localScale = Vector3.one;
        hand.m_canAfford = true;
        hand.m_locked = false;
    }

    /// <summary>
    /// The id is stored before the null check, so a call made before Initialise is still used when
    /// Initialise later looks up the monster.
    /// </summary>
    public void OnShow(int monsterId)
    {
        m_monsterId = monsterId;
        if (m_playerData == null)
        {
            return;
        }

        // As in Initialise, an invalid id leaves the previous m_monsterDataCurr in place.
        if (m_playerData.GameData.GetMonsterData().IsIndexValid(m_monsterId))
        {
            m_monsterDataCurr = m_playerData.GameData.GetMonsterData()[m_monsterId];
        }

        m_evolving = false;
        m_containerWrath.SetActive(false);
        m_textBack.SetActive(false);
        ResetHand(m_handLeft);
        ResetHand(m_handRight);
        m_selectionReticule.gameObject.SetActive(false);
        m_monsterCurr.gameObject.SetActive(false);
        m_peakReached.gameObject.SetActive(false);
        // SetupMenu deactivates the menu. CoroutineOnSpawn turns it back on at the end of the
        // spawn sequence.
        SetupMenu();
        StartCoroutine(CoroutineOnSpawn());
    }

    public int GetSelectedMonster()
    {
        // Returns 0 or 1 when a hand is highlighted and -1 for any bottom item.
        return m_menu.GetSelectedId() == 0 || m_menu.GetSelectedId() == 1 ? m_menu.GetSelectedId() : -1;
    }

    /// <summary>
    /// The flag is set before the coroutine starts, so Update stops changing hand targets from this
    /// frame on.
    /// </summary>
    public void OnEvolve()
    {
        m_evolving = true;
        StartCoroutine(CoroutineEvolve(m_menu.GetSelectedId()));
    }

    public void OnHide()
    {
        m_evolving = false;
    }

    void Update()
    {
        // Runs only while the value is still -1, which is the first frame after startup.
        if (m_selectedItem < 0)
        {
            m_selectedItem = m_menu.GetSelectedId();
        }

        // Effect selection state update
        if (m_menu.GetSelectedId() != m_selectedItem)
        {
            // The reticule state names encode the destination and the origin, for example
            // "SelectLeftFromRight".
            switch (m_menu.GetSelectedId())
            {
                case 0:
                {
                    m_selectionReticule.SetState(m_selectedItem == 1 ? "SelectLeftFromRight" : "SelectLeftFromBottom");
                    // Stops every coroutine on this component, including any running
                    // select/deselect flash, before new ones start, so two flashes never fight
                    // over the same tints.
                    StopAllCoroutines();
                    StartCoroutine(CoroutineSelectHand(0));

                    // The other hand only needs deselecting when the selection came from it.
                    // Coming from the bottom, no hand was selected.
                    if (m_selectedItem == 1)
                    {
                        StartCoroutine(CoroutineDeselectHand(1));
                    }
                    break;
                }
                case 1:
                {
                    m_selectionReticule.SetState(m_selectedItem == 0 ? "SelectRightFromLeft" : "SelectRightFromBottom");
                    StopAllCoroutines();
                    StartCoroutine(CoroutineSelectHand(1));

                    if (m_selectedItem == 0)
                    {
                        StartCoroutine(CoroutineDeselectHand(0));
                    }
                    break;
                }
                case 2:
                case 3:
                {
                    // Hands are only reset when leaving a hand. In every case the wrath amount is
                    // shown again and the can't-buy text is hidden, because the check below skips
                    // bottom items.
                    if (m_selectedItem == 0 || m_selectedItem == 1)
                    {
                        StopAllCoroutines();
                        m_selectionReticule.SetState(m_selectedItem == 0 ? "SelectBottomFromLeft" : "SelectBottomFromRight");
                        ForceHandSelected(0, false);
                        ForceHandSelected(1, false);
                    }
                    m_textWrath.gameObject.SetActive(true);
                    m_textCantBuy.gameObject.SetActive(false);
                    break;
                }
            }

            m_selectedItem = m_menu.GetSelectedId();
        }

        // Inform user when they cannot purchase something
        HandData hand = GetHand(m_selectedItem);
        // GetHand returns null for bottom items, so this block only runs for a hand. Locked takes
        // priority over unaffordable. For example, with m_cantAffordFlashTime 0.7 and Time.time
        // 1.0, 1.0 % 1.4 = 1.0 > 0.7, so "not enough" is shown; at 0.5 the wrath amount is shown
        // instead.
        if (hand !=  null)
        {
            bool showCantBuyText = false;
            if (hand.m_locked)
            {
                m_textCantBuy.text = m_stringLocked;
                showCantBuyText = true;
            }
            else if (!hand.m_canAfford)
            {
                m_textCantBuy.text = m_stringCantAfford;
                showCantBuyText = (Time.time % (m_cantAffordFlashTime * 2.0f)) > m_cantAffordFlashTime;
            }

            m_textWrath.gameObject.SetActive(!showCantBuyText);
            m_textCantBuy.gameObject.SetActive(showCantBuyText);
        }

        // During the evolve, the targets set by CoroutineEvolve are kept, but heights still spring
        // toward them every frame.
        if (!m_evolving)
        {
            UpdateHandHeightTargets(false);
        }
        UpdateHandHeight(m_handLeft);
        UpdateHandHeight(m_handRight);
    }

    HandData GetHand(int id)
    {
        // Maps 0 to left and 1 to right; any other id gives null, which callers must handle.
        return id == 0 ? m_handLeft : id == 1 ? m_handRight : null;
    }

    /// <summary>
    /// With snap true, as used at spawn, the hands jump straight to their targets instead of
    /// springing there.
    /// </summary>
    void UpdateHandHeightTargets(bool snap)
    {
        UpdateHandHeightTarget(0, m_handLeft, snap);
        UpdateHandHeightTarget(1, m_handRight, snap);
    }

    void UpdateHandHeightTarget(int itemNum, HandData hand, bool snap)
    {
        bool wasSelected = hand.m_selected;
        // A locked hand never counts as selected, so it neither rises nor bobs even while
        // highlighted.
        hand.m_selected = m_selectedItem == itemNum && !GetKeepMonsterSilhouetted(hand);
        hand.m_targetHeight = hand.m_selected ? m_handHeightSelected : m_handHeightUnselected;
        if (snap)
        {
            hand.m_height = hand.m_targetHeight;
        }

        // Resetting the timer on a change restarts the bob phase, or the 0.42 s dip for a hand
        // that was just deselected.
        if (wasSelected != hand.m_selected)
        {
            hand.m_selectedStateTime = 0;
        }
    }

    /// <summary>
    /// Copies the look of a monster prefab onto a menu sprite. Without an animation component it
    /// copies the static atlas frame. With one, it installs and plays the prefab's run clip. A null
    /// monster leaves the sprite untouched.
    /// </summary>
    void SetMonsterSprite(Player monster, exSprite menuSprite, exSpriteAnimation menuAnim = null)
    {
        if (monster == null)
        {
            return;
        }

        exSprite monsterSprite = monster.GetComponent<exSprite>();
        if (menuAnim == null)
        {
            menuSprite.SetSprite(monsterSprite.atlas, monsterSprite.index);
        }
        else
        {
            exSpriteAnimClip runAnimClip = monster.GetRunAnim();
            // Any clip already registered under the run clip's name is removed first, so the clip
            // played is the one just added.
            if (menuAnim.GetAnimation(runAnimClip.name) != null)
            {
                menuAnim.RemoveAnimation(menuAnim.GetAnimation(runAnimClip.name).clip);
            }
            menuAnim.AddAnimation(runAnimClip.name, runAnimClip);
            menuAnim.Play(runAnimClip.name);
        }

        menuSprite.useTextureOffset = monsterSprite.useTextureOffset;
        menuSprite.offset = monsterSprite.offset;
        // After the material changes, ReapplyTint puts the sprite's current tint back on it.
        menuSprite.GetComponent<Renderer>().material = monsterSprite.GetComponent<Renderer>().sharedMaterial;
        menuSprite.GetComponent<ColorTinterBase>().ReapplyTint();
    }

    /// <summary>
    /// Sets the current and target height to the same value, so the spring has nothing to close,
    /// and applies the position at once.
    /// </summary>
    void SnapHandHeight(HandData hand, float height)
    {
        hand.m_selectedStateTime = m_handSinDelta * 100.0f;
        hand.m_height = height;
        hand.m_targetHeight = height;
        UpdateHandHeight(hand);
    }

    /// <summary>
    /// Computes the frame's effective target, then moves m_height toward it and writes the result
    /// into the container's local y.
    /// </summary>
    void UpdateHandHeight(HandData hand)
    {
        hand.m_selectedStateTime += Time.deltaTime;
        float targetHeight = hand.m_targetHeight;

        if (!m_evolving)
        {
            if (hand.m_selected)
            {
                // Only the selected hand bobs around its target.
                targetHeight += m_handSinMag * Mathf.Sin(hand.m_selectedStateTime * m_handSinDelta);
            }
            else if (hand.m_selectedStateTime < 0.42f)
            {
                // For 0.42 s after the selected flag changes, an unselected hand aims one unit
                // lower, giving a short dip before it settles.
                --targetHeight;
            }
        }

        float diff = targetHeight - hand.m_height;
        // MinAbs stops the step from overshooting. For example, if speed × dt is 1.6, the spring
        // step would be 1.6 × diff, so the plain diff is used and the hand lands exactly on
        // target.
        hand.m_height += MinAbs(diff, (targetHeight - hand.m_height) * m_heightSpringSpeed * Time.deltaTime);

        // Only the written position goes through Utils.Snap. m_height keeps its unsnapped value,
        // so the spring continues from where it was.
        hand.m_container.localPosition = new Vector3(hand.m_container.localPosition.x, Utils.Snap(hand.m_height, 1.0f), hand.m_container.localPosition.z);
    }

    float MinAbs(float first, float second)
    {
        // Returns whichever argument has the smaller magnitude, and the second one on a tie.
        return Mathf.Abs(first) < Mathf.Abs(second) ? first : second;
    }

    /// <summary>
    /// Refreshes only the lock and affordability flags for one hand and changes no visuals. It
    /// needs m_monsterDataCurr to be set.
    /// </summary>
    void UpdateMonsterHandData(int monsterId)
    {
        if (m_playerData == null)
        {
            return;
        }

        bool handExists = m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(monsterId);
        if (handExists)
        {
            HandData hand = GetHand(monsterId);
            Player monster = m_monsterDataCurr.GetEvolvedPrefabs()[monsterId];
            hand.m_locked = SystemUnlocks.GetLocked(monster.gameObject);
            // The cost depends on both the target prefab and the current monster's prefab.
            hand.m_canAfford = m_playerData.GameData.CanAffordVitae(monster.GetEvolveCost(m_playerData.GameData, m_monsterDataCurr.GetPrefab()));
        }
    }

    /// <summary>
    /// Refreshes the flags like UpdateMonsterHandData, then fills in the cost text, the lock icon
    /// and the static sprite for that hand.
    /// </summary>
    void SetupMonsterElements(int monsterId)
    {
        if (m_playerData == null)
        {
            return;
        }

        bool handExists = m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(monsterId);
        if (handExists)
        {
            HandData hand = GetHand(monsterId);
            Player monster = m_monsterDataCurr.GetEvolvedPrefabs()[monsterId];
            hand.m_locked = SystemUnlocks.GetLocked(monster.gameObject);
            hand.m_canAfford = m_playerData.GameData.CanAffordVitae(monster.GetEvolveCost(m_playerData.GameData, m_monsterDataCurr.GetPrefab()));

            if (hand.m_locked)
            {
                // A locked hand shows the lock icon in place of the cost.
                hand.m_textCost.text = string.Empty;
                hand.m_lockIcon.SetActive(true);
            }
            else
            {
                hand.m_lockIcon.SetActive(false);
                // The cost is floored for display. Its colour signals whether the player can
                // afford it.
                hand.m_textCost.text = Mathf.FloorToInt(monster.GetEvolveCost(m_playerData.GameData, m_monsterDataCurr.GetPrefab())).ToString();
                hand.m_textCost.color = hand.m_canAfford ? m_colourHotPink : m_colourLightPurple;
            }

            SetMonsterSprite(monster, hand.m_monster);
        }
    }

    /// <summary>
    /// A purchase succeeds only when the evolved prefab exists, is unlocked and SpendVitae accepts
    /// the cost. On success the owner switches to "EvolveAction". The wrath text is not changed
    /// here; CoroutineWrathTickDown later counts it down to the new Vitae. On failure, the hand's
    /// monster and cost text flash red and the can't-buy sound plays.
    /// </summary>
    bool AttemptPurchase(int monsterId, string successReticuleState)
    {
        bool success = false;
        // The indexer is used without an index check, so the id must be a valid index into the
        // evolved prefab list.
        Player newPrefab = m_monsterDataCurr.GetEvolvedPrefabs()[monsterId];
        if ((newPrefab != null) && SystemUnlocks.GetUnlocked(newPrefab.gameObject))
        {    
            float cost = newPrefab.GetEvolveCost(m_playerData.GameData, m_monsterDataCurr.GetPrefab());
            if (m_playerData.GameData.SpendVitae(cost))
            {
                success = true;
            }
        }

        if (success)
        {
            m_selectionReticule.SetState(successReticuleState);
            m_owner.SendMessage(Constants.MSG_SETSTATE, "EvolveAction");
        }
        else
        {
            HandData hand = GetHand(monsterId);
            // GetHand is null for ids other than 0 and 1, so no feedback is shown for them.
            if (hand != null)
            {
                hand.m_monsterTint.StartFlash(new ColorTinterBase.FlashTintData { m_colour = m_colourRed, m_rate = 0.15f, m_duration = 0.3f });
                hand.m_textCost.GetComponent<MenuFlashEffect>().Flash(m_colourRed, 1.6f, 0.3f);
                if (m_soundCantBuy != null)
                {
                    m_soundCantBuy.Play();
                }
            }
        }

        return success;
    }

    void OnMenuInitialised()
    {
        SetupMenu();
    }

    /// <summary>
    /// Deactivates the menu and enables each hand item only when that hand has an unlocked evolved
    /// prefab. Bottom items (id above 1) or a selection that can no longer be chosen move to the
    /// first enabled item. For example, if item 0 is selected but its prefab is locked, the
    /// selection moves.
    /// </summary>
    void SetupMenu()
    {
        m_menu.SetActive(false);
        m_menu.SetItemEnabled(0, m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(0) && SystemUnlocks.GetUnlocked(m_monsterDataCurr.GetEvolvedPrefabs()[0].gameObject));
        m_menu.SetItemEnabled(1, m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(1) && SystemUnlocks.GetUnlocked(m_monsterDataCurr.GetEvolvedPrefabs()[1].gameObject));

        if (m_selectedItem > 1 || !m_menu.GetItemCanBeSelected(m_selectedItem))
        {
            m_menu.SelectFirstEnabledItem();
        }
        m_selectedItem = m_menu.GetSelectedId();
    }

    /// <summary>
    /// A staged reveal: wait 0.07 s, show the panel, wait 0.05 s, start the centre monster, wait
    /// 0.1 s, open the hands, wait 0.27 s, fill the hand monsters, show the reticule, then wait 0.2
    /// s. The menu only becomes active at the very end, so input cannot arrive mid-spawn.
    /// </summary>
    IEnumerator CoroutineOnSpawn()
    {
        yield return Wait.WaitForTime(this, 0.07f);

        m_containerWrath.SetActive(true);
        m_textBack.SetActive(true);
        m_menu.gameObject.SetActive(true);
        m_peakReached.SetState("Idle");
        // The peak marker shows when the current monster has no evolution.
        m_peakReached.gameObject.SetActive(!m_monsterDataCurr.GetHasEvolution());
        // Snaps the hands so they appear at their final heights instead of springing up.
        UpdateHandHeightTargets(true);

        yield return Wait.WaitForTime(this, 0.05f);

        StartCoroutine(CoroutineSpawnCurrMonster());

        yield return Wait.WaitForTime(this, 0.1f);

        if (m_monsterDataCurr.GetHasEvolution())
        {
            bool handEnabledLeft = m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(0);
            bool handEnabledRight = m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(1);

            m_handLeft.m_container.gameObject.SetActive(true);
            // A hand with no evolved prefab at its index still appears, but in the closed state.
            m_handLeft.m_states.SetState(handEnabledLeft ? "Spawn" : "SpawnClosed");
            m_handRight.m_container.gameObject.SetActive(true);
            m_handRight.m_states.SetState(handEnabledRight ? "Spawn" : "SpawnClosed");

            yield return Wait.WaitForTime(this, 0.27f);

            StartCoroutine(CoroutineSpawnHandMonster(0));
            StartCoroutine(CoroutineSpawnHandMonster(1));
        }
        else
        {
            // With no evolution at all, both hands are hidden and both hand items are disabled.
            m_handLeft.m_container.gameObject.SetActive(false);
            m_handRight.m_container.gameObject.SetActive(false);
            m_handLeft.m_textCost.gameObject.SetActive(false);
            m_handRight.m_textCost.gameObject.SetActive(false);
            m_menu.SetItemEnabled(0, false);
            m_menu.SetItemEnabled(1, false);
        }

        m_selectionReticule.gameObject.SetActive(true);
        // The reticule spawns at the item that SetupMenu selected.
        switch (m_selectedItem)
        {
            case 0: { m_selectionReticule.SetState("SpawnLeft"); break; }
            case 1: { m_selectionReticule.SetState("SpawnRight"); break; }
            default: { m_selectionReticule.SetState("SpawnBottom"); break; }

        }

        yield return Wait.WaitForTime(this, 0.2f);

        m_menu.SetActive(true);
    }

    /// <summary>
    /// Pops the centre monster in with 0.1 s frames of squash and stretch and a tint flicker of
    /// black, red, black and white, then settles it after 0.4 s.
    /// </summary>
    IEnumerator CoroutineSpawnCurrMonster()
    {
        if (m_playerData == null || m_monsterDataCurr == null)
        {
            yield break;
        }

        m_monsterCurr.gameObject.SetActive(true);
        // Passing the animation component makes the centre monster play its run clip instead of a
        // static frame.
        SetMonsterSprite(m_monsterDataCurr.GetPrefab().GetComponent<Player>(), m_monsterCurr, m_monsterAnimCurr);

        float tintFrameTime = 0.1f;

        ColorTinterBase monsterTint = m_monsterCurr.GetComponent<ColorTinterBase>();
        m_monsterTransformCurr.localScale = new Vector3(1.43f, 0.84f, 1.0f);
        monsterTint.AddTint(m_colourBlack);

        yield return Wait.WaitForTime(this, tintFrameTime);

        monsterTint.Clear();
        monsterTint.AddTint(m_colourRed);

        yield return Wait.WaitForTime(this, tintFrameTime);

        m_monsterTransformCurr.localScale = new Vector3(0.88f, 1.14f, 1.0f);
        monsterTint.Clear();
        monsterTint.AddTint(m_colourBlack);

        yield return Wait.WaitForTime(this, tintFrameTime);

        monsterTint.Clear();
        monsterTint.AddTint(m_colourWhite);

        yield return Wait.WaitForTime(this, tintFrameTime);

        monsterTint.Clear();
        m_monsterTransformCurr.localScale = new Vector3(1.06f, 0.91f, 1.0f);

        yield return Wait.WaitForTime(this, 0.4f);

        m_monsterTransformCurr.localScale = Vector3.one;
    }

    /// <summary>
    /// For a hand with an evolved prefab, fills its cost and sprite, then squashes the monster in
    /// red for 0.14 s and stretches it for 0.2 s. A locked monster is left with the purple
    /// silhouette. A hand without a prefab has its monster, cost and lock icon hidden.
    /// </summary>
    IEnumerator CoroutineSpawnHandMonster(int monsterId)
    {
        if (m_playerData == null)
        {
            yield break;
        }

        bool handEnabled = m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(monsterId);
        HandData hand = GetHand(monsterId);

        if (handEnabled)
        {
            hand.m_smokeDropper.SetActive(true);
            SetupMonsterElements(monsterId);
            hand.m_textCost.gameObject.SetActive(true);
            hand.m_monster.gameObject.SetActive(true);
            hand.m_monsterTransform.localScale = new Vector3(1.3f, 0.77f, 1.0f);
            hand.m_monsterTint.AddTint(m_colourRed);

            yield return Wait.WaitForTime(this, 0.14f);

            hand.m_monsterTint.Clear();
            hand.m_monsterTransform.localScale = new Vector3(0.85f, 1.08f, 1.0f);

            if (GetKeepMonsterSilhouetted(hand))
            {
                hand.m_monsterTint.AddTint(m_colourPurple);
            }

            yield return Wait.WaitForTime(this, 0.2f);

            hand.m_monsterTransform.localScale = Vector3.one;
        }
        else
        {
            hand.m_monster.gameObject.SetActive(false);
            hand.m_textCost.gameObject.SetActive(false);
            hand.m_lockIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Locked evolutions stay as purple silhouettes and cannot be selected.
    /// </summary>
    bool GetKeepMonsterSilhouetted(HandData hand)
    {
        return hand.m_locked;
    }

    /// <summary>
    /// Plays the highlight for a hand: a reset, then after 0.05 s the "Selected" state with a white
    /// flash, then a 0.1 s outline. Locked or missing hands do nothing.
    /// </summary>
    IEnumerator CoroutineSelectHand(int monsterId)
    {
        if (m_playerData == null || !m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(monsterId))
        {
            yield break;
        }

        HandData hand = GetHand(monsterId);
        if (GetKeepMonsterSilhouetted(hand))
        {
            yield break;
        }

        // Clears leftover tints, outline and scale first, so the flash starts from a clean state.
        ForceHandSelected(monsterId, false);

        yield return Wait.WaitForTime(this, 0.05f);

        hand.m_states.SetState("Selected");
        hand.m_monsterTint.RemoveTint(m_colourPurple);
        hand.m_monsterTint.AddTint(m_colourWhite);

        yield return Wait.WaitForTime(this, 0.1f);

        hand.m_outline.SetActive(true);
        hand.m_monsterTint.RemoveTint(m_colourWhite);

        yield return Wait.WaitForTime(this, 0.1f);

        hand.m_outline.SetActive(false);
        yield break;
    }

    /// <summary>
    /// Returns an unlocked hand to the "Unselected" state, after the immediate reset done by
    /// ForceHandSelected.
    /// </summary>
    IEnumerator CoroutineDeselectHand(int monsterId)
    {
        if (m_playerData == null || !m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(monsterId))
        {
            yield break;
        }

        HandData hand = GetHand(monsterId);
        if (GetKeepMonsterSilhouetted(hand))
        {
            yield break;
        }

        ForceHandSelected(monsterId, true);

        yield return Wait.WaitForTime(this, 0.05f);

        if (GetKeepMonsterSilhouetted(hand))
        {
            hand.m_monsterTint.AddTint(m_colourPurple);
        }

        hand.m_states.SetState("Unselected");
        yield break;
    }

    /// <summary>
    /// Instantly clears the hand's tints, outline and scale, then sets its state. A locked hand
    /// goes to "Selected" when selected is true, or to "Unselected" with the purple silhouette. An
    /// unlocked hand always goes to "Unselected", whatever the flag.
    /// </summary>
    void ForceHandSelected(int monsterId, bool selected)
    {
        if (m_playerData == null || !m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(monsterId))
        {
            return;
        }

        HandData tempHand = GetHand(monsterId);
        tempHand.m_monsterTint.Clear();
        tempHand.m_tint.Clear();
        tempHand.m_outline.SetActive(false);
        tempHand.m_monsterTransform.localScale = Vector3.one;

        if (selected && GetKeepMonsterSilhouetted(tempHand))
        {
            tempHand.m_states.SetState("Selected");
        }
        else
        {
            if (GetKeepMonsterSilhouetted(tempHand))
            {
                tempHand.m_monsterTint.AddTint(m_colourPurple);
            }

            tempHand.m_states.SetState("Unselected");
        }
    }

    /// <summary>
    /// Runs the evolve: both hands drop to the evolve height and close, the centre monster shakes
    /// and flashes while wrath counts down, the data is evolved and the sprite swapped, then the
    /// hands are rebuilt or the peak marker is shown. Finally the menu is reactivated and
    /// m_evolving is cleared.
    /// </summary>
    IEnumerator CoroutineEvolve(int monsterId)
    {
        if (m_playerData == null || !m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(monsterId))
        {
            yield break;
        }

        HandData hand = GetHand(monsterId);
        // The other hand: right when evolving into the left choice, and left when evolving into
        // the right choice.
        HandData handOther = (monsterId == 1 ? m_handLeft : m_handRight);
        int otherMonsterId = (monsterId == 0 ? 1 : 0);
        bool otherHandHasMonster = m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(otherMonsterId);

        ForceHandSelected(monsterId, true);
        ForceHandSelected(otherMonsterId, false);
        // These targets stay in force because Update skips UpdateHandHeightTargets while
        // m_evolving is true.
        hand.m_targetHeight = m_handHeightEvolve;
        handOther.m_targetHeight = m_handHeightEvolve;

        // The menu stays inactive for the whole sequence, so no new purchase or selection can
        // start.
        m_menu.SetActive(false);
        hand.m_textCost.gameObject.SetActive(false);
        if (otherHandHasMonster)
        {
            handOther.m_textCost.gameObject.SetActive(false);
        }

        hand.m_states.SetState("Evolve");
        if (otherHandHasMonster)
        {
            handOther.m_states.SetState("OtherEvolve");
        }

        yield return Wait.WaitForTime(this, 0.1f);

        hand.m_smokeDropper.SetActive(false);
        if (otherHandHasMonster)
        {
            handOther.m_smokeDropper.SetActive(false);
        }
        hand.m_monster.gameObject.SetActive(false);
        if (otherHandHasMonster)
        {
            handOther.m_monster.gameObject.SetActive(false);
        }

        hand.m_tint.StartFlash(new ColorTinterBase.FlashTintData { m_colour = m_colourWhite, m_rate = 0.14f, m_duration = 0.21f });

        yield return Wait.WaitForTime(this, 0.38f);

        // The first effect and the wrath count-down begin together, while the hands are already
        // closed.
        m_prefabEvolveEffects[0].Spawn(m_monsterCurr.transform.position);
        StartCoroutine(CoroutineWrathTickDown(monsterId));

        ColorTinterBase monsterTint = m_monsterCurr.GetComponent<ColorTinterBase>();
        monsterTint.AddTint(m_colourWhite);
        monsterTint.StartFlash(new ColorTinterBase.FlashTintData { m_colour = m_colourRed, m_rate = 0.14f, m_duration = 0.56f });

        // Ten alternating squash frames of 0.07 s each give a 0.7 s shake before the data changes.
        for (int i = 0; i < 10; ++i)
        {
            if (i % 2 == 0)
            {
                m_monsterTransformCurr.localScale = new Vector2(1.3f, 0.78f);
            }
            else
            {
                m_monsterTransformCurr.localScale = new Vector2(1.05f, 0.9f);
            }

            yield return Wait.WaitForTime(this, 0.07f);
        }

        // Bit of validation code for when things blow up
        m_monsterDataCurr.Evolve(monsterId);
        // After Evolve, the entry at m_monsterId must still exist; otherwise an exception reports
        // the ids. The entry is then re-read so the code below uses the evolved monster.
        if (!m_playerData.GameData.GetMonsterData().IsIndexValid(m_monsterId))
        {
            throw new Exception("Evolve monster Id invalid: " + m_monsterId.ToString() + ".\nMonster Id: "+monsterId+" playerId: +"+m_playerId);
        }
        m_monsterDataCurr = m_playerData.GameData.GetMonsterData()[m_monsterId];
        SetMonsterSprite(m_monsterDataCurr.GetPrefab().GetComponent<Player>(), m_monsterCurr, m_monsterAnimCurr);

        m_prefabEvolveEffects[1].Spawn(m_monsterCurr.transform.position);

        // After the swap, a second squash and stretch with black, white and red tint frames plays,
        // ending at normal scale after 0.14 s.
        monsterTint.AddTint(m_colourBlack);
        m_monsterTransformCurr.localScale = new Vector3(1.43f, 0.81f, 1.0f);

        yield return Wait.WaitForTime(this, 0.1f);

        m_monsterTransformCurr.localScale = new Vector3(1.47f, 1.78f, 1.0f);

        yield return Wait.WaitForTime(this, 0.05f);

        monsterTint.Clear();
        monsterTint.AddTint(m_colourWhite);

        yield return Wait.WaitForTime(this, 0.07f);

        monsterTint.Clear();
        monsterTint.AddTint(m_colourRed);
        m_monsterTransformCurr.localScale = new Vector3(2.1f, 0.52f, 1.0f);

        yield return Wait.WaitForTime(this, 0.07f);

        monsterTint.Clear();
        monsterTint.AddTint(m_colourWhite);

        yield return Wait.WaitForTime(this, 0.07f);

        monsterTint.Clear();
        monsterTint.AddTint(m_colourRed);
        m_monsterTransformCurr.localScale = new Vector3(1.7f, 0.61f, 1.0f);

        yield return Wait.WaitForTime(this, 0.07f);

        monsterTint.Clear();
        m_monsterTransformCurr.localScale = new Vector3(0.9f, 1.1f, 1.0f);

        yield return Wait.WaitForTime(this, 0.14f);

        m_monsterTransformCurr.localScale = Vector3.one;

        // Rebuilds the menu items for the new monster. SetupMenu leaves the menu inactive until
        // the end of this coroutine.
        SetupMenu();
        // At the top of the evolution line, both hands and their labels are hidden and the peak
        // marker spawns.
        if (!m_monsterDataCurr.GetHasEvolution())
        {
            m_peakReached.gameObject.SetActive(true);
            m_peakReached.SetState("Spawn");
            m_handLeft.m_container.gameObject.SetActive(false);
            m_handLeft.m_textCost.gameObject.SetActive(false);
            m_handLeft.m_lockIcon.SetActive(false);
            m_handRight.m_container.gameObject.SetActive(false);
            m_handRight.m_textCost.gameObject.SetActive(false);
            m_handRight.m_lockIcon.SetActive(false);

            yield return Wait.WaitForTime(this, 0.8f);
        }
        else
        {
            // Otherwise, both hands are rebuilt in parallel for the new monster's choices.
            StartCoroutine(CoroutineSpawnHandMonsterAfterEvolve(0));
            StartCoroutine(CoroutineSpawnHandMonsterAfterEvolve(1));

            yield return Wait.WaitForTime(this, 0.2f);
        }

        switch (m_selectedItem)
        {
            case 0: { m_selectionReticule.SetState("AfterEvolveLeft"); break; }
            case 1: { m_selectionReticule.SetState("AfterEvolveRight"); break; }
            default: { m_selectionReticule.SetState("AfterEvolveBottom"); break; }
        }

        yield return Wait.WaitForTime(this, 0.4f);

        // Input returns only after the reticule has settled for 0.4 s.
        m_menu.SetActive(true);
        m_evolving = false;
    }

    /// <summary>
    /// Reveals one hand's new choice after an evolve. It refreshes the flags first, plays the
    /// reveal state, and after 0.2 s restores the hand targets from the evolve height, fills the
    /// cost and sprite, and flickers the monster through silhouette or black, red and white before
    /// settling. A hand without a prefab plays "EvolvedRevealHide" instead.
    /// </summary>
    IEnumerator CoroutineSpawnHandMonsterAfterEvolve(int monsterId)
    {
        if (m_playerData == null)
        {
            yield break;
        }

        bool handEnabled = m_monsterDataCurr.GetEvolvedPrefabs().IsIndexValid(monsterId);
        HandData hand = GetHand(monsterId);
        if (handEnabled)
        {
            UpdateMonsterHandData(monsterId);

            bool handSelected = (m_selectedItem == monsterId);
            // The selected side plays a different reveal state from the other side.
            hand.m_states.SetState(handSelected ? "EvolvedReveal" : "OtherEvolvedReveal");

            yield return Wait.WaitForTime(this, 0.2f);

            hand.m_smokeDropper.SetActive(true);
            // Both hands are given fresh targets, even though each reveal coroutine makes this
            // call, so they leave the evolve height together.
            UpdateHandHeightTargets(false);
            SetupMonsterElements(monsterId);
            hand.m_monster.gameObject.SetActive(true);


            // A locked monster flickers between its purple silhouette and red. An unlocked one
            // flickers between black and red.
            if (GetKeepMonsterSilhouetted(hand))
            {
                hand.m_monsterTint.AddTint(m_colourPurple);
            }
            else
            {
                hand.m_monsterTint.AddTint(m_colourBlack);
            }

            hand.m_monsterTransform.localScale = new Vector3(1.33f, 1.0f, 1.0f);

            yield return Wait.WaitForTime(this, 0.05f);

            hand.m_monsterTint.Clear();
            hand.m_monsterTint.AddTint(m_colourRed);

            yield return Wait.WaitForTime(this, 0.05f);

            hand.m_monsterTint.Clear();
            if (GetKeepMonsterSilhouetted(hand))
            {
                hand.m_monsterTint.AddTint(m_colourPurple);
            }
            else
            {
                hand.m_monsterTint.AddTint(m_colourBlack);
            }

            hand.m_monsterTransform.localScale = new Vector3(0.84f, 1.05f, 1.0f);

            yield return Wait.WaitForTime(this, 0.05f);

            hand.m_monsterTint.Clear();
            hand.m_monsterTint.AddTint(m_colourWhite);

            yield return Wait.WaitForTime(this, 0.05f);

            hand.m_monsterTint.Clear();
            hand.m_monsterTransform.localScale = Vector3.one;

            // Only a locked monster ends with a tint, the purple silhouette.
            if (GetKeepMonsterSilhouetted(hand))
            {
                hand.m_monsterTint.AddTint(m_colourPurple);
            }
            else
            {
                hand.m_monsterTint.Clear();
            }

            hand.m_textCost.gameObject.SetActive(true);
        }
        else
        {
            hand.m_states.SetState("EvolvedRevealHide");
            hand.m_monster.gameObject.SetActive(false);
            hand.m_textCost.gameObject.SetActive(false);
            hand.m_lockIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Counts the displayed wrath from m_wrathCurr to the new Vitae in eight equal 0.07 s steps
    /// while the text flashes. For example, going from 100 to 60, each step is 5, so the text shows
    /// 95, 90 and so on down to 60. A Vitae gain makes the step negative, so it counts up instead.
    /// </summary>
    IEnumerator CoroutineWrathTickDown(int monsterId)
    {
        MenuFlashEffect textWrathFlash = m_textWrath.GetComponent<MenuFlashEffect>();
        textWrathFlash.StartFlashRepeating(m_colourWhite, 1.0f, 0.07f, 0.07f);

        float newWrath = m_playerData.Vitae;
        float wrathDecrement = (m_wrathCurr - newWrath) / 8.0f;
        for (int i = 0; i < 8; ++i)
        {
            m_wrathCurr -= wrathDecrement;
            m_textWrath.text = Mathf.FloorToInt(m_wrathCurr).ToString();

            yield return Wait.WaitForTime(this, 0.07f);
        }

        textWrathFlash.StopFlashRepeating();
        // Setting the exact value removes any float drift left after the eight subtractions.
        m_wrathCurr = newWrath;
        m_textWrath.text = Mathf.FloorToInt(m_wrathCurr).ToString();

        // A 0.07 s squash marks the end of the count.
        m_textWrath.transform.localScale = new Vector3(0.8f, 1.2f, 1.0f);
        yield return Wait.WaitForTime(this, 0.07f);
        m_textWrath.transform.localScale = Vector3.one;

        yield break;
    }

    // Messages to owner event (they will propagate down through menu iterator message handler)

    void MsgLeft()
    {
        // Tries to buy the left choice; the result is only used inside AttemptPurchase.
        AttemptPurchase(0, "ActionLeft");
    }

    void MsgRight()
    {
        // Tries to buy the right choice.
        AttemptPurchase(1, "ActionRight");
    }

    void MsgBack()
    {
        // Leaves without any purchase check, moving the reticule to the bottom and telling the
        // owner to switch to "EvolveOut".
        m_selectionReticule.SetState("ActionBottom");
        m_owner.SendMessage(Constants.MSG_SETSTATE, "EvolveOut");
    }
}
