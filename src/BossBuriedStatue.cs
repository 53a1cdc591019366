/*
 * Runs a buried-statue boss whose fight is driven by a MenuStateMachine (Spawn, Idle, Hit,
 * Vulnerable, Death, Win) through the enter, update and exit delegates hooked in Start. A shaman
 * is spawned from a prefab at one of the spawn points and respawned on a random timer. When its
 * own state machine enters Death, the boss queues Vulnerable, the head opens and the weak point's
 * Health can be damaged. Damage crossing a HealthStage threshold sends that stage's messages and
 * queues its parts to be switched on when the vulnerable window ends. Killing the weak point moves
 * the boss to Death and notifies SystemLevel, and bot AI reads its targets from the methods under
 * the Boss region.
 */
using System;
using System.Collections.Generic;
using MonoUtilities;
using UnityEngine;

public class BossBuriedStatue : Boss
{
    [SerializeField]
    [TooltipAttribute("Bot walks to this point if can't see directly to it")]
    private Vector2 m_weakPointBotWalkToOffset = Vector2.zero;

    [SerializeField]
    [TooltipAttribute("Bot attacks this point")]
    private Vector2 m_weakPointBotTargetOffset = Vector2.zero;

    /// <summary>
    /// Each respawn rolls a fresh delay from this range; the timer only counts down while no shaman
    /// is active.
    /// </summary>
    [SerializeField]
    [TooltipAttribute("Time between shaman disappearing after being damaged, and reappearing")]
    private MinMaxRange m_shamanSpawnDelay = new MinMaxRange(0);

    [SerializeField]
    private Vector2 m_heroStartPosition = Vector2.zero;

    /// <summary>
    /// OnDamaged fills this when a health stage is crossed; leaving Vulnerable activates every
    /// entry and then empties the list, so each part is switched on once.
    /// </summary>
    [SerializeField]
    private List<UnityEngine.GameObject> m_enablePartsAfterVulnerable = new List<UnityEngine.GameObject>();

    #region Components

    [HeaderAttribute("Buried Statue Data")]
    [SerializeField]
    [SpaceAttribute(5f)]
    private List<PropTrap> m_parts;

    /// <summary>
    /// The first entry's ratio also decides when spawn points flagged m_disabledForFirstStage may
    /// be chosen.
    /// </summary>
    [SerializeField]
    private List<HealthStage> m_healthStages;

    [SerializeField]
    private List<PropTrap> m_partsDisabledWhileVulnerable;

    /// <summary>
    /// Chooses between DisableActionLeavePlayer and DisableAction for
    /// m_partsDisabledWhileVulnerable while the boss is vulnerable.
    /// </summary>
    [SerializeField]
    private bool m_leaveGhostsInDisabledParts;

    [SerializeField]
    private List<AnimStateMachine> m_extraParts;

    [SerializeField]
    private BossBuriedStatueHead m_head;

    [SerializeField]
    private UnityEngine.GameObject m_weakPoint;

    [SerializeField]
    private UnityEngine.GameObject m_shamanPrefab;

    [SerializeField]
    [TooltipAttribute("If true, the shamanSpawnDelay countds down while boss is still vulnerable")]
    private bool m_shamanSpawnDuringVulnerable;

    [SerializeField]
    [TooltipAttribute("Positions shaman can move to")]
    private WeakPointSpawnPoint[] m_shamanSpawnPoints;

    [SerializeField]
    [TooltipAttribute("Anim for hero to play in cutscene when shaman spawns")]
    private exSpriteAnimClip m_shamanSpawnCutsceneHeroAnim;

    [SerializeField]
    private GUIHealthBar m_healthBar;

    #endregion

    [SerializeField]
    private bool m_debugDisableHealthStages;

    [SerializeField]
    private bool m_debugSkipIntro;

