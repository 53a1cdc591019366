/*
 * Runs a three-headed boss body that moves by adding up the move input of every player inhabiting
 * one of its head parts. An AnimStateMachine calls OnEnterState, OnUpdateState and OnExitState,
 * which decide when the body takes that input, when it is invincible and when it drops a head.
 * OnDamaged checks two health-ratio thresholds to trigger LoseHead, and OnKilled enters Death.
 * While the body is controlled, Update spawns switches at free offset nodes on random timers and
 * pauses, and the switch messages free those nodes again. Head monsters report their creation and
 * death by message, and the third death reports the boss as killed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossHydra : Boss
{
  [SpaceAttribute(5.0f)]
  [HeaderAttribute("Hydra Data")]
  [SerializeField]
  private GameObject m_switchPrefab;
  /// <summary>
  /// Seconds between switch spawns, drawn again each time the timer runs out.
  /// </summary>
  [SerializeField]
  private MinMaxRange m_switchSpawnRate = new MinMaxRange(5.0f, 10.0f);
  /// <summary>
  /// Spawn nodes as offsets from the current room's position; Start sizes
  /// m_activeSwitchAtSpawnNodes to one slot per entry.
  /// </summary>
  [SerializeField]
  private List<Vector2> m_switchSpawnOffsets;
  /// <summary>
  /// Bot stand positions per spawn node, with the same indices as m_switchSpawnOffsets; Start fills
  /// any missing entry with that node's spawn offset.
  /// </summary>
  [SerializeField]
  private List<Vector2> m_switchSpawnBotPosOffsets;
  /// <summary>
  /// How many switches spawn before a pause; its Value is compared and re-randomised after each
  /// pause.
  /// </summary>
  [SerializeField]
  private MinMaxRange m_switchNumBeforePause = new MinMaxRange(3.0f);
  [SerializeField]
  private MinMaxRange m_switchPauseTime = new MinMaxRange(0.0f);
  /// <summary>
  /// Head parts, indexed to match anim node indices and head monster numbers; LoseHead and the
  /// LoseHead exit step index 0 to 2 directly, so at least three are needed.
  /// </summary>
  [SerializeField]
  private List<PropTrap> m_parts;
  /// <summary>
  /// Health ratios at which a head is lost; Init's per-hit cap assumes 1 &gt; ratio1 &gt; ratio2
  /// &gt; 0.
  /// </summary>
  [SerializeField]
  private float m_loseHeadHealthRatio1;
  [SerializeField]
  private float m_loseHeadHealthRatio2;
  [SerializeField]
  private float m_attackingMoveSpeedEndTime = 2.0f;
  /// <summary>
  /// Damage whose source object has exactly this name takes the fixed-damage path in OnDamaged.
  /// </summary>
  [SerializeField]
  private string m_propSpawnDFXName = "DFX_HydraPropDamage (Clone)";
  [SerializeField]
  private float m_propSpawnDFXDamage = 10.0f;
  [SerializeField]
  private float m_propSpawnDFXKnockbackMult = 5.0f;
  /// <summary>
  /// Rectangle whose center is offset by the boss position each frame; a hero inside it is pulled
  /// downward.
  /// </summary>
  [SerializeField]
  private Rect m_heroNoGoZone = new Rect();
  [SerializeField]
  private ColorTinter[] m_flashOnHit;
  [SerializeField]
  private float m_flashOnHitAlpha = 0.5f;
  [SerializeField]
  private float m_knockbackSpeed = 200.0f;
  [SerializeField]
  private float m_knockbackTime = 0.3f;
  [SerializeField]
  private GameObject m_spawnOnHit;
  [SerializeField]
  private AudioCue m_soundHit;
  private PlayerData m_playerData;
  private AnimStateMachine m_states;
  private exSprite m_sprite;
  private exSpriteAnimation m_spriteAnimation;
  private Animation m_unityAnimation;
  private PlayerMovement m_playerMovement;
  private Health m_health;
  private AnimNodes m_animNodes;
  private EffectSpawner m_effectSpawner;
  private bool m_initialised;
  private bool m_movingBackwards;
  private bool m_inControlledState;
  /// <summary>
  /// Cleared while heads are being lost so Update stops snapping head parts to the animation nodes.
  /// </summary>
  private bool m_animNodesEnabled = true;
  private bool m_bodyDead;
  private int m_switchesTriggered;
  private float m_switchSpawnTimer;
  private PlayerStatusManager m_statusManager = new PlayerStatusManager();
  private int m_switchSpawnedSincePause;
  private float m_switchPauseTimer;
  /// <summary>
  /// Sprite frame carried over when swapping between Run and RunBack; -1 means there is none to
  /// restore.
  /// </summary>
  private int m_moveAnimFrame = -1;
  /// <summary>
  /// Bit i is set when head i has been lost.
  /// </summary>
  private int m_headsLostMask;
  private int m_headMonstersCreated;
  private int m_headMonstersKilled;
  private List<GameObject> m_activeSwitches = new List<GameObject>();
  private List<GameObject> m_activeSwitchAtSpawnNodes = new List<GameObject>();
  /// <summary>
  /// Yields heads 0 to 2 in a shuffled order; LoseHead casts it to int for the current head and
  /// then calls Next.
  /// </summary>
  private ShuffledIndex m_loseHeadOrder = new ShuffledIndex(3);
  /// <summary>
  /// Health ratio after the previous hit, used to detect the moment a threshold is crossed.
  /// </summary>
  private float m_healthRatioPrev = 1.0f;
  /// <summary>
  /// Current downward pull speed on the hero, built up inside the no-go zone and decayed outside
  /// it.
  /// </summary>
  private float m_noGoZoneAccel;
  private bool m_shouldEnterWinState;
  private static readonly string ANIM_HIT_NAME = "AnimHitBounce";
  /// <summary>
  /// Live head monsters indexed by head number; an entry is null before creation and after death.
  /// </summary>
  private GameObject[] m_headMonsters = new GameObject[3];
  /// <summary>
  /// Bots aim within this horizontal distance of the body and within this vertical band below it.
  /// </summary>
  private static readonly float BODY_WIDTH_FOR_BOT_TO_TARGET = 30.0f;
  private static readonly float BODY_Y_OFFSET_FOR_BOT_TO_TARGET = 5.0f;
  private static readonly float SUCKACCEL = 2.5f;
  private static readonly float SUCKVELMAX = 10.0f;
  /// <summary>
  /// Pull decays five times faster than it builds: 12.5 per second against 2.5.
  /// </summary>
  private static readonly float SUCKDEACCEL = SUCKACCEL * 5.0f;
  private static readonly string MSG_ONCOLLIDING = "OnColliding";

  [Serializable]
  private class HealthStageSpawn
  {
    public GameObject m_prefab;
    public bool m_useSpawnConstraints;
    public Vector2 m_offsetFromRoom = Vector2.zero;
  }

  [Serializable]
  private class HealthStage
  {
    public float m_healthRatio = 0.5f;
    public List<HealthStageSpawn> m_spawns;
    public List<Message> m_messages;
  }

  /// <summary>
  /// The spawn timer is drawn here, so the first switch appears only after a full random interval.
  /// </summary>
  public override void OnEnterBossRoom()
  {
    base.OnEnterBossRoom();

    m_switchSpawnTimer = m_switchSpawnRate.GetRandom();
    m_states.SetState("Spawn");

    StartCoroutine(CoroutineHeroEnterSequence());
  }

  public override void OnExitBossRoom()
  {
    if (m_won)
    {
      return;
    }

    Debug.LogError("Exited boss room");
    base.OnExitBossRoom();
    SystemLevel.GetCamera().ClearDynamicZoomTargets();
    m_states.SetState("Wait");
    // Leaving the room mid-fight puts the boss back into waiting, unless the boss has already
    // won.
    Debug.Log("Exited boss room in hydra fight");
  }

  /// <summary>
  /// Body and head monsters become invincible under the "WON" tag, so nothing on the boss side can
  /// die after the hero has fallen.
  /// </summary>
  public override void OnHeroKilled(Player killed, DamageInfo damage)
  {
    base.OnHeroKilled(killed, damage);

    if (m_health != null)
    {
      m_health.StartInvincibility("WON");
    }

    foreach (var monster in m_headMonsters)
    {
      if (monster != null)
      {
        monster.SendMessage("StartInvincibility", "WON");
      }
    }

    StopKillingBlowEffects(killed, damage);

    StartCoroutine(CoroutineWin());
  }

  public override bool GetAttackable()
  {
    return SystemLevel.GetBossEncounter().GetInBossRoom() && !m_bodyDead;
  }

  public override bool GetVulnerable()
  {
    return true;
  }

  /// <summary>
  /// Returns true only for this boss's live head monster objects.
  /// </summary>
  public override bool ShouldForceBotStayInFodder(GameObject obj)
  {
    for (int i = 0; i < m_headMonsters.Length; ++i)
    {
      if (obj == m_headMonsters[i])
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Aims 10 units past the hero toward the boss and 5 units up, then clamps to the body's area.
  /// Hero (100,0), boss (150,20): x becomes 110, clamped to [120,180] is 120; y becomes 5, clamped
  /// to [15,20] is 15.
  /// </summary>
  public override Vector2 GetNonVulnerableTargetPosition()
  {
    Vector2 sourcePosition = SystemLevel.GetHeroObject().transform.position;
    float x = Mathf.Clamp(sourcePosition.x + (transform.position.x - sourcePosition.x < 0 ? -10 : 10), transform.position.x - BODY_WIDTH_FOR_BOT_TO_TARGET, transform.position.x + BODY_WIDTH_FOR_BOT_TO_TARGET);
    float y = Mathf.Clamp(sourcePosition.y + BODY_Y_OFFSET_FOR_BOT_TO_TARGET, transform.position.y - BODY_Y_OFFSET_FOR_BOT_TO_TARGET, transform.position.y);

    return new Vector2(x, y);
  }

  public override UnityEngine.Vector2 GetVulnerableTargetPosition()
  {
    return GetNonVulnerableTargetPosition();
  }

  public List<GameObject> GetActiveSwitches()
  {
    return m_activeSwitches;
  }

  /// <summary>
  /// Finds the node that holds this switch and returns the matching bot offset, or zero if the
  /// switch is not on any node.
  /// </summary>
  public Vector2 GetSwitchBotPosition(GameObject switchInstance)
  {
    for (int i = 0; i < m_activeSwitchAtSpawnNodes.Count; ++i)
    {
      if (switchInstance == m_activeSwitchAtSpawnNodes[i])
      {
        return m_switchSpawnBotPosOffsets[i];
      }
    }

    return Vector2.zero;
  }

  /// <summary>
  /// The four shake helpers differ only in the shake strength passed to the camera.
  /// </summary>
  public void AnimShake1(float time)
  {
    CameraMain camera = SystemLevel.GetCamera();
    camera.Shake(time, CameraMain.eShake.Soft);
  }

  public void AnimShake2(float time)
  {
    CameraMain camera = SystemLevel.GetCamera();
    camera.Shake(time, CameraMain.eShake.Medium);
  }

  public void AnimShake3(float time)
  {
    CameraMain camera = SystemLevel.GetCamera();
    camera.Shake(time, CameraMain.eShake.Hard);
  }

  public void AnimShake4(float time)
  {
    CameraMain camera = SystemLevel.GetCamera();
    camera.Shake(time, CameraMain.eShake.Mega);
  }

  /// <summary>
  /// Slow motion is keyed by the object name, which AnimSlowMoEnd and OnExitState also use to end
  /// it.
  /// </summary>
  public void AnimSlowMo(float speed)
  {
    SystemTime.SlowMoBegin(gameObject.name, speed);
  }

  public void AnimSlowMoEnd()
  {
    SystemTime.SlowMoEnd(gameObject.name);
  }

  public void AnimSlowMoPause(float time)
  {
    SystemTime.SlowMoPause(gameObject.name, time);
  }

  /// <summary>
  /// If the clip cannot be played by name, it is registered on the Animation component and played
  /// again.
  /// </summary>
  private void AnimPlayAnim(UnityEngine.Object animation)
  {
    Animation unityAnimation = GetComponent<Animation>();
    AnimationClip clip = animation as AnimationClip;
    if (unityAnimation != null && clip != null && !unityAnimation.Play(clip.name))
    {
      unityAnimation.AddClip(clip, clip.name);
      unityAnimation.Play(clip.name);
    }
  }

  private void Init()
  {
    m_sprite = GetComponent<exSprite>();
    m_spriteAnimation = GetComponent<exSpriteAnimation>();
    m_unityAnimation = GetComponent<Animation>();

    m_playerMovement = GetComponent<PlayerMovement>();
    m_playerMovement.InitAsPlayer(m_playerData);
    m_health = GetComponent<Health>();
    m_animNodes = GetComponent<AnimNodes>();
    m_effectSpawner = GetComponent<EffectSpawner>();

    // Caps one hit below 90% of the smallest gap between 1, ratio1, ratio2 and 0, so a hit crosses
    // at most one threshold. With 0.66 and 0.33, the gaps are 0.34, 0.33 and 0.33, giving a cap of
    // 0.297 of max health.
    float safeClearance = Mathf.Min(1.0f - m_loseHeadHealthRatio1, m_loseHeadHealthRatio1 - m_loseHeadHealthRatio2);
    safeClearance = Mathf.Min(safeClearance, m_loseHeadHealthRatio2);
    m_health.SetMaxDamagePerHit(m_health.GetHealthMax() * safeClearance * 0.9f);

    // Status effects and their damage effects reposition themselves through the spawn callbacks,
    // and every head part is registered with the manager.
    m_statusManager.Initialise(gameObject, null, m_effectSpawner.GetAttacks(), m_playerMovement, m_health);
    m_statusManager.CallbackOnEffectSpawn += CallbackOnStatusEffectSpawn;
    m_statusManager.CallbackOnDamageEffectSpawn += CallbackOnStatusEffectSpawn;
    foreach (var part in m_parts)
    {
      m_statusManager.AddPart(part.gameObject);
    }

    m_initialised = true;
  }

  /// <summary>
  /// Init runs first because the state callbacks use the movement and health components it caches.
  /// </summary>
  private void Start()
  {
    Init();

    // Animation states
    m_states = GetComponent<AnimStateMachine>();
    m_states.SetDelegateUpdateState(OnUpdateState);
    m_states.SetDelegateOnEnterState(OnEnterState);
    m_states.SetDelegateOnExitState(OnExitState);

    // One empty slot per spawn node; the bot offset list is padded to the same length.
    for (int i = 0; i < m_switchSpawnOffsets.Count; ++i)
    {
      m_activeSwitchAtSpawnNodes.Add(null);
      if (!m_switchSpawnBotPosOffsets.IsIndexValid(i))
      {
        m_switchSpawnBotPosOffsets.Add(m_switchSpawnOffsets[i]);
      }
    }

    // This invincibility is lifted when the Spawn state exits.
    m_health.StartInvincibility("Spawn");
  }

  private void OnDestroy()
  {
    if (m_statusManager != null)
      m_statusManager.OnDestroy();

    if (SystemMain.GetDeloadInProgress())
    {
      return;
    }
  }

  private void Update()
  {
    if (!m_initialised)
    {
      return;
    }

    // Does nothing during a boss encounter while the hero is outside the boss room.
    if (SystemLevel.GetBossEncounterActive() && !SystemLevel.Get.GetInBossRoom())
    {
      return;
    }

    // A body left at the scene root is reparented under the room root object with this name, if it
    // exists.
    if (transform == transform.root)
    {
      var masterRoomRoot = GameObject.Find("Room (0, 0) RoomRoot");
      if (masterRoomRoot != null)
      {
        transform.parent = masterRoomRoot.transform;
      }
    }

    m_statusManager.Update();

    // Node positions
    if (m_animNodes != null && m_animNodesEnabled)
    {
      // Moves each head's parent to its animation node, up to the smaller of the part and node
      // counts.
      for (int i = 0; i < m_parts.Count && i < m_animNodes.GetNumNodes(); ++i)
      {
        m_parts[i].transform.parent.position = m_animNodes.GetPosition(i);
      }
    }

    if (m_inControlledState && !IsDead())
    {
      // Switch spawning
      m_switchPauseTimer -= Time.deltaTime;
      // A switch can spawn only after the pause ends, while no switch is active, and only if a
      // prefab and a current room exist.
      if (m_switchPauseTimer < 0 && m_activeSwitches.Count == 0 && m_switchPrefab != null && SystemLevel.GetCurrentRoom())
      {
        m_switchSpawnTimer -= Time.deltaTime;
        if (m_switchSpawnTimer <= 0)
        {
          m_switchSpawnTimer = m_switchSpawnRate.GetRandom();

          GameObject spawnInstance = null;
          if (m_switchSpawnOffsets.Count > 0)
          {
            int length = m_switchSpawnOffsets.Count;

            // Starts at a random node and walks forward cyclically to the first free one. With 3
            // nodes and a start of 2, it checks 2, then 0, then 1.
            int randIndex = UnityEngine.Random.Range(0, length);
            for (int i = 0; i < length; ++i)
            {
              if (randIndex >= length)
              {
                randIndex = 0;
              }

              if (m_activeSwitchAtSpawnNodes[randIndex] == null)
              {
                spawnInstance = SystemLevel.GetCurrentRoom().SpawnInRoom(m_switchPrefab, (Vector2)SystemLevel.GetCurrentRoom().transform.position + m_switchSpawnOffsets[randIndex]);
                m_activeSwitchAtSpawnNodes[randIndex] = spawnInstance;
                break;
              }

              ++randIndex;
            }
          }

          if (spawnInstance != null)
          {
            m_activeSwitches.Add(spawnInstance);
            m_switchSpawnedSincePause++;
            // After the drawn number of spawns, a pause begins and the count target is
            // re-randomised.
            if (m_switchSpawnedSincePause >= m_switchNumBeforePause.Value)
            {
              m_switchPauseTimer = m_switchPauseTime.GetRandom();
              m_switchNumBeforePause.Randomise();
              m_switchSpawnedSincePause = 0;
            }
          }
        }
      }


      // Movement input
      Vector2 input = Vector2.zero;
      // Players on enabled parts add their move input, except those that attacked less than
      // m_attackingMoveSpeedEndTime ago.
      foreach (var part in m_parts)
      {
        if (part.enabled)
        {
          var player = part.GetInhabitingPlayerData();
          if (player != null)
          {
            if (!part.GetAttacking() || part.GetTimeSinceAttack() >= m_attackingMoveSpeedEndTime)
            {
              input += player.GetInputMove();
            }
          }
        }
      }

      // Inputs shorter than 0.2 are treated as zero; otherwise the magnitude returned by
      // NormalizeMag is capped at 1 and multiplied back in.
      if (input.sqrMagnitude <= 0.04f)
      {
        input = Vector2.zero;
      }
      else
      {
        float magnitude = Utils.NormalizeMag(ref input);
        input *= Mathf.Min(1, magnitude);
      }

      // Status effects scale the move speed; 1.0 is the base.
      m_playerMovement.SetSpeedMultiplier(m_statusManager.ApplyPlayerModifier(PlayerModifier.eType.MonsterSpeed, 1.0f));
      m_playerMovement.SetInputOverride(input);

      // Bring hero into restricted area
      if (SystemLevel.GetHeroObject() == null)
      {
        // Without a hero, the no-go pull is skipped for this frame.
        return;
      }

      Vector2 heroPos = SystemLevel.GetHeroObject().transform.position;
      Rect noGoZone = m_heroNoGoZone;
      noGoZone.center = noGoZone.center + (Vector2)transform.position;
      if (noGoZone.Contains(heroPos) && !m_bodyDead)
      {
        PlayerData data = SystemLevel.GetHeroPlayerData();
        Vector2 inputHero = data.GetInputMove();

        // dirMult is |1 - input.y|: pressing up gives 0 and no pull, no input gives 1, and
        // pressing down gives 2, which doubles both the build-up and the push. With no input, the
        // pull reaches its cap of 10 after 4 seconds.
        float dirMult = Mathf.Abs(1 - inputHero.y);
        m_noGoZoneAccel += SUCKACCEL * Time.deltaTime * dirMult;
        m_noGoZoneAccel = Mathf.Min(m_noGoZoneAccel, SUCKVELMAX);

        SystemLevel.GetHeroObject().GetComponent<PlayerMovement>().AddImpulse(new Vector2(0.0f, -m_noGoZoneAccel * dirMult));
      }
      else
      {
        m_noGoZoneAccel = Mathf.Max(0.0f, m_noGoZoneAccel - SUCKDEACCEL * Time.deltaTime);
      }
    }
  }

  /// <summary>
  /// Clears the switch's node slot so a new switch can spawn there, and drops it from camera zoom.
  /// </summary>
  private void RemoveActiveSwitch(GameObject from)
  {
    SystemLevel.GetCamera().RemoveDynamicZoomTarget(from);
    m_activeSwitches.Remove(from);

    for (int i = 0; i < m_activeSwitchAtSpawnNodes.Count; ++i)
    {
      if (m_activeSwitchAtSpawnNodes[i] == from)
      {
        m_activeSwitchAtSpawnNodes[i] = null;
        break;
      }
    }
  }


  private void MsgOnSwitchHydra(GameObject from)
  {
    RemoveActiveSwitch(from);
  }

  /// <summary>
  /// Only this message counts the switch as triggered; the other two just remove it.
  /// </summary>
  private void MsgOnSwitch(GameObject from)
  {
    RemoveActiveSwitch(from);
    m_switchesTriggered++;
  }

  private void MsgOnSwitchDestroyed(GameObject from)
  {
    RemoveActiveSwitch(from);
  }

  /// <summary>
  /// Tells the matching head part about its monster and records it under its head number.
  /// </summary>
  private void MsgHydraHeadCreated(BossHydraHeadMonster headMonster)
  {
    m_headMonstersCreated++;
    m_parts[headMonster.GetHeadNumber()].SendMessage("MsgHeadMonsterCreated", headMonster.gameObject);
    m_headMonsters[headMonster.GetHeadNumber()] = headMonster.gameObject;
  }

  private void MsgHydraHeadKilled(BossHydraHeadMonster headMonster)
  {
    // Deaths reported after the win are ignored.
    if( m_won )
    {
      // If we've already won, then this isn't news at all...
      return;
    }
    for (int i = 0; i < m_headMonsters.Length; ++i)
    {
      if (m_headMonsters[i] == headMonster.gameObject)
      {
        m_headMonsters[i] = null;
      }
    }

    // This counts deaths, not distinct heads; the third one reports the boss as killed.
    m_headMonstersKilled++;
    if (m_headMonstersKilled == 3)
    {
      OnBossKilled();
    }
  }

  private void OnBossKilled()
  {
    foreach (var switch_ in m_activeSwitches)
    {
      if (switch_ != null)
      {
        switch_.SendMessage(AnimStateMachine.STR_MSGSETSTATE, "HeroWin", SendMessageOptions.DontRequireReceiver);
      }
    }

    SystemLevel.Get.OnBossKilled();
  }

  private bool IsDead()
  {
    // Requires both the body's death and three head monster deaths.
    return m_bodyDead && m_headMonstersKilled == 3;
  }

  private void OnEnterState(int oldStateId, string oldState)
  {
    // Only Idle, Run, RunBack and Dead hand movement to the players; every other state clears the
    // flag.
    m_inControlledState = false;

    switch (m_states.GetStateName())
    {
    case "Idle":
      {
        m_inControlledState = true;
        break;
      }

    case "Run":
    case "RunBack":
    {
      m_inControlledState = true;
      // Continues a run cycle from the frame saved when the other run direction exited; frame 0 is
      // not restored.
      if (m_moveAnimFrame > 0)
      {
        m_spriteAnimation.SetFrame(null, m_moveAnimFrame);
      }

      break;
    }

    case "Cutscene":
      {
        m_playerMovement.InputOff("cut");
        m_playerMovement.Stop();
        m_health.StartInvincibility("cut");
        break;
      }

    case "LoseHead":
      {
        // LoseHead runs before input is turned off and the body is stopped; the head order
        // advances by one.
        LoseHead(false);
        m_playerMovement.InputOff("losehead");
        m_playerMovement.Stop();
        m_health.StartInvincibility("losehead");
        break;
      }

    case "Death":
      {
        // The body is marked dead before the final head is lost.
        m_bodyDead = true;
        m_playerMovement.InputOff("dead");
        LoseHead(true);
        break;
      }

      case "Dead":
      {
        m_inControlledState = true;
        foreach (var part in m_parts)
        {
          part.gameObject.SetActive(false);
        }
        break;
      }

      case "Win":
      {
        m_playerMovement.InputOff("win");
        m_health.StartInvincibility("win");

        // Heads already in the Lost state are hidden, and the rest roar.
        foreach (var part in m_parts)
        {
          AnimStateMachine states = part.GetComponent<AnimStateMachine>();
          if (states != null)
          {
            if (states.GetStateName() == "Lost")
            {
              part.gameObject.SetActive(false);
            }
            else
            {
              part.gameObject.GetComponent<BossHydraHead>().Roar();
            }
          }
        }

        break;
      }
    }
  }

  private void OnExitState(int newStateId, string newState)
  {
    // Clear animation specific
    m_playerMovement.AnimInputOn();
    m_playerMovement.AnimMoveStop();
    m_playerMovement.AnimInputMultiplyStop();
    if (m_health)
      m_health.AnimClearTags();
    m_playerMovement.ForceRotationUpdate();
    m_playerMovement.SetAnimMoveEnabled(true);
    SystemTime.SlowMoEnd(name);

    switch (m_states.GetStateName())
    {
    case "Spawn":
      {
        OnSpawnComplete();
        m_health.StopInvincibility("Spawn");
        break;
      }

    case "Idle":
      {
        StopUnityAnimClip();
        break;
      }

    case "Run":
    case "RunBack":
    {
      StopUnityAnimClip();

      // The frame is kept only when switching run direction, and any other exit resets it.
      if (newState == "Run" || newState == "RunBack")
      {
        m_moveAnimFrame = m_spriteAnimation.GetCurFrameIndex();
      }
      else
      {
        m_moveAnimFrame = -1;
      }
      break;
    }

    case "LoseHead":
      {
        m_playerMovement.InputOn("losehead");
        m_health.StopInvincibility("losehead");

        // Clear states once we're back on our feet
        for (int i = 0; i < 3; ++i)
        {
          PropTrap part = m_parts[i];
          AnimStateMachine states = part.GetComponent<AnimStateMachine>();
          if (states != null)
          {
            if (states.GetStateName() == "Lost")
            {
              part.gameObject.SetActive(true);
            }
          }
        }

        m_animNodesEnabled = true;
        break;
      }

    case "Cutscene":
      {
        m_playerMovement.InputOn("cut");
        m_health.StopInvincibility("cut");
        break;
      }
    }
  }

  private void OnUpdateState(int stateId, string state)
  {
    // In the editor without a boss encounter, Wait moves straight to Idle.
    if (Application.isEditor && !SystemLevel.GetBossEncounterActive() && state == "Wait")
    {
      m_states.QueueState("Idle");
    }

    switch (state)
    {
    case "Idle":
      {
        if (IsMoving())
        {
          // Run or RunBack is chosen by the sign of the facing x direction.
          m_movingBackwards = m_playerMovement.GetFaceDirection().x < 0.0f;
          m_states.QueueState(m_movingBackwards ? "RunBack" : "Run");
        }

        if (m_shouldEnterWinState)
        {
          m_states.QueueState("Win");
        }
        break;
      }

    case "Run":
    case "RunBack":
      {
        // The playback speed of the run animation follows the status modifier, so slowing effects
        // also slow the cycle.
        m_spriteAnimation.GetAnimation(m_movingBackwards ? "Hydra_Body_RunBack2" : "Hydra_Body_Run2").speed = m_statusManager.ApplyPlayerModifier(PlayerModifier.eType.MonsterMoveAnimSpeed, 1.0f);

        if (!IsMoving())
        {
          m_states.QueueState("Idle");
        }
        else if (m_movingBackwards != (m_playerMovement.GetFaceDirection().x < 0.0f))
        {
          m_movingBackwards = !m_movingBackwards;
          m_states.QueueState(m_movingBackwards ? "RunBack" : "Run");
        }

        if (m_shouldEnterWinState)
        {
          m_states.QueueState("Win");
        }
        break;
      }
    }
  }

  /// <summary>
  /// Pushes by direction times m_knockbackSpeed times multiplier for m_knockbackTime, and skips a
  /// push that would be zero.
  /// </summary>
  public void KnockbackPush(Vector2 direction, float multiplier)
  {
    float knockback = m_knockbackSpeed * multiplier;
    if (!Mathf.Approximately(knockback, 0.0f))
    {
      Vector2 push = direction * m_knockbackSpeed * multiplier;
      m_playerMovement.Push(push, m_knockbackTime);
    }
  }

  private void Knockback(DamageInfo info, float knockbackMultiplier)
  {
    // Damage with no direction gives no hit effect and no push.
    if (info.m_direction == Vector2.zero)
      return;

    if (m_spawnOnHit && (info.m_amount > 0.0f))
    {
      // The hit effect node is mirrored on x when the attacking object is flipped.
      Vector2 attackNode = m_effectSpawner.GetAttackSpawnNode(-1);
      if (info.m_source != null && info.m_source.m_source != null)
      {
        if (info.m_source.m_source.transform.localScale.x < 0.0f)
        {
          attackNode.x = -attackNode.x;
        }
      }

      m_spawnOnHit.Spawn((Vector2)transform.position + attackNode, Utils.GetDirectionRotation(info.m_direction));
    }

    // With speed 200, info multiplier 1 and prop multiplier 5, the push is 1000 times the
    // direction for 0.3 s.
    float knockback = m_knockbackSpeed * info.m_knockbackMultiplier * knockbackMultiplier;
    if (!Mathf.Approximately(knockback, 0.0f))
    {
      Vector2 push = info.m_direction * m_knockbackSpeed * info.m_knockbackMultiplier * knockbackMultiplier;
      m_playerMovement.Push(push, m_knockbackTime);
    }
  }

  private void OnDamaged(DamageInfo info)
  {
    // Damage whose source is this boss's own player data is ignored.
    if (m_playerData != null && info.m_source != null && m_playerData == info.m_source.m_sourcePlayer)
      return;

    if (info.m_source != null && info.m_source.m_source != null && info.m_source.m_source.name == m_propSpawnDFXName)
    {
      // Fixed damage scaled by resistance and divided by the vulnerable multiplier when
      // vulnerable. This path returns before m_healthRatioPrev is updated, so a threshold crossed
      // here is detected on the next ordinary hit.
      float damage = (m_propSpawnDFXDamage * m_health.GetDamageResistance());
      if (m_health.GetVulnerable())
      {
        damage /= m_health.GetVulnerableMultiplier();
      }

      m_health.DamageNoSource(damage);
      Knockback(info, m_propSpawnDFXKnockbackMult);
      return;
    }

    foreach (var tinter in m_flashOnHit)
    {
      tinter.AddTint(Singleton<Constants>.Get.m_healthFlashColor.WithAlpha(m_flashOnHitAlpha), Singleton<Constants>.Get.m_healthFlashTime);
    }

    Knockback(info, 1.0f);

    bool hitAnimPlayed = false;
    m_statusManager.OnDamaged(info);

    // Check if change stage
    if ((m_healthRatioPrev > m_loseHeadHealthRatio1 && m_health.GetHealthRatio() <= m_loseHeadHealthRatio1) ||
        (m_healthRatioPrev > m_loseHeadHealthRatio2 && m_health.GetHealthRatio() <= m_loseHeadHealthRatio2))
    {
      m_states.SetState("LoseHead");
      hitAnimPlayed = true;
    }

    // Change state based on damage taken
    if (info.m_amount != 0.0f || info.m_status != null || info.m_stunTime > 0.0f)
    {
      if (!info.m_isDamageFromStatus)
      {
        if (m_soundHit)
        {
          SystemAudio.Play(m_soundHit, transform);
        }

        if (!hitAnimPlayed)
        {
          PlayHitAnim();
        }
      }
    }

    // Stored after the checks, so the next hit is compared with this one.
    m_healthRatioPrev = m_health.GetHealthRatio();
  }

  private void OnKilled(DamageInfo info)
  {
    // Death is entered once; later kill callbacks still flash and knock back.
    if (m_states.GetStateName() != "Dead" && m_states.GetStateName() != "Death")
    {
      m_states.SetState("Death");
    }

    foreach (var tinter in m_flashOnHit)
    {
      tinter.AddTint(Singleton<Constants>.Get.m_healthFlashColor.WithAlpha(m_flashOnHitAlpha), Singleton<Constants>.Get.m_healthFlashTime);
    }

    Knockback(info, 1.0f);
    m_statusManager.OnKilled();
  }

  private void LoseHead(bool finalHead)
  {
    // Node following stays off until the LoseHead state exits.
    m_animNodesEnabled = false;

    int loseNext = (int)m_loseHeadOrder;
    for (int i = 0; i < 3; ++i)
    {
      PropTrap part = m_parts[i];

      if (i == loseNext)
      {
        part.GetComponent<BossHydraHead>().LoseHead(finalHead);
        m_headsLostMask = BitMask.SetAt(m_headsLostMask, i);
      }
      else
      {
        part.GetComponent<BossHydraHead>().LoseOtherHead();
      }

      // Every head is snapped to the body position plus the sprite offset, keeping its own z.
      part.transform.parent.position = transform.position.WithZ(part.transform.parent.position.z) + (Vector3)m_sprite.offset;

      AnimStateMachine states = part.GetComponent<AnimStateMachine>();
      if (states != null)
      {
        if (states.GetStateName() == "Lost")
        {
          part.gameObject.SetActive(false);
        }
      }
    }

    m_loseHeadOrder.Next();
  }

  private void PlayUnityAnimClip(AnimationClip clip)
  {
    if (m_unityAnimation == null || clip == null)
      return;

    // The hit bounce animation is never interrupted; any other playing clip is rewound, sampled at
    // its first frame and stopped.
    if (m_unityAnimation.IsPlaying(ANIM_HIT_NAME))
    {
      return;
    }

    if (m_unityAnimation.isPlaying)
    {
      m_unityAnimation.Rewind();
      m_unityAnimation.Sample();
      m_unityAnimation.Stop();
    }

    if (m_unityAnimation.GetClip(clip.name) == null)
    {
      m_unityAnimation.AddClip(clip, clip.name);
    }

    m_unityAnimation.Play(clip.name);
  }

  private void StopUnityAnimClip()
  {
    if (m_unityAnimation == null)
      return;

    if (m_unityAnimation.IsPlaying(ANIM_HIT_NAME))
    {
      return;
    }

    if (m_unityAnimation.isPlaying)
    {
      m_unityAnimation.Rewind();
      m_unityAnimation.Sample();
      m_unityAnimation.Stop();
    }
  }

  /// <summary>
  /// Restarts the hit bounce if it is already playing, rather than stacking it.
  /// </summary>
  private void PlayHitAnim()
  {
    if (m_unityAnimation.IsPlaying(ANIM_HIT_NAME))
    {
      m_unityAnimation.Rewind(ANIM_HIT_NAME);
    }
    else
    {
      m_unityAnimation.Play(ANIM_HIT_NAME);
    }
  }

  private void OnCollisionEnter(Collision collisionInfo)
  {
    OnColliding(collisionInfo);
  }

  private void OnCollisionStay(Collision collisionInfo)
  {
    OnColliding(collisionInfo);
  }

  private void OnColliding(Collision collisionInfo)
  {
    // Collisions with objects on layers 9 or 24 are forwarded to every enabled head part.
    for (int i = 0; i < m_parts.Count; ++i)
    {
      if (collisionInfo.gameObject.layer == 9 || collisionInfo.gameObject.layer == 24)
      {
        PropTrap part = m_parts[i];
        if (part.enabled)
        {
          part.gameObject.SendMessage(MSG_ONCOLLIDING, collisionInfo, SendMessageOptions.DontRequireReceiver);
        }
      }
    }
  }

  private bool IsMoving()
  {
    return m_playerMovement.GetIsMoving();
  }

  private bool HasMovementInput()
  {
    return m_playerMovement.GetHasInput();
  }

  private IEnumerator CoroutineWin()
  {
    // Waits for the end of the frame, then records which parts of the boss survived.
    yield return new WaitForEndOfFrame();

    BitMask bossStatusMask = new BitMask();
    if (m_states.GetStateName() != "Dead" && m_states.GetStateName() != "Death")
    {
      // Bit 0 means the body is alive, bits 1 to 3 mark enabled parts, and bits 4 to 6 mark live
      // head monsters. A live body with parts 0 and 2 and monster 1 sets bits 0, 1, 3 and 5.
      bossStatusMask.SetAt(0);
    }
    for (int i = 0; i < m_parts.Count; ++i)
    {
      if (m_parts[i].enabled)
      {
        bossStatusMask.SetAt(1 + i);
      }

      if (m_headMonsters[i] != null)
      {
        bossStatusMask.SetAt(4 + i);
      }
    }

    SystemPlayers.SetBossStatusMask(bossStatusMask);

    yield return new WaitForSeconds(0.3f);
    // Idle, Run and RunBack see this flag and queue the Win state.
    m_shouldEnterWinState = true;

    foreach (var lostHead in m_headMonsters)
    {
      if (lostHead != null)
      {
        lostHead.SendMessage("MsgRoar");
      }
    }

    foreach (var prop in m_activeSwitches)
    {
      if (prop != null)
      {
        prop.SendMessage(AnimStateMachine.STR_MSGSETSTATE, "HeroLose", SendMessageOptions.DontRequireReceiver);
      }
    }
  }

  private void CallbackOnStatusEffectSpawn(GameObject obj)
  {
    // Status effects are offset by (5,15) and drawn with a depth override of -40.
    obj.transform.Translate(new Vector2(5, 15));
    obj.SendMessage("MsgAddDepthOverride", -40, SendMessageOptions.DontRequireReceiver);

    ParticleMotion particleMotion = obj.GetComponent<ParticleMotion>();
    if (particleMotion != null)
    {
      particleMotion.CallbackOnSpawnParticle = CallbackOnStatusEffectSpawnParticle;
    }
  }

  private void CallbackOnStatusEffectSpawnParticle(GameObject obj)
  {
    // Each particle gets a random offset, and its depth goes down by the y offset: y = 10 gives
    // -50.
    Vector2 offset = new Vector2(UnityEngine.Random.Range(-30, 40), UnityEngine.Random.Range(-5, 25));
    obj.transform.Translate(offset);
    obj.SendMessage("MsgAddDepthOverride", -40 - offset.y, SendMessageOptions.DontRequireReceiver);
  }
}
