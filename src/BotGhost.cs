/*
 * Drives a ghost bot by steering a virtual joystick and pressing inputs on its bot data. Once a
 * randomised delay has run out, each frame walks a fixed priority list of goals: nearby pickups,
 * actionable props, the boss encounter, spawners, statues, traps, pickups at any range, then
 * fodder. The first goal that claims the frame sets the movement. If no goal claims it, the ghost
 * idles around a viewport-anchored point that moves when the hero faces and nears a screen edge.
 * OnRoomChange refreshes the room's props, coroutines started in OnEnable refresh pickups, fodders
 * and the fodder-spawn roll, and Update applies that roll at the end of every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BotGhost : Bot
{
    /// <summary>
    /// Idle anchor bands in viewport units. The left band is x 0.2 to 0.4 and the right band is x
    /// 0.6 to 0.8. Top targets get y between 0.4 and 0.7 and bottom targets get y between 0.2 and
    /// 0.4. The Min/Max pairs are passed to Random.Range in whichever order gives these bands.
    /// </summary>
    private static readonly float m_idleViewportPosLeftMin = 0.2f;
    private static readonly float m_idleViewportPosLeftMax = 0.4f;
    private static readonly float m_idleViewportPosTopMin = 0.7f;
    private static readonly float m_idleViewportPosTopMax = 0.4f;
    private static readonly float m_idleViewportPosRightMin = 0.8f;
    private static readonly float m_idleViewportPosRightMax = 0.6f;
    private static readonly float m_idleViewportPosBotMin = 0.2f;
    private static readonly float m_idleViewportPosBotMax = 0.4f;
    /// <summary>
    /// World-distance hysteresis for the idle anchor: the ghost counts as arrived within 20 units
    /// and only counts as away again beyond 60.
    /// </summary>
    private static readonly float m_rangeAtIdleTarget = 20.0f;
    private static readonly float m_rangeOutsideIdleTarget = 60.0f;

    /// <summary>
    /// Squared, this gives 100 for pressing Action in UpdateActionProp; twice that (about 14.1
    /// units) is the fast-approach zone.
    /// </summary>
    private static readonly float m_actionRadiusProp = 10.0f;

    /// <summary>
    /// Per-second chances that are summed by CoroutineUpdateShouldSpawnFodder, then scaled by its
    /// wait time and a global multiplier.
    /// </summary>
    private static readonly float FODDER_CHANCE_PER_SEC_BASE = 1/120.0f;
    private static readonly float FODDER_CHANCE_PER_SEC_TRAP_ROOM = 1/30.0f;
    private static readonly float FODDER_CHANCE_PER_SEC_BATTLE = 1/30.0f;
    private static readonly float FODDER_CHANCE_PER_SEC_BOSS_VULN = 0.2f;
    private static readonly float FODDER_CHANCE_PER_SEC_MAX_BLOBS = 1/30.0f;
    private static readonly float FODDER_CHANCE_PER_SEC_OTHER_BLOBS = 1/45.0f;
    private static readonly float FODDER_CHANCE_PER_SEC_LOW_HEALTH = 1/45.0f;

    private static readonly float ACTION_RADIUS_ACTIONABLE = 6.0f;
    private static readonly float PICKUP_COLLECTED_RADIUS = 10.0f;

    /// <summary>
    /// Squared distance (60 units) from the shaman's walk-to position within which a trap counts as
    /// near the boss.
    /// </summary>
    public static readonly float TRAP_ENTER_DIST_TO_SHAMAN_SQR = 60*60;

    /// <summary>
    /// Rebuilt on every room change; spawners and traps are shuffled there, so which one is met
    /// first varies between rooms.
    /// </summary>
    private PropSpawner[] m_spawners;
    private PropMonsterStatue[] m_statues;
    private BotTrap[] m_traps;
    private List<Pickup> m_pickups;
    /// <summary>
    /// Replaced wholesale by CoroutineFindFodders; initialised here so the fodder-chance coroutine
    /// can read Count before the first refresh.
    /// </summary>
    private List<PropFodder> m_fodders = new List<PropFodder>();
    private Boss m_boss;

    /// <summary>
    /// True once the ghost has reached its idle anchor; this switches movement from a straight
    /// approach to circling.
    /// </summary>
    private bool m_idleAtTarget;
    private Vector2 m_idleViewportTarget = Vector2.zero;

    private MinMaxRange m_circleSpeed = new MinMaxRange(0.2f, 0.4f);

    private bool m_circleRight;

    /// <summary>
    /// Set or cleared by each roll of CoroutineUpdateShouldSpawnFodder; UpdateSpawnFodder reads it
    /// every frame but never clears it.
    /// </summary>
    private bool m_shouldSpawnFodder;

    private readonly MinMaxRange m_fodderSpawnFrequency = new MinMaxRange(0.125f, 0.5f);

    /// <summary>
    /// Counts down in Update; goal selection only runs once it reaches zero, and only OnRoomChange
    /// rearms it.
    /// </summary>
    private float m_newTargetSelectTimer;
    /// <summary>
    /// Delay before the ghost reacts to a pickup; it only ticks down while a collectable pickup is
    /// within the searched radius.
    /// </summary>
    private float m_ghostSeePowerupTimer;

    /// <summary>
    /// Anchors the idle point at the ghost's own viewport position, so it begins already at its
    /// target and circles instead of travelling.
    /// </summary>
    void Start ()
    {
        base.Start();

        m_idleAtTarget = true;
        m_idleViewportTarget = SystemLevel.GetCamera().GetComponent<Camera>().WorldToViewportPoint(m_transform.position);

        m_newTargetSelectTimer = SystemBot.Data.m_ghostNewTargetSelectDelay.GetRandom();
        m_ghostSeePowerupTimer = SystemBot.Data.m_ghostSeePowerupDelay.GetRandom();
    }

    void OnEnable()
    {
        base.OnEnable();

        // All three loops run forever with randomised waits, so room and pickup state is at most a
        // fraction of a second stale.
        StartCoroutine(CoroutineFindPickups());
        StartCoroutine(CoroutineFindFodders());
        StartCoroutine(CoroutineUpdateShouldSpawnFodder());
    }

    void Update()
    {
        base.Update();

        // Skips all steering until the base class has bot data, and while the component is
        // disabled.
        if (m_data == null || m_botData == null || !enabled)
        {
            return;
        }

        bool updatedMoveTarget = false;
        Vector2 target = Vector2.zero;
        float distanceSqr = float.MaxValue;

        m_newTargetSelectTimer -= Time.deltaTime;
        // Once this reaches zero it stays there until OnRoomChange, so from then on the whole
        // priority list is evaluated every frame.
        if (m_newTargetSelectTimer <= 0.0f)
        {
            if (!updatedMoveTarget)
            {
                // The first pickup pass only looks within 60 units, so a close pickup beats props,
                // bosses and traps.
                updatedMoveTarget = UpdateGetPickups(m_rangeOutsideIdleTarget);
            }

            // Only use interactible props the ghost wants and which are within specific range of the ghost (not whole room), and within LOS.
            if (!updatedMoveTarget)
            {
                updatedMoveTarget = UpdateUseActionableProps(1000.0f);
            }

            if (!updatedMoveTarget)
            {
                updatedMoveTarget = UpdateBossEncounter();
            }

            // Picks the nearest spawner that can currently be actioned. For example, spawners at
            // squared distances 400 and 90 give a target at 90, which is inside the Action press
            // radius (100).
            if (!updatedMoveTarget && m_spawners != null)
            {
                for (int i = 0; i < m_spawners.Length; i++)
                {
                    PropSpawner spawner = m_spawners[i];
                    if (spawner.GetCanAction(m_player.GetPlayerData()))
                    {
                        float distSqr = ((Vector2)m_transform.position - (Vector2)spawner.transform.position).sqrMagnitude;
                        if (distSqr < distanceSqr)
                        {
                            updatedMoveTarget = true;
                            target = spawner.transform.position;
                            distanceSqr = distSqr;
                        }
                    }
                }

                if (updatedMoveTarget)
                {
                    UpdateActionProp(target, distanceSqr);
                }
            }

            // Same nearest-wins scan for statues; null entries are skipped here.
            if (!updatedMoveTarget && m_statues != null)
            {
                for (int i = 0; i < m_statues.Length; i++)
                {
                    PropMonsterStatue statue = m_statues[i];
                    if (statue != null && statue.GetCanAction(m_player.GetPlayerData()))
                    {
                        float distSqr = ((Vector2)m_transform.position - (Vector2)statue.transform.position).sqrMagnitude;
                        if (distSqr < distanceSqr)
                        {
                            updatedMoveTarget = true;
                            target = statue.transform.position;
                            distanceSqr = distSqr;
                        }
                    }
                }

                if (updatedMoveTarget)
                {
                    UpdateActionProp(target, distanceSqr);
                }
            }

            // Traps that can hit the hero always beat traps that cannot, and distance only breaks
            // ties. For example, a hitting trap at squared distance 900 wins over a non-hitting
            // one at 50, but two hitting traps go to the nearer one.
            if (!updatedMoveTarget && m_traps != null)
            {
                bool trapHitsHero = false;
                for (int i = 0; i < m_traps.Length; i++)
                {
                    BotTrap botTrap = m_traps[i];
                    if (botTrap != null && botTrap.GetTrap().GetCanAction(m_player.GetPlayerData()) && botTrap.ShouldEnterTrap())
                    {
                        float distSqr = ((Vector2)m_transform.position - (Vector2)botTrap.transform.position).sqrMagnitude;
                        bool canHitHero = botTrap.CanTrapHitHero();

                        bool isBetter = canHitHero && !trapHitsHero;
                        bool same = canHitHero == trapHitsHero;
                        if (isBetter || (same && distSqr < distanceSqr))
                        {
                            updatedMoveTarget = true;
                            target = botTrap.transform.position;
                            distanceSqr = distSqr;
                            trapHitsHero = canHitHero;
                        }
                    }
                }

                if (updatedMoveTarget)
                {
                    UpdateActionProp(target, distanceSqr);
                }
            }

            if (!updatedMoveTarget) {
                // Second pickup pass with an effectively unlimited radius, reached only when no
                // nearer goal applied.
                updatedMoveTarget = UpdateGetPickups(10000.0f);
            }

            if (!updatedMoveTarget)
            {
                updatedMoveTarget = UpdateInhabitFodder();
            }
        }

        // Idle behaviour. When the hero faces an edge and is in that edge's outer quarter of the
        // screen, the anchor is moved to the band on that side, unless it is already there, and
        // the circling speed and direction are rerolled.
        if (!updatedMoveTarget)
        {
            Vector2 heroDir = Vector2.up;
            Vector2 heroViewportPos = new Vector2(0.5f, 0.5f);
            if (SystemLevel.GetHeroObject() != null)
            {
                PlayerMovement move = SystemLevel.GetHeroObject().GetComponent<PlayerMovement>();
                heroViewportPos = SystemLevel.GetCamera().GetComponent<Camera>().WorldToViewportPoint(move.transform.position);
                heroDir = move.GetFaceDirection();
            }

            // For example, a hero with face direction (-0.8, 0) at viewport x 0.2, while the
            // anchor is at x 0.5, sends the anchor to x 0.2–0.4 and y 0.2–0.7.
            if (heroDir.x < -0.5f && heroViewportPos.x < 0.25f && m_idleViewportTarget.x > m_idleViewportPosLeftMax)
            {
                m_idleViewportTarget.x = Random.Range(m_idleViewportPosLeftMin, m_idleViewportPosLeftMax);
                m_idleViewportTarget.y = Random.Range(m_idleViewportPosBotMin, m_idleViewportPosTopMin);
                m_idleAtTarget = false;
                m_circleSpeed.Randomise();
                m_circleRight = Random.value > 0.5f;
            }
            else if (heroDir.x > 0.5f && heroViewportPos.x > 0.75f && m_idleViewportTarget.x < m_idleViewportPosRightMax)
            {
                m_idleViewportTarget.x = Random.Range(m_idleViewportPosRightMax, m_idleViewportPosRightMin);
                m_idleViewportTarget.y = Random.Range(m_idleViewportPosBotMin, m_idleViewportPosTopMin);
                m_idleAtTarget = false;
                m_circleSpeed.Randomise();
                m_circleRight = Random.value > 0.5f;
            }
            else if (heroDir.y < -0.5f && heroViewportPos.y < 0.25f && m_idleViewportTarget.y > m_idleViewportPosBotMax)
            {
                m_idleViewportTarget.x = Random.Range(m_idleViewportPosLeftMin, m_idleViewportPosRightMin);
                m_idleViewportTarget.y = Random.Range(m_idleViewportPosBotMax, m_idleViewportPosBotMin);
                m_idleAtTarget = false;
                m_circleSpeed.Randomise();
                m_circleRight = Random.value > 0.5f;
            }
            else if (heroDir.y > 0.5f && heroViewportPos.y > 0.75f && m_idleViewportTarget.y < m_idleViewportPosTopMax)
            {
                m_idleViewportTarget.x = Random.Range(m_idleViewportPosLeftMin, m_idleViewportPosRightMin);
                m_idleViewportTarget.y = Random.Range(m_idleViewportPosTopMax, m_idleViewportPosTopMin);
                m_idleAtTarget = false;
                m_circleSpeed.Randomise();
                m_circleRight = Random.value > 0.5f;
            }

            // The anchor is kept in viewport space and converted back to the world each frame, so
            // it follows the camera as the camera moves.
            Vector2 idlePos = SystemLevel.GetCamera().GetComponent<Camera>().ViewportToWorldPoint(m_idleViewportTarget);
            Vector2 dirToIdle = idlePos - (Vector2)m_transform.position;
            float distToIdle = Utils.NormalizeMag(ref dirToIdle);
            // The 20/60 gap stops the ghost flickering between approaching and circling near the
            // edge of the arrival range.
            if (!m_idleAtTarget && distToIdle < m_rangeAtIdleTarget)
            {
                m_idleAtTarget = true;
            }
            else if (m_idleAtTarget && distToIdle > m_rangeOutsideIdleTarget)
            {
                m_idleAtTarget = false;
            }

            if (!m_idleAtTarget)
            {
                m_data.BotData.AccelInputJoystick(dirToIdle, 2.0f);
            }
            else
            {
                // Uses the circle speed as its current value s: a tangent weighted by s, plus an
                // inward pull of (1 − s)·s. With s = 0.3 this gives 0.3 sideways and 0.21 inward,
                // so the ghost orbits the anchor while drifting toward it.
                m_data.BotData.AccelInputJoystick(m_circleSpeed * (m_circleRight ? dirToIdle.GetTangent() : dirToIdle.GetTangentR()) + (1.0f - m_circleSpeed) * dirToIdle * m_circleSpeed, 2.0f);
            }
        }

        UpdateSpawnFodder();
    }

    /// <summary>
    /// Shared approach-and-use step for props, traps, boss inhabit points and fodder. Callers pass
    /// a precomputed squared distance, so it must match the position given.
    /// </summary>
    private void UpdateActionProp(Vector2 position, float distanceSqr)
    {
        // Within 10 units it presses Action once, and not again while Action is already held, and
        // also requests a stop. Within about 14.1 units it pushes toward the target hard (20);
        // beyond that it pushes gently (2).
        if (distanceSqr < m_actionRadiusProp*m_actionRadiusProp && !m_botData.GetInputDownAction())
        {
            m_botData.PressInput(eInput.Action);
            m_data.BotData.AccelInputJoystick(Vector3.zero, 5.0f);
        }
        if (distanceSqr < (m_actionRadiusProp * m_actionRadiusProp) * 2.0f)
        {
            m_data.BotData.AccelInputJoystick((position - (Vector2)m_transform.position).normalized, 20.0f);
        }
        else
        {
            m_data.BotData.AccelInputJoystick((position - (Vector2)m_transform.position).normalized, 2.0f);
        }
    }

    /// <summary>
    /// Returns true only when it is steering toward a pickup. It handles only the first collectable
    /// pickup within the radius, and the list order is shuffled by CoroutineFindPickups.
    /// </summary>
    private bool UpdateGetPickups(float inRadius)
    {
        // Boss-only bots never chase pickups.
        if (m_pickups == null || m_data.IsBossOnlyBot)
        {
            return false;
        }

        for (int i = 0; i < m_pickups.Count; i++)
        {
            Pickup pickup = m_pickups[i];
            if (pickup == null)
            {
                continue;
            }

            if (!pickup.CanCollect(m_player.gameObject, m_player))
            {
                continue;
            }

            Vector2 dirToPickup = pickup.transform.position - m_transform.position;
            float distToPickup = Utils.NormalizeMag(ref dirToPickup);
            if (distToPickup > inRadius)
            {
                continue;
            }

            m_ghostSeePowerupTimer -= Time.deltaTime;
            // While the reaction delay is still running it returns false rather than skipping the
            // pickup, so lower-priority goals can still drive the ghost.
            if (m_ghostSeePowerupTimer > 0.0f)
            {
                return false;
            }

            m_data.BotData.AccelInputJoystick(((Vector2)pickup.transform.position - (Vector2)m_transform.position).normalized, 2.0f);

            // Within 10 units the pickup is treated as collected, and the delay is rearmed for the
            // next pickup.
            if (distToPickup < PICKUP_COLLECTED_RADIUS)
            {
                m_ghostSeePowerupTimer = SystemBot.Data.m_ghostSeePowerupDelay.GetRandom();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true as soon as one prop passes every filter. The filters are: not null, wanted for
    /// this bot id, actionable, within the radius, and in line of sight.
    /// </summary>
    private bool UpdateUseActionableProps(float inRadius)
    {
        // Props are ignored entirely while a tentacle blob boss is invulnerable.
        if (SystemLevel.GetBossEncounterActive() && SystemLevel.GetBossEncounter().GetBoss() is BossTentacleBlob && !SystemLevel.GetBossEncounter().GetBoss().GetVulnerable())
        {
            return false;
        }

        List <PropActionable> actionables = SystemBot.GetActionablePropsGhost();
        foreach (PropActionable actionable in actionables)
        {
            if (actionable == null ||
                !actionable.GetShouldBotAction(m_data.Id) ||
                !actionable.GetCanAction(m_data))
            {
                continue;
            }

            Vector2 deltaDist = actionable.transform.position - m_transform.position;
            if (deltaDist.sqrMagnitude > inRadius * inRadius)
            {
                continue;
            }

            if (!CheckLineOfSight(actionable.gameObject, inRadius))
            {
                continue;
            }

            // UpdateUseActionableProp always returns true, so the first prop that passes the
            // filters wins.
            if (!UpdateUseActionableProp(actionable))
            {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Measures from the player's position to the centre of the prop's collider bounds, not to its
    /// transform. It taps Action at most every 0.2 seconds once within 6 units.
    /// </summary>
    private bool UpdateUseActionableProp(PropActionable prop)
    {
        Vector2 deltaDist = prop.GetComponent<Collider>().bounds.center - m_player.transform.position;
        float dist = Utils.NormalizeMag(ref deltaDist);
        m_data.BotData.AccelInputJoystick(deltaDist.normalized, ACCEL_JOYSTICK_FAST);
        if (dist <= ACTION_RADIUS_ACTIONABLE)
        {
            m_botData.PressInputWithFrequency(eInput.Action, 0.2f);
        }

        return true;
    }

    /// <summary>
    /// The buried statue boss has its own trap logic. For other bosses, the first boss bot that
    /// wants this ghost is approached through its inhabit position.
    /// </summary>
    private bool UpdateBossEncounter()
    {
        if (!SystemLevel.GetBossEncounterActive())
        {
            return false;
        }

        if (m_boss != null && m_boss is BossBuriedStatue)
        {
            return UpdateBossFightBuriedStatue();
        }

        BotBoss[] botBosses = SystemBot.GetBossBots();
        if (botBosses != null)
        {
            foreach (BotBoss botBoss in botBosses)
            {
                if (botBoss == null || !botBoss.GetShouldInhabit(m_data))
                {
                    continue;
                }

                UpdateActionProp(botBoss.GetInhabitPos(), (botBoss.GetInhabitPos() - (Vector2)m_transform.position).sqrMagnitude);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns false when the room has no traps or the boss is vulnerable, which lets the later
    /// goals in Update take over. Otherwise it tries four trap choices in order.
    /// </summary>
    private bool UpdateBossFightBuriedStatue()
    {
        bool updatedMoveTarget = false;

        BossBuriedStatue burriedShaman = m_boss.GetComponent<BossBuriedStatue>();
        Vector2 targetPos = burriedShaman.GetBotTargetWalkToPosition();
        if (m_traps == null)
        {
            return false;
        }

        if (m_boss.GetVulnerable())
        {
            return false;
        }

        Player hero = SystemLevel.GetHeroObject().GetComponent<Player>();
        bool shouldRunAway = hero.GetStatusManager().GetBotShouldRunAway();
        // Counts as a big weapon when the hero's weapon relative range is 2 or more, or when the
        // shaman reports the hero can attack it at range.
        bool isBigWeapon = SystemLevel.GetHeroPlayerData().GameData.GetWeaponData().m_weapon.m_relativeRange >= 2;
        isBigWeapon = isBigWeapon || burriedShaman.GetCanHeroAttackAtRange();

        // Enter any other safe trap that is near the shaman, to prep for the safe trap moving closer.
        if (!updatedMoveTarget && !shouldRunAway && !isBigWeapon)
        {
            BotTrap nearestSafeTrap = null;
            float nearestTrapDistSqr = float.MaxValue;

            for (int i = 0; i < m_traps.Length; i++)
            {
                BotTrap botTrap = m_traps[i];
                if (botTrap != null && botTrap.GetTrap() != burriedShaman.GetHeadTrap() && botTrap.GetTrap() != burriedShaman.GetCenterTrap() && botTrap.GetTrap().GetCanAction(m_player.GetPlayerData()) && botTrap.ShouldEnterTrap())
                {
                    float distSqr = (targetPos - (Vector2)botTrap.transform.position).sqrMagnitude;
                    bool nearShaman = distSqr <= TRAP_ENTER_DIST_TO_SHAMAN_SQR;

                    // Despite its name, this is only the squared distance from the ghost, used to
                    // choose the nearest trap among those near the shaman.
                    float distSqrAndImportance = ((Vector2)m_transform.position - (Vector2)botTrap.transform.position).sqrMagnitude;
                    if (nearShaman && distSqrAndImportance < nearestTrapDistSqr)
                    {
                        updatedMoveTarget = true;
                        nearestSafeTrap = botTrap;
                        nearestTrapDistSqr = distSqrAndImportance;
                    }
                }
            }

            if (updatedMoveTarget)
            {
                UpdateActionProp(nearestSafeTrap.transform.position, nearestTrapDistSqr);
            }
        }

        // Enter the safe traps at the target location when not dangerous.
        if (!updatedMoveTarget)
        {
            PropTrap headTrap = burriedShaman.GetHeadTrap();
            // Assumes the head and centre traps each carry a BotTrap component.
            if (headTrap.GetCanAction(m_player.GetPlayerData()) && headTrap.GetComponent<BotTrap>().ShouldEnterTrap())
            {
                updatedMoveTarget = true;
                float distSqr = ((Vector2)m_transform.position - (Vector2)headTrap.transform.position).sqrMagnitude;

                UpdateActionProp(headTrap.transform.position, distSqr);
            }
        }

        if (!updatedMoveTarget)
        {
            PropTrap centerTrap = burriedShaman.GetCenterTrap();
            if (centerTrap.GetCanAction(m_player.GetPlayerData()) && centerTrap.GetComponent<BotTrap>().ShouldEnterTrap())
            {
                updatedMoveTarget = true;
                float distSqr = ((Vector2)m_transform.position - (Vector2)centerTrap.transform.position).sqrMagnitude;

                UpdateActionProp(centerTrap.transform.position, distSqr);
            }
        }

        // We know we need to run away or we are in a big weapon, so try get into a safe trap first!
        if (!updatedMoveTarget)
        {
            BotTrap nearestTarget = null;
            float nearestTargetDistSqr = float.MaxValue;

            float nearestSafeTrapDistSqr = float.MaxValue;
            bool isNearestSafeTrap = false;

            for (int i = 0; i < m_traps.Length; i++)
            {
                BotTrap botTrap = m_traps[i];
                if (botTrap != null && botTrap.GetTrap() != burriedShaman.GetHeadTrap() && botTrap.GetTrap() != burriedShaman.GetCenterTrap() && botTrap.GetTrap().GetCanAction(m_player.GetPlayerData()) && botTrap.ShouldEnterTrap())
                {
                    float distSqr = ((Vector2)m_transform.position - (Vector2)botTrap.transform.position).sqrMagnitude;
                    // Traps where CanTrapHitHero is true are treated as the safe ones here.
                    bool trapIsSafe = botTrap.CanTrapHitHero();

                    float distSqrFromHero = ((Vector2)SystemLevel.GetHeroObject().transform.position - (Vector2)botTrap.transform.position).sqrMagnitude;

                    bool useTrap = false;
                    if (trapIsSafe)
                    {
                        // Safe trap, use the closest one
                        if (!isNearestSafeTrap || (isNearestSafeTrap && distSqr < nearestTargetDistSqr))
                        {
                            useTrap = true;
                        }
                    }

                    if (!trapIsSafe)
                    {
                        // No safe traps encountered yet, use the trap nearest to the hero
                        if (!isNearestSafeTrap && distSqrFromHero < nearestSafeTrapDistSqr)
                        {
                            useTrap = true;
                            nearestSafeTrapDistSqr = distSqrFromHero;
                        }
                    }

                    if (useTrap)
                    {
                        updatedMoveTarget = true;
                        nearestTarget = botTrap;
                        nearestTargetDistSqr = distSqr;
                        isNearestSafeTrap = trapIsSafe;
                    }
                }
            }

            if (updatedMoveTarget)
            {
                UpdateActionProp(nearestTarget.transform.position, nearestTargetDistSqr);
            }
        }

        return updatedMoveTarget;
    }

    /// <summary>
    /// Finds the first fodder in the shuffled list that can be actioned and has been uninhabited
    /// longer than the minimum time, then approaches it.
    /// </summary>
    private bool UpdateInhabitFodder()
    {
        if (m_fodders == null || m_fodders.Count == 0)
        {
            return false;
        }

        PropFodder fodder = m_fodders.Find(listFodder => listFodder != null && listFodder.GetCanAction(m_data) && listFodder.GetUninhabitedTime() > SystemBot.FODDER_INHABIT_MIN_TIME);
        // Unity's bool conversion also rejects fodder objects that have already been destroyed.
        if (fodder)
        {
            UpdateActionProp(fodder.transform.position, ((Vector2)fodder.transform.position - (Vector2)m_transform.position).sqrMagnitude);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Presses Alt at a random interval of 0.125–0.5 seconds while the latest roll allows spawning.
    /// The interval is rerolled after each successful press.
    /// </summary>
    private bool UpdateSpawnFodder()
    {
        if (m_shouldSpawnFodder && m_data.CanSpawnFodder())
        {
            if (m_data.BotData.PressInputWithFrequency(eInput.Alt, m_fodderSpawnFrequency))
            {
                m_fodderSpawnFrequency.Randomise();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clears the boss reference and reloads the room's props. Leaving all rooms gives empty arrays
    /// rather than null, so later Length checks read zero.
    /// </summary>
    override protected void OnRoomChange(Room newRoom)
    {
        m_boss = null;

        if (newRoom == null)
        {
            m_spawners = new PropSpawner[0];
            m_statues = new PropMonsterStatue[0];
            m_traps = new BotTrap[0];
        }
        else
        {
            m_spawners = newRoom.transform.GetComponentsInChildren<PropSpawner>();
            m_spawners.Shuffle();
            m_statues = newRoom.transform.GetComponentsInChildren<PropMonsterStatue>();
            // Includes inactive traps.
            m_traps = newRoom.transform.GetComponentsInChildren<BotTrap>(true);
            m_traps.Shuffle();
            // The boss is only looked up when an encounter is already active on entry.
            if (SystemLevel.GetBossEncounterActive())
            {
                m_boss = newRoom.GetComponentInChildren<Boss>();
            }
        }

        // A fresh room starts without a pending fodder spawn and with a new selection delay, so
        // the ghost pauses before choosing goals.
        m_shouldSpawnFodder = false;
        m_newTargetSelectTimer = SystemBot.Data.m_ghostNewTargetSelectDelay.GetRandom();
    }

    private IEnumerator CoroutineFindPickups()
    {
        m_pickups = new List<Pickup>();

        while (true)
        {
            yield return new WaitForSeconds(Random.Range(0.1f, 0.3f)); // Randomise timing so each bot doesn't do all at once.

            int prevPickups = (m_pickups == null) ? 0 : m_pickups.Count;

            m_pickups = SystemBot.GetGhostPickups().ShuffleListCopy();

            // The reaction delay is rearmed only when pickups appear after none were known, so the
            // ghost does not react instantly to a new drop.
            if (prevPickups == 0 && m_pickups != null && m_pickups.Count > 0)
            {
                m_ghostSeePowerupTimer = SystemBot.Data.m_ghostSeePowerupDelay.GetRandom();
            }
        }
    }

    private IEnumerator CoroutineFindFodders()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(0.1f, 0.3f)); // Randomise timing so each bot doesn't do all at once.

            m_fodders = SystemBot.GetFodders().ShuffleListCopy();
        }
    }

    /// <summary>
    /// Each tick turns a per-second chance into a per-tick probability using the tick's wait time.
    /// For example, outside a boss fight with traps and spawners: 1/120 + 1/30 + 1/30 ≈ 0.075 per
    /// second. Over a 0.3-second wait that gives 0.0225, which with a multiplier of 1 is a 2.25%
    /// chance this tick.
    /// </summary>
    private IEnumerator CoroutineUpdateShouldSpawnFodder()
    {
        while (true)
        {
            float waitTime = Random.Range(0.1f, 0.5f);
            yield return new WaitForSeconds(waitTime);

            float chance = FODDER_CHANCE_PER_SEC_BASE;

            if (!SystemLevel.GetBossEncounterActive())
            {
                if (m_traps != null && m_traps.Length > 0)
                {
                    chance += FODDER_CHANCE_PER_SEC_TRAP_ROOM;
                }

                // Counts as a battle when the room has spawners, or when there are more spawned
                // monsters than known fodders.
                if ((m_spawners != null && m_spawners.Length > 0) ||
                    (Singleton<SystemLevel>.Get.GetMonstersSpawned().Count - m_fodders.Count > 0))
                {
                    chance += FODDER_CHANCE_PER_SEC_BATTLE;
                }
            }

            if (Singleton<SystemLevel>.HasInstance())
            {
                if (SystemLevel.GetBossEncounterActive() && SystemBot.GetBoss() && SystemBot.GetBoss().GetVulnerable())
                {
                    chance += FODDER_CHANCE_PER_SEC_BOSS_VULN;
                }
            }

            if (m_data.GetFodderAvailable() == SystemBalance.FodderMax)
            {
                chance += FODDER_CHANCE_PER_SEC_MAX_BLOBS;
            }
            if (m_fodders != null && m_fodders.Count > 1)
            {
                chance += FODDER_CHANCE_PER_SEC_OTHER_BLOBS;
            }
            if (SystemLevel.GetHeroObject() != null && SystemLevel.GetHeroObject().GetComponent<Health>().GetHealthRatio() < 0.25f)
            {
                chance += FODDER_CHANCE_PER_SEC_LOW_HEALTH;
            }

            // Scaling by the wait time keeps the spawn rate per second roughly the same, whatever
            // the random tick length.
            chance *= waitTime;

            chance *= SystemBot.Data.m_spawnBlobChanceMultiplier;

            m_shouldSpawnFodder = Random.value < chance;
        }
    }
}