    private Transform m_transform;
    private MenuStateMachine m_states;
    private AnimStateMachine m_shamanStates;
    private Health m_health;
    /// <summary>
    /// Starts at full health so the first damage can be tested for crossing each stage threshold.
    /// </summary>
    private float m_healthRatioPrev = 1;
    /// <summary>
    /// Seconds left before the next shaman spawn, reduced by Time.deltaTime in UpdateShamanTimer.
    /// </summary>
    private float m_shamanSpawnTimer;
    /// <summary>
    /// True only while the shaman is in its Idle or Hit state; every shaman state entry clears it
    /// first.
    /// </summary>
    private bool m_shamanHittable;
    /// <summary>
    /// Set by SpawnShaman; cleared only when the first shaman despawns straight away, which makes
    /// the next respawn near-instant and replays SpawnFirstTime.
    /// </summary>
    private bool m_shamanSpawnedFirstTime;
    private WeakPointSpawnPoint m_currShamanPos;
    private PlayerStatusManager m_statusManager = new PlayerStatusManager();

    #region MonoBehaviours

    /// <summary>
    /// The state delegates are hooked before anything can change state. The weak point starts
    /// hidden and supplies the Health that the stages, the health bar and the status manager all
    /// use.
    /// </summary>
    private void Start()
    {
        m_transform = transform;
        m_states = GetComponent<MenuStateMachine>();
        m_states.SetDelegateOnEnterState(OnEnterState);
        m_states.SetDelegateUpdateState(UpdateState);
        m_states.SetDelegateOnExitState(OnExitState);

        m_weakPoint.SetActive(false);
        m_health = m_weakPoint.GetComponent<Health>();

        // Stage parts stay visible only when the debug flag is set and this is a debug build; in
        // any other case all of them start inactive.
        if (!m_debugDisableHealthStages || !Debug.isDebugBuild)
        {
            foreach (HealthStage stage in m_healthStages)
            {
                foreach (UnityEngine.GameObject obj in stage.m_enableParts)
                {
                    obj.SetActive(false);
                }
            }
        }

        // The status manager receives the weak point, the attacks from its EffectSpawner and its
        // Health, so status effects land on the weak point.
        m_statusManager.Initialise(m_weakPoint,
                                null,
                                m_weakPoint.GetComponent<EffectSpawner>().GetAttacks(),
                                null,
                                m_health,
                                null);

        m_statusManager.CallbackOnEffectSpawn += CallbackOnStatusEffectSpawn;
        m_statusManager.CallbackOnDamageEffectSpawn += CallbackOnStatusEffectSpawn;
    }

    private void OnDestroy()
    {
        m_statusManager.OnDestroy();
    }

    private void Update()
    {
        // Auto-entry runs at most once, because both branches set m_debug, which this condition
        // checks.
        if (SystemLevel.GetCurrentRoom() != null && SystemLevel.GetHeroObject() != null && !m_debug)
        {
            // Connect to new root if standalone (debug)
            if (m_transform == m_transform.root)
            {
                m_debug = true;
                GameObject roomRoot = GameObject.Find("Room (0, 0) RoomRoot");
                
                if (roomRoot != null)
                {
                    transform.parent = roomRoot.transform;
                }

                OnEnterBossRoom();
            }
            // Auto enter if room has been spawned manually
            else if(!SystemLevel.GetBossEncounterActive())
            {
                m_debug = true;
                OnEnterBossRoom();
            }
        }

        // Status effects tick every frame, whatever state the boss is in.
        m_statusManager.Update();

        if (Debug.isDebugBuild)
        {
            // Instakill the weak point - tab + k
            if (Input.GetKey(KeyCode.Tab) && Input.GetKeyDown(KeyCode.K))
            {
                OnKilled(new DamageInfo(1, 1, 0, Vector2.right, null) { m_victim = m_weakPoint });
            }
        }
    }

    public override bool GetWaitUntilFullyInRoom()
    {
        return false;
    }

    #endregion

