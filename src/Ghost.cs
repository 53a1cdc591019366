/*
 * Controls a ghost player on screen. It fades the ghost as the hero gets close, keeps a set of
 * pooled fodder indicator sprites that matches the count PlayerData reports, and pulls the ghost
 * toward the nearest spawner that can spawn. Each frame, Update recalculates the fade, then syncs
 * and tints the indicators, then handles boss-room depth and spawner suction. Start begins a grace
 * period during which Update skips the fade. Entering a prop hides the indicators and the listed
 * objects until OnExitProp restores them. OnDestroy returns pooled objects unless a deload is in
 * progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Ghost : MonoBehaviour 
{
	/// <summary>
	/// Objects that are deactivated while the ghost is inside a prop and reactivated when it exits.
	/// </summary>
	[SerializeField] private List<GameObject> m_disableWhenInhabiting;
    /// <summary>
    /// Lerp values below this length blend from the current alpha, and values at or above it apply
    /// the target alpha directly.
    /// </summary>
    private const float FADE_LERP_LEN = 1f;

    /// <summary>
    /// With squared hero distance d², the fade alpha is (d² + 10²) / 25², clamped to 0..1 by
    /// Mathf.Lerp. A hero on top of the ghost gives 100/625 = 0.16, one 15 units away gives 325/625
    /// = 0.52, and full opacity is reached at about 22.9 units.
    /// </summary>
    private const float MIN_RANGE_TO_FADE_OUT = 10f;
    private const float MAX_RANGE_TO_FADE_OUT = 25f;
    /// <summary>
    /// Seconds the suction conditions must hold before the ghost starts moving. Speed then grows by
    /// m_spawnerSuckAccel per second, so with the defaults it passes the auto-spawn speed of 150
    /// three seconds later.
    /// </summary>
    [SerializeField] private float m_spawnerSuckStartTime = 5f;
    [SerializeField] private float m_spawnerSuckAccel = 50f;
    [SerializeField] private float m_spawnerSuckSpeedAutoSpawn = 150f;

    private Player m_player;
    private exSprite m_sprite;
    private List<exSprite> m_fodderIndicators = new List<exSprite>();
    /// <summary>
    /// Multiplier on indicator alpha, toggled between 1 and 0 by the flash coroutine.
    /// </summary>
    private float m_fodderAlphaOveride = 1f;
    private bool m_depthDisabled = false;
    private bool m_fadeDisabledOnHover = false;
    /// <summary>
    /// While true, Update recalculates the fade even during the start-up grace period.
    /// </summary>
    private bool m_fadeDisabledOverride = false;

    private float m_spawnerSuckTimer = 0f;
    private float m_spawnerSuckSpeed = 0f;
    private bool m_suckInDisabled = false;

    private Transform m_transform;
    private GameObject m_suckyEffect;

    public void SetSuckInEnabled(bool enabled)
    {
        m_suckInDisabled = !enabled;
    }

    /// <summary>
    /// Asks the level to spawn fodder at each indicator's position in turn and stops at the first
    /// success. A success also reports the spawn via OnFodderSpawned and despawns that indicator.
    /// Returns false when there is no player or data, when CanSpawnFodder refuses, or when no
    /// position worked, and only the last case flashes the indicators.
    /// </summary>
    public bool SpawnFodder()
    {
        // If our player is invalid, return false
        if(m_player == null)
        {
            return false;
        }

        PlayerData data = m_player.GetPlayerData();
        if(data == null)
        {
            return false;
        }

        // For each fodder indicator, despawn and spawn fodder until we succeed
        // we will return false if no fodder spawned.
        bool bFodderSpawned = false;
        if(data.CanSpawnFodder())
        {
            for(int i = 0; i < m_fodderIndicators.Count && !bFodderSpawned; ++i)
            {
                bFodderSpawned = Singleton<SystemLevel>.Get.SpawnFodder(m_player, m_fodderIndicators[i].transform.position);
                // The loop condition ends iteration right after a success, so removing index i
                // from the list cannot skip an entry.
                if(bFodderSpawned)
                {
                    data.OnFodderSpawned();

                    // despawn
                    DespawnFodderIndicator(i);
                }
            }

            if(!bFodderSpawned)
            {
                StartCoroutine(CoroutineFlashFodderOpacity(Singleton<Constants>.Get.m_fodderFlashTime));
            }
        }

        return bFodderSpawned;
    }

    public void OnEnterProp()
    {
        // Disable stuff
	    for(int i=0; i<m_fodderIndicators.Count; i++)
	    {
            m_fodderIndicators[i].GetComponent<Renderer>().enabled = false;
		}
		
		for(int i=0; i<m_disableWhenInhabiting.Count; i++)
		{
			m_disableWhenInhabiting[i].SetActive(false);
		}
    }

    public void OnExitProp()
    {
        // Enable stuff and put indicators next to us
        for(int i = 0; i < m_fodderIndicators.Count; i++)
        {
            if(m_fodderIndicators[i] != null)
            {
                // Indicators are moved onto the ghost before being shown again.
                m_fodderIndicators[i].transform.position = transform.position;
                m_fodderIndicators[i].GetComponent<Renderer>().enabled = true;
            }
        }
		
	    for(int i = 0; i < m_disableWhenInhabiting.Count; i++)
	    {
			m_disableWhenInhabiting[i].SetActive(true);
	    }
    }

    public List<exSprite> GetFodderIndicators()
    {
        return m_fodderIndicators;
    }

    public void SetFadeOnHoverEnabled(bool enabled)
    {
        // The field takes the requested value as it is. True makes Update recalculate the fade
        // every frame, including during the grace period. False sets alpha to 1 now, and Update
        // resumes fading once the grace period has ended.
        m_fadeDisabledOverride = enabled;
        if(enabled)
        {
            RecalculateAlphaOnHoverHero(1f);
        }
        else
        {
            m_sprite.color = m_sprite.color.WithAlpha(1f);
        }
    }

    private void OnEnable() 
    {
        // Cached here because UpdateSpawnerSuckage reads it every frame.
        m_transform = transform;
        // Resets the flash multiplier, which a flash stopped partway could leave at 0.
        m_fodderAlphaOveride = 1f;

        // move any existing indicators to our new position
	    for(int i=0; i<m_fodderIndicators.Count; i++)
	    {
            if(m_fodderIndicators[i] != null)
            {
                m_fodderIndicators[i].transform.position = transform.position;
                m_fodderIndicators[i].gameObject.SetActive(true);
                m_fodderIndicators[i].GetComponent<Renderer>().enabled = true;
            }
		}
    }

    private void OnDisable()
    {
        for(int i=0; i<m_fodderIndicators.Count; i++)
        {
            if(m_fodderIndicators[i] != null)
            {
                m_fodderIndicators[i].gameObject.SetActive(false);
            }
        }

        // Start runs only once, so a re-enabled ghost starts fading straight away with no new
        // grace period.
        m_fadeDisabledOnHover = false;
    }

    private void Start()
    {
        // Get our fodder
        m_player = GetComponent<Player>();
        m_sprite = GetComponent<exSprite>();

        // temporarily disable fade to make it easy to find ghosts
        StartCoroutine(CoroutineDisableFadeOnHover());
    }

    private void Update()
    {
        // check if ghost is visible.
        if(!m_fadeDisabledOnHover || m_fadeDisabledOverride)
        {
            // Passing 1 reaches FADE_LERP_LEN, so the target alpha is applied with no blending.
            RecalculateAlphaOnHoverHero(1f);
        }

        // Calculate our alpha mod for fodder indicators
        const float kFodderAlpha = 0.5f;

        // update how much ectoplasm we have
        PlayerData data = m_player.GetPlayerData();
        if(data != null)
        {
            int numFodder = data.GetFodderAvailable();
            // Indicators are added or removed until their count equals the available fodder.
            // Removals always take index 0, so with 3 indicators and 1 fodder the first two in the
            // list are despawned.
            while(m_fodderIndicators.Count < numFodder)
            {
                SpawnFodderIndicator(false);
            }

            while(m_fodderIndicators.Count > numFodder)
            {
                DespawnFodderIndicator(0);
            }
        }

        // hide indicators only if ghost is visible.
        bool bGhostVisible = m_sprite.enabled;
        foreach(exSprite sprite in m_fodderIndicators)
        {
            sprite.enabled = bGhostVisible;
            if(bGhostVisible)
            {
                if(!sprite.gameObject.activeSelf)
                {
                    sprite.gameObject.SetActive(true);
                }
                // Indicators follow the ghost's own fade at half strength: a ghost alpha of 0.52
                // gives 0.26, and the result is 0 during a flash's off phase.
                sprite.color = sprite.color.WithAlpha(m_sprite.color.a * kFodderAlpha * m_fodderAlphaOveride);
            }
        }

        // when in boss rooms, push ourselves behind opaque rasters.
        if(!m_depthDisabled && Singleton<SystemLevel>.Get.GetInBossRoom())
        {
            // The flag makes the -10 z shift happen once per stay in a boss room rather than every
            // frame. Leaving the room re-enables DepthHandler without translating back here.
            m_depthDisabled = true;
            GetComponent<DepthHandler>().enabled = false;
            transform.Translate(0f, 0f, -10f);
        }
        else if(m_depthDisabled && !Singleton<SystemLevel>.Get.GetInBossRoom())
        {
            m_depthDisabled = false;
            GetComponent<DepthHandler>().enabled = true;
        }

        UpdateSpawnerSuckage();
    }

    // if hero is close, fade out
    private void RecalculateAlphaOnHoverHero(float fadeLerpValue)
    {
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        float fadeAlpha = 1f;
        if(hero != null && hero.GameObject != null)
        {
            fadeAlpha = Mathf.Lerp(0f, 1f, ((hero.GameObject.transform.position - transform.position).sqrMagnitude + MIN_RANGE_TO_FADE_OUT * MIN_RANGE_TO_FADE_OUT) / (MAX_RANGE_TO_FADE_OUT * MAX_RANGE_TO_FADE_OUT));
            // During the grace-period transition, alpha moves only the fraction fadeLerpValue of
            // the way from its current value toward the target.
            if(fadeLerpValue < FADE_LERP_LEN)
            {
                fadeAlpha = Mathf.Lerp(m_sprite.color.a, fadeAlpha, fadeLerpValue);
            }
        }
        m_sprite.color = m_sprite.color.WithAlpha(fadeAlpha);
    }

    private void SpawnFodderIndicator(bool spawnEffect)
    {
        PlayerData data = m_player.GetPlayerData();
        if(data == null)
        {
            return;
        }
        // spawn new objects and reparent
        GameObject objFodderIndicator = (GameObject)ExtentionsMethodsPool.SpawnBegin(data.Setup.m_ghostFodderIndicator, (Vector2)transform.position, Quaternion.identity);
        m_fodderIndicators.Add(objFodderIndicator.GetComponent<exSprite>());
        // The attacker message is sent between SpawnBegin and SpawnFinalize, so the indicator
        // receives its player before finalization.
        objFodderIndicator.SendMessage("MsgSetAttacker", m_player);
        ExtentionsMethodsPool.SpawnFinalize(objFodderIndicator);

        // do the extra effect for gaining fodder via ectoplasm
        if(spawnEffect && data.Setup.m_ghostFodderIndicatorSpawnEffect != null)
        {
            // add extra plosion ball
            ExtentionsMethodsPool.Spawn(data.Setup.m_ghostFodderIndicatorSpawnEffect, (Vector2)objFodderIndicator.transform.position, Quaternion.identity, objFodderIndicator.transform);
        }
    }

    private void DespawnFodderIndicator(int id)
    {
        // Out-of-range ids are ignored.
        if(m_fodderIndicators.IsIndexValid(id))
        {
            ExtentionsMethodsPool.Despawn(m_fodderIndicators[id].gameObject);
            m_fodderIndicators.RemoveAt(id);
        }
    }

    private void OnDestroy()
    {
        // During a deload, pooled objects are not despawned here.
        if(SystemMain.GetDeloadInProgress())
        {
            return;
        }

        // despawn any spawned fodder indicators
        for(int i = 0; i < m_fodderIndicators.Count; ++i)
        {
            if(m_fodderIndicators[i] != null)
            {
                ExtentionsMethodsPool.Despawn(m_fodderIndicators[i].gameObject);
            }
        }

        if(m_suckyEffect != null)
        {
            ExtentionsMethodsPool.Despawn(m_suckyEffect);
            m_suckyEffect = null;
        }
    }

    private IEnumerator CoroutineSpawnFodder()
    {
        // self check... we may be missing our first render update, so wait...
        while(!GetComponent<Renderer>().enabled)
        {
            yield return Wait.WaitForTime(this, 0.25f);
        }

        // If our player is invalid, return false
        if(m_player == null)
        {
            yield break;
        }

        PlayerData data = m_player.GetPlayerData();
        if(data == null)
        {
            yield break;
        }

        // spawn a indicator for each level of fodder
        int numFodder = data.GetFodderAvailable();
        for(int i=0; i<numFodder; i++)
        {
	        GameObject objFodderIndicator = (GameObject)ExtentionsMethodsPool.SpawnBegin(data.Setup.m_ghostFodderIndicator, (Vector2)transform.position, Quaternion.identity);
	        m_fodderIndicators.Add(objFodderIndicator.GetComponent<exSprite>());
            objFodderIndicator.SendMessage("MsgSetAttacker", m_player);
	        ExtentionsMethodsPool.SpawnFinalize(objFodderIndicator);
        }
    }

    private IEnumerator CoroutineFlashFodderOpacity(float duration)
    {
        const float FlashAmt = 0f;

        // Toggles the multiplier every m_fodderFlashRate seconds until the duration is used up.
        // With duration 1 and rate 0.25 it goes 0, 1, 0, 1, and the final reset leaves it at 1.
        while(duration > 0f)
        {
            yield return new WaitForSeconds(Singleton<Constants>.Get.m_fodderFlashRate);

            // Flash fodder
            if(m_fodderAlphaOveride == 1f)
            {
                m_fodderAlphaOveride = FlashAmt;
            }
            else
            {
                m_fodderAlphaOveride = 1f;
            }

            duration -= Singleton<Constants>.Get.m_fodderFlashRate;
        }

        // Ensure fodder is back to original alpha level
        m_fodderAlphaOveride = 1f;
    }

    private IEnumerator CoroutineDisableFadeOnHover()
    {
        m_fadeDisabledOnHover = true;
        // Fade stays off for m_ghostFadeDisabledTime. The lerp value then climbs in 0.1 steps
        // every 0.1 seconds, blending alpha toward the distance-based target for about a second
        // before Update takes over.
        yield return new WaitForSeconds(Singleton<Constants>.Get.m_ghostFadeDisabledTime);
            
        // transition to fading.
        const float CheckStep = 0.1f;
        float transitionTimer = 0f;
        while(transitionTimer < FADE_LERP_LEN)
        {
            yield return Wait.WaitForTime(this, CheckStep);
            transitionTimer += CheckStep;
            RecalculateAlphaOnHoverHero(transitionTimer);
        }

        m_fadeDisabledOnHover = false;
    }

    public void MsgCollectEctoplasm(MsgParams msgParams)
    {
        // If our player is invalid, return false
        if(m_player == null)
        {
            return;
        }

        PlayerData data = m_player.GetPlayerData();
        if(data == null)
        {
            return;
        }
        // update player ectoplasm
	    if(data != null)
	    {
            data.OnEctoplasmCollected(msgParams.m_float);
		    int numFodder = data.GetFodderAvailable();
		    // Only one indicator is added per collection, and if the count differs by more,
		    // Update's sync settles the rest on the next frame.
		    if(m_fodderIndicators.Count == numFodder)
		    {
			    // no new indicator, just play plosion effect
			    SendMessage("AnimFlash", 0);
		    }
		    else
		    {
			    // spawn new indicator
			    SendMessage("AnimFlash", 1);
			    SpawnFodderIndicator(true);
		    }
	    }
    }

    public void UpdateSpawnerSuckage()
    {
        // Get the closest spawner
        PropSpawner[] spawners = SystemBot.GetSpawners();

        float closestSqrDist = 0f;
        // A null closestSpawner lets the first spawnable spawner win despite the starting distance
        // of 0.
        PropSpawner closestSpawner = null;
        Vector2 closestSpawnerPosition = Vector2.zero;
        for(int i = 0; i < spawners.Length; ++i)
        {
            PropSpawner s = spawners[i];
            if(s.CanSpawn())
            {
                Vector2 spawnerPos = s.transform.position;
                float sqrDistance = ((Vector2)m_transform.position - spawnerPos).sqrMagnitude;
                if(sqrDistance < closestSqrDist || closestSpawner == null)
                {
                    closestSqrDist = sqrDistance;
                    closestSpawner = s;
                    closestSpawnerPosition = spawnerPos;
                }
            }
        }

        // Move there, if we're not too close to anything else
        bool suckingToSpawner = false;
        // Suction needs a spawnable spawner, a visible mesh and suck-in left enabled. If any
        // condition fails, the timer and speed reset, so the delay starts over.
        if(closestSpawner != null && GetComponent<MeshRenderer>().enabled && !m_suckInDisabled)
        {
            m_spawnerSuckTimer += Time.deltaTime;
            if(m_spawnerSuckTimer > m_spawnerSuckStartTime)
            {
                // We just suck at our own rate, polls will handle spawning
                m_spawnerSuckSpeed += m_spawnerSuckAccel * Time.deltaTime;
                // Targets the spawner's x and y while the ghost keeps its own z.
                m_transform.position = Vector3.MoveTowards(m_transform.position, closestSpawnerPosition.WithZ(m_transform.position.z), m_spawnerSuckSpeed * Time.deltaTime);

                // Spawn the bastard!!! Fodder for everyone!
                if(closestSqrDist < 5f*5f && m_spawnerSuckSpeed > m_spawnerSuckSpeedAutoSpawn)
                {
                    closestSpawner.OnAction(m_player, false);
                }
                suckingToSpawner = true;
            }
        }
        else
        {
            m_spawnerSuckTimer = 0f;
            m_spawnerSuckSpeed = 0f;
        }

        // Display sucking effect
        if(suckingToSpawner)
        {
            if(m_suckyEffect == null)
            {
                // The effect is taken from the pool once and reused while suction continues,
                // following the ghost each frame.
                m_suckyEffect = ExtentionsMethodsPool.Spawn(Singleton<Constants>.Get.m_ghostSuckEffect);
            }

            m_suckyEffect.transform.position = m_transform.position;
            closestSpawner.OnSuckGhost();
        }
        else if(m_suckyEffect != null)
        {
            // turn off when we're not sucking
            ExtentionsMethodsPool.Despawn(m_suckyEffect);
            m_suckyEffect = null;
        }
    }
}