    #region Boss
    /// <summary>
    /// The hero is moved to the boss position plus m_heroStartPosition, keeping its own z; a boss
    /// at (10, 4) with offset (-3, 0) puts the hero at (7, 4). Only the intro cutscene is skipped
    /// by m_debugSkipIntro.
    /// </summary>
    public override void OnEnterBossRoom()
    {
        Player heroPlayer = null;

        if (SystemLevel.GetHeroPlayerData() != null && SystemLevel.GetHeroObject() != null)
        {
            heroPlayer = SystemLevel.GetHeroObject().GetComponent<Player>();
        }

        if (heroPlayer != null)
        {
            if (!m_debugSkipIntro)
            {
                heroPlayer.StartCutscene(true, false);
            }

            heroPlayer.transform.position = ((Vector2)m_transform.position + m_heroStartPosition).WithZ(heroPlayer.transform.position.z);
        }

        base.OnEnterBossRoom();

        m_states.SetState("Spawn");
        StartCoroutine(CoroutineHeroEnterSequence());
    }

    public override void OnExitBossRoom()
    {
        base.OnExitBossRoom();

        m_states.SetState("Wait");
    }

    /// <summary>
    /// The weak point becomes invincible under the "WON" key, and the Idle and Hit branches of
    /// UpdateState see m_won and queue Win.
    /// </summary>
    public override void OnHeroKilled(Player killed, DamageInfo damage)
    {
        base.OnHeroKilled(killed, damage);

        if (m_health != null)
        {
            m_health.StartInvincibility("WON");
        }

        StartCoroutine(CoroutineWin());
    }

    /// <summary>
    /// Bots treat the boss as attackable only while the player is in the room and there is either
    /// an open head or a hittable shaman.
    /// </summary>
    public override bool GetAttackable()
    {
        return m_inRoom && GetBotHasTarget();
    }

    public override bool GetVulnerable()
    {
        return m_head.GetVulnerable();
    }

    // Bot boss AI
    public override GameObject GetBotTargetObject()
    {
        return GetVulnerable() ? m_weakPoint : m_shamanStates != null ? m_shamanStates.gameObject : null;
    }

    // Bot boss AI
    public override bool ShouldForceBotExitFodder(GameObject obj)
    {
        return !m_head.GetVulnerable();
    }

    #endregion

    public bool GetBotHasTarget()
    {
        return GetVulnerable() || (m_shamanHittable && m_shamanStates != null);
    }

    /// <summary>
    /// Spawn-point positions are offsets from the boss, the same sum SpawnShaman uses. Before any
    /// spawn point is chosen the boss position itself is returned.
    /// </summary>
    public Vector2 GetBotTargetPosition()
    {
        if (GetVulnerable())
        {
            return (Vector2)m_weakPoint.transform.position + m_weakPointBotTargetOffset;
        }
        else
        {
            return (Vector2)m_transform.position + (m_currShamanPos != null ? m_currShamanPos.m_spawnPos : Vector2.zero);
        }
    }

    /// <summary>
    /// Same choice as GetBotTargetPosition, but it uses the walk-to offset or the spawn point's
    /// m_botPos so the bot has somewhere to stand.
    /// </summary>
    public Vector2 GetBotTargetWalkToPosition()
    {
        if (GetVulnerable())
        {
            return (Vector2)m_weakPoint.transform.position + m_weakPointBotWalkToOffset;
        }
        else
        {
            return (Vector2)m_transform.position + (m_currShamanPos != null ? m_currShamanPos.m_botPos : Vector2.zero);
        }
    }

    // This boss doesn't have a ranged state, but the bot camps in root until hero dies - so need to route for the time being
    public bool GetCanHeroAttackAtRange()
    {
        return false;
    }

    public PropTrap GetHeadTrap()
    {
        return m_parts[0];
    }

    public PropTrap GetCenterTrap()
    {
        return m_parts[5];
    }

    public List<PropTrap> GetTraps()
    {
        return m_parts;
    }

    #region Coroutines

    private System.Collections.IEnumerator CoroutineWin()
    {
        yield break;
    }

    /// <summary>
    /// Each player that is not the hero and not inside a prop is frozen, and every active part
    /// except the head stops acting while keeping its occupant. It waits, checking once per frame
    /// end, until the hero's sprite animation stops playing, then undoes the same steps.
    /// </summary>
    private System.Collections.IEnumerator CoroutineShamanSpawnCutscene()
    {
        Player hero = SystemLevel.GetHeroObject().GetComponent<Player>();
        exSpriteAnimation heroSpriteAnim = hero.GetComponent<exSpriteAnimation>();
        
        hero.StartCutscene(m_shamanSpawnCutsceneHeroAnim, false, 0f);
        SystemLevel.PauseGhostPickupManager("boss");

        foreach (PlayerData player in SystemPlayers.GetActivePlayers())
        {
            if (!player.IsHero && player.GameObject != null)
            {
                Player plr = player.GameObject.GetComponent<Player>();

                if (!plr.IsInProp())
                {
                    plr.StartCutscene(true, false);
                    plr.enabled = false;
                }
            }
        }

        foreach (PropTrap trap in m_parts)
        {
            if (trap != m_parts[0] && trap.gameObject.activeSelf)
            {
                trap.DisableActionLeavePlayer();
            }
        }

        while (heroSpriteAnim.IsPlaying(string.Empty))
        {
            yield return Wait.ForEndOfFrame(false);
        }

        hero.EndCutscene();
        SystemLevel.ResumeGhostPickupManager("boss");

        foreach (PlayerData player in SystemPlayers.GetActivePlayers())
        {
            if (!player.IsHero && player.GameObject != null)
            {
                Player plr = player.GameObject.GetComponent<Player>();

                if (!plr.IsInProp())
                {
                    plr.enabled = true;
                    plr.EndCutscene();
                }
            }
        }

        foreach (PropTrap trap in m_parts)
        {
            if (trap != m_parts[0] && trap.gameObject.activeSelf)
            {
                trap.EnableAction();
            }
        }
    }

    #endregion

    #region State events

    /// <summary>
    /// The parameters give the previous state, so the switch reads the state just entered from the
    /// machine.
    /// </summary>
    private void OnEnterState(int oldStateId, string oldStateName)
    {
        switch (m_states.GetStateName())
        {
            case "Spawn":
            {
                // The first shaman respawn timer is rolled here; the first shaman itself is
                // spawned when Spawn is left.
                m_shamanSpawnTimer = m_shamanSpawnDelay.GetRandom();
                break;
            }

            case "Idle":
            {
                break;
            }

            case "Vulnerable":
            {
                // Opening the head makes GetVulnerable true. The head trap is disabled but keeps
                // its occupant, and the other active parts switch to a "Vulnerable" animation
                // state if they have one.
                m_head.StartVulnerable();

                m_parts[0].DisableActionLeavePlayer();

                foreach(PropTrap trap in m_parts)
                {
                    if(trap != m_parts[0] && trap.gameObject.activeSelf)
                    {
                        trap.GetComponent<AnimStateMachine>().SetStateIfFound("Vulnerable");
                    }
                }

                break;
            }

            case "Dead":
            {
                break;
            }

            case "Win":
            {
                // Only active parts are disabled and sent the "Win" state; inactive ones are left
                // untouched.
                foreach (PropTrap part in m_parts)
                {
                    if(part.gameObject.activeSelf)
                    {
                        part.DisableAction();
                        part.gameObject.SendMessage("MsgSetState", "Win");
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// Counts down only while no shaman exists or the last one has been despawned. While waiting it
    /// keeps the shaman unhittable, so bots lose that target.
    /// </summary>
    private void UpdateShamanTimer()
    {
        if (m_shamanStates == null || !m_shamanStates.gameObject.activeSelf)
        {
            m_shamanSpawnTimer -= Time.deltaTime;

            if (m_shamanSpawnTimer <= 0)
            {
                m_shamanSpawnTimer = m_shamanSpawnDelay.GetRandom();

                WeakPointSpawnPoint tempSpawnPoint = m_currShamanPos;

                // The candidate starts equal to the current point, so at least one random pick is
                // made. Points flagged for the first stage are rejected while health is above the
                // first stage ratio, for example a ratio of 0.8 against a first stage of 0.5.
                while (tempSpawnPoint == m_currShamanPos || (tempSpawnPoint.m_disabledForFirstStage && m_health.GetHealthRatio() > m_healthStages[0].m_healthRatio))
                {
                    tempSpawnPoint = m_shamanSpawnPoints[UnityEngine.Random.Range(0, m_shamanSpawnPoints.Length)];
                }

                m_currShamanPos = tempSpawnPoint;

                // The hero cutscene plays only for respawns after a first spawn; a first-time
                // respawn goes straight to SpawnShaman.
                if (m_shamanSpawnedFirstTime)
                {
                    StartCoroutine(CoroutineShamanSpawnCutscene());
                }

                SpawnShaman(m_currShamanPos);
            }

            m_shamanHittable = false;
        }
    }

    private void UpdateState(int stateId, string stateName)
    {
        switch (stateName)
        {
            case "Spawn":
            {
                // Debug skip intro 
                if (Debug.isDebugBuild && m_debugSkipIntro && m_states.GetStateTime() > 0.5f)
                {
                    m_states.QueueState("Idle");

                    m_parts[0].SendMessage("QueueState", "Inactive");
                    SystemLevel.GetCamera().ZoomStopAll();
                }

                break;
            }

            case "Idle":
            case "Hit":
            {
                UpdateShamanTimer();

                // Only Idle and Hit react to the win: the weak point is hidden and Win is queued.
                if(m_won)
                {
                    m_weakPoint.SetActive(false);

                    m_states.QueueState("Win");
                }

                break;
            }

            case "Vulnerable":
            {
                if (m_shamanSpawnDuringVulnerable)
                {
                    UpdateShamanTimer();
                }

                // Leaving as soon as the head closes keeps the part-disabling below from running
                // outside the vulnerable window.
                if (!m_head.GetVulnerable())
                {
                    m_states.SetState("Idle");
                    break;
                }

                // This is reapplied every frame while vulnerable, not once on entry.
                foreach (PropTrap trap in m_partsDisabledWhileVulnerable)
                {
                    if (m_leaveGhostsInDisabledParts)
                    {
                        trap.DisableActionLeavePlayer();
                    }
                    else
                    {
                        trap.DisableAction();
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// The cases are the states this boss is leaving.
    /// </summary>
    private void OnExitState(int newStateId, string newStateName)
    {
        switch (m_states.GetStateName())
        {
            case "Spawn":
            {
                // The hero's intro cutscene ends here, and the first shaman always appears at
                // spawn point 0. A coin flip either sends it to Idle or despawns it with the
                // first-time flag cleared, so it quickly reappears at a different point.
                OnSpawnComplete();

                m_currShamanPos = m_shamanSpawnPoints[0];
                SpawnShaman(m_shamanSpawnPoints[0]);

                if (UnityEngine.Random.value > 0.5f)
                {
                    m_shamanStates.SetStateIfFound("Idle");
                }
                else
                {
                    m_shamanSpawnedFirstTime = false;
                    m_shamanStates.SetStateIfFound("Despawn");
                }

                break;
            }

            case "Vulnerable":
            {
                // The head trap is restored, the stage parts queued during the fight are switched
                // on, and the statuses on the weak point are cleared.
                m_parts[0].EnableAction();

                foreach (UnityEngine.GameObject obj in m_enablePartsAfterVulnerable)
                {
                    obj.SetActive(true);
                }

                m_enablePartsAfterVulnerable.Clear();

                foreach (PropTrap trap in m_partsDisabledWhileVulnerable)
                {
                    trap.EnableAction();
                }

                m_statusManager.RemoveAllStatuses();

                break;
            }
        }
    }

    #endregion

    #region Shaman

    /// <summary>
    /// Runs for the shaman's state machine, which SpawnShaman hooks up.
    /// </summary>
    private void OnShamanEnterState(int oldStateId, string oldStateName)
    {
        m_shamanHittable = false;

        switch (m_shamanStates.GetStateName())
        {
            case "Idle":
            case "Hit":
            {
                m_shamanHittable = true;
                break;
            }

            case "Despawn":
            case "DespawnFirstTime":
            {
                // The shaman is made invincible while it leaves so it cannot take hits during the
                // despawn animation.
                if (m_shamanStates != null && m_shamanStates.gameObject.activeSelf)
                {
                    m_shamanStates.GetComponent<Health>().StartInvincibility("despawn");
                }

                break;
            }

            case "Death":
            {
                // The shaman's death is what opens the boss up; Vulnerable is queued rather than
                // set.
                m_states.QueueState("Vulnerable");
                break;
            }

            case "Despawned":
            case "Dead":
            {
                // A cleared first-time flag gives a 0.1-second timer so the shaman returns almost
                // at once; otherwise the normal random delay is used. Despawning the object then
                // lets UpdateShamanTimer count down.
                if (!m_shamanSpawnedFirstTime)
                {
                    m_shamanSpawnTimer = 0.1f;
                }
                else
                {
                    m_shamanSpawnTimer = m_shamanSpawnDelay.GetRandom();
                }

                if (m_shamanStates != null && m_shamanStates.gameObject.activeSelf)
                {
                    m_shamanStates.gameObject.Despawn();
                }

                break;
            }
        }
    }

    private void OnShamanUpdateState(int stateId, string stateName)
    {
        switch (stateName)
        {
            case "Idle":
            case "Hit":
            {
                break;
            }
        }
    }

    private void OnShamanExitState(int newStateId, string newStateName)
    {
        switch (m_shamanStates.GetStateName())
        {
            case "Vulnerable":
            {
                break;
            }
        }
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Only damage to the weak point counts. A stage fires when the ratio moves from above its
    /// threshold to at or below it: from 0.6 to 0.45 crosses 0.5, and the next hit from 0.45 does
    /// not fire it again. One large hit can cross several stages at once.
    /// </summary>
    private void OnDamaged(DamageInfo info)
    {
        if (info.m_victim == m_weakPoint)
        {
            m_statusManager.OnDamaged(info);

            foreach (HealthStage stage in m_healthStages)
            {
                if (m_healthRatioPrev > stage.m_healthRatio && m_health.GetHealthRatio() <= stage.m_healthRatio)
                {
                    m_enablePartsAfterVulnerable.AddRange(stage.m_enableParts);

                    foreach (Message message in stage.m_messages)
                    {
                        message.SendTo(gameObject);
                    }
                }
            }

            m_healthRatioPrev = m_health.GetHealthRatio();
        }
    }

    /// <summary>
    /// Every part is disabled, but only active ones are sent the "Death" state; SystemLevel and the
    /// status manager are then told that the boss was killed.
    /// </summary>
    private void OnKilled(DamageInfo info)
    {
        if (info.m_victim == m_weakPoint)
        {
            m_states.SetState("Death");

            foreach (PropTrap part in m_parts)
            {
                part.DisableAction();

                if(part.gameObject.activeSelf)
                {
                    part.gameObject.SendMessage("MsgSetState", "Death");
                }
            }

            Singleton<SystemLevel>.Get.OnBossKilled();

            m_statusManager.OnKilled();
        }
    }

    /// <summary>
    /// The spheres are drawn at the stored offsets as world positions, not added to the boss
    /// position: blue for the shaman spawn and cyan for the bot position.
    /// </summary>
    private void OnDrawGizmos()
    {
        foreach (WeakPointSpawnPoint point in m_shamanSpawnPoints)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(point.m_spawnPos, 1);
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(point.m_botPos, 1);
        }
    }

    #endregion

    #region Spawn

    /// <summary>
    /// The shaman is spawned at the boss position plus the offset and parented to the boss.
    /// m_shamanStates is replaced by the new instance, whose delegates are then hooked, and the
    /// health bar is rebound to the weak point's Health.
    /// </summary>
    private void SpawnShaman(WeakPointSpawnPoint spawnPointData)
    {
        Vector2 position = m_transform.position + (Vector3)spawnPointData.m_spawnPos;
        GameObject shamanObj = m_shamanPrefab.Spawn(position, Quaternion.identity, m_transform);
        m_shamanStates = shamanObj.GetComponent<AnimStateMachine>();
        m_healthBar.SetHealthComponent(m_weakPoint.GetComponent<Health>());
        shamanObj.GetComponent<BossBuriedStatueShaman>().SetSpawnPointData(spawnPointData);

        m_shamanStates.SetDelegateOnEnterState(OnShamanEnterState);
        m_shamanStates.SetDelegateUpdateState(OnShamanUpdateState);
        m_shamanStates.SetDelegateOnExitState(OnShamanExitState);

        // The first spawn plays SpawnFirstTime and sets the flag, so later spawns keep the
        // prefab's default starting state.
        if (!m_shamanSpawnedFirstTime)
        {
            m_shamanStates.SetStateIfFound("SpawnFirstTime");
            m_shamanSpawnedFirstTime = true;
        }
    }

    #endregion

    #region Extra Parts

    /// <summary>
    /// The positions are offsets from the boss's transform; the whole entry is handed to the
    /// spawned shaman through SetSpawnPointData.
    /// </summary>
    [System.Serializable]
    public class WeakPointSpawnPoint
    {
        [SerializeField]
        public bool m_flipX;

        [SerializeField]
        [TooltipAttribute("Position weakpoint spawns at")]
        public Vector2 m_spawnPos = Vector2.zero;

        [SerializeField]
        [TooltipAttribute("Positions bot hero runs to. Must be within room bounds")]
        public Vector2 m_botPos = Vector2.zero;

        [SerializeField]
        [TooltipAttribute("Id of effect to play when mask is spawned (so each can have different angle)")]
        public int m_maskEffectId;

        [SerializeField]
        public bool m_disabledForFirstStage;
    }

    #endregion

    #region Active Parts

    /// <summary>
    /// Activates one random extra part that is currently inactive and puts it into Spawn; if every
    /// extra part is already active, it does nothing.
    /// </summary>
    private void MsgRaiseArm()
    {
        AnimStateMachine extraPart = null;
        List<AnimStateMachine> availableParts = m_extraParts.FindAll(delegate (AnimStateMachine trap)
        {
            return !trap.gameObject.activeSelf;
        });

        if (availableParts.Count > 0)
        {
            extraPart = availableParts[UnityEngine.Random.Range(0, availableParts.Count)];
        }

        if (extraPart != null)
        {
            extraPart.gameObject.SetActive(true);
            extraPart.SetStateIfFound("Spawn");
        }
    }

    private void MsgWeakPointOn()
    {
        m_weakPoint.SetActive(true);
    }

    /// <summary>
    /// Hiding the weak point also removes any statuses still running on it.
    /// </summary>
    private void MsgWeakPointOff()
    {
        m_weakPoint.SetActive(false);
        m_statusManager.RemoveAllStatuses();
    }

    #endregion

    #region Debuff Effects

    /// <summary>
    /// A depth override of -20 is sent to each status effect object and, through the ParticleMotion
    /// callback, to every particle that object spawns.
    /// </summary>
    private void CallbackOnStatusEffectSpawn(GameObject obj)
    {
        obj.SendMessage("MsgAddDepthOverride", -20, SendMessageOptions.DontRequireReceiver);

        ParticleMotion particleMotion = obj.GetComponent<ParticleMotion>();

        if (particleMotion != null)
        {
            particleMotion.CallbackOnSpawnParticle = CallbackOnStatusEffectSpawnParticle;
        }
    }

    private void CallbackOnStatusEffectSpawnParticle(GameObject obj)
    {
        obj.SendMessage("MsgAddDepthOverride", -20, SendMessageOptions.DontRequireReceiver);
    }

    #endregion

    /// <summary>
    /// A threshold on the weak point's health ratio (0.5 by default) with the parts and messages
    /// that OnDamaged triggers when it is crossed.
    /// </summary>
    [System.Serializable]
    private class HealthStage
    {
        [SerializeField]
        public List<UnityEngine.GameObject> m_enableParts;

        [SerializeField]
        public List<Message> m_messages;

        [SerializeField]
        public float m_healthRatio = 0.5f;
    }
}
