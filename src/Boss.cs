/*
 * Base class for a boss encounter. It holds inspector-set data (rooms, prop groups, positions, win
 * timings and effects, player minimum) behind plain getters, and virtual hooks that subclasses
 * override for entering and leaving the room, the hero being killed, and bot AI queries. Its
 * protected helpers bracket the intro: OnEnterBossRoom pauses the ghost pickup manager under the
 * "Boss" key, CoroutineHeroEnterSequence hides the "Boss" GUI, sets the camera focus, switches
 * music and puts the hero into a cutscene, and OnSpawnComplete ends that cutscene, shows the GUI
 * and resumes the manager under the same key.
 */
using UnityEngine;

public class Boss : MonoBehaviour
{
    [HeaderAttribute("Non-Specific Boss Data")]
    [SerializeField]
    [SpaceAttribute(10f)]
    string m_displayName = "- Challenge KOUROK -";
    [SerializeField] string m_bossUnleashedSceneName = "SceneMenuBoss";
    [SerializeField] private Room m_bossRoom = null;
    [SerializeField] private Room m_entryRoom = null;
    [SerializeField] private SpawnGroup m_entryRoomProps = null;
    [SerializeField] private SpawnGroup m_bossRoomProps = null;
    [SerializeField] private Vector2 m_bossPosition = Vector2.zero;
    [SerializeField] private Vector2 m_playerEntryRoomOffset = Vector2.zero;
    [SerializeField] private GameObject m_roomDoorSealPrefab = null;
    [SerializeField] private float m_heroWinPauseTime = 4.3f;
    [SerializeField] private float m_heroWinRunAroundTime = 6.25f;
    [SerializeField] private GameObject m_heroWinEffect = null;
    [SerializeField] private GameObject m_bossWinEffect = null;
    [SerializeField] private int m_minPlayersRequired = 3;
    [SerializeField] private float m_heroWinEffectDelay = 1f;
    [SerializeField] private float m_bossWinEffectDelay = 1f;

    /// <summary>
    /// When assigned, CoroutineHeroEnterSequence plays this cue instead of the boss music default
    /// held in Constants.
    /// </summary>
    [SerializeField]
    [TooltipAttribute("Overrides default set in Constants")]
    private AudioCue m_musicBossOverride;

    /// <summary>
    /// OnEnterBossRoom sets this and OnExitBossRoom clears it; subclasses read it to decide whether
    /// the boss can be attacked.
    /// </summary>
    protected bool m_inRoom;
    /// <summary>
    /// Set only by OnHeroKilled here; subclasses poll it to move into their win behaviour.
    /// </summary>
    protected bool m_won;
    protected bool m_debug;

    public string GetDisplayName()
    {
        return m_displayName;
    }

    public string GetBossUnleashedSceneName()
    {
        return m_bossUnleashedSceneName;
    }

    public Room GetBossRoomPrefab()
    {
        return m_bossRoom;
    }

    public Room GetEntryRoomPrefab()
    {
        return m_entryRoom;
    }

    public Vector2 GetBossPosition()
    {
        return m_bossPosition;
    }

    public SpawnGroup GetEntryRoomProps()
    {
        return m_entryRoomProps;
    }

    public SpawnGroup GetBossRoomProps()
    {
        return m_bossRoomProps;
    }

    public Vector2 GetPlayerEntryRoomOffset()
    {
        return m_playerEntryRoomOffset;
    }

    public float GetHeroWinPauseTime()
    {
        return m_heroWinPauseTime;
    }

    public float GetHeroWinRunAroundTime()
    {
        return m_heroWinRunAroundTime;
    }

    public GameObject GetHeroWinEffect()
    {
        return m_heroWinEffect;
    }

    public float GetHeroWinEffectDelay()
    {
        return m_heroWinEffectDelay;
    }

    public GameObject GetBossWinEffect()
    {
        return m_bossWinEffect;
    }

    public float GetBossWinEffectDelay()
    {
        return m_bossWinEffectDelay;
    }

    public int GetMinPlayersRequired()
    {
        return m_minPlayersRequired;
    }

    /// <summary>
    /// The door seal is spawned at the current room's origin with z forced to 0 and parented to
    /// that room's transform. Ghost pickups stay paused until OnSpawnComplete resumes them with the
    /// same "Boss" key.
    /// </summary>
    public virtual void OnEnterBossRoom()
    {
        m_inRoom = true;

        if (m_roomDoorSealPrefab != null)
        {
            m_roomDoorSealPrefab.Spawn(SystemLevel.GetCurrentRoom().transform.position.WithZ(0f), Quaternion.identity, SystemLevel.GetCurrentRoom().transform);
        }

        SystemLevel.PauseGhostPickupManager("Boss");
        SystemLevel.GetGUI().Hide("BossPermanant", true);
    }

    public virtual void OnExitBossRoom()
    {
        m_inRoom = false;
    }

    /// <summary>
    /// The base reaction only records the win; overrides call this first and then add their own
    /// effects.
    /// </summary>
    public virtual void OnHeroKilled(Player killed, DamageInfo damag)
    {
        m_won = true;
    }

    /// <summary>
    /// The defaults below describe a boss that bots never attack or target; subclasses override the
    /// ones their AI needs.
    /// </summary>
    public virtual bool GetAttackable()
    {
        return false;
    }

    public virtual bool GetVulnerable()
    {
        return false;
    }

    public virtual bool ShouldForceBotExitFodder(GameObject obj)
    {
        return false;
    }

    public virtual bool ShouldForceBotStayInFodder(GameObject obj)
    {
        return false;
    }

    public virtual GameObject GetBotTargetObject()
    {
        return null;
    }

    public virtual Vector2 GetVulnerableTargetPosition()
    {
        return Vector2.zero;
    }

    public virtual Vector2 GetNonVulnerableTargetPosition()
    {
        return Vector2.zero;
    }

    /// <summary>
    /// True by default; subclasses may return false to start without waiting until the player is
    /// fully in the room.
    /// </summary>
    public virtual bool GetWaitUntilFullyInRoom()
    {
        return true;
    }

    protected void OnSpawnComplete()
    {
        // Both hero lookups are checked before GetComponent so that a missing hero skips ending
        // the cutscene but still shows the GUI and resumes pickups.
        if (SystemLevel.GetHeroPlayerData() != null && SystemLevel.GetHeroObject() != null)
        {
            SystemLevel.GetHeroObject().GetComponent<Player>().EndCutscene();
        }

        SystemLevel.GetGUI().Show("Boss");
        SystemLevel.ResumeGhostPickupManager("Boss");
    }

    /// <summary>
    /// The hero is looked up once at the start and reused after the wait, so a hero that is missing
    /// at the start is never put into the cutscene.
    /// </summary>
    protected System.Collections.IEnumerator CoroutineHeroEnterSequence()
    {
        Player heroPlayer = null;

        if (SystemLevel.GetHeroPlayerData() != null && SystemLevel.GetHeroObject() != null)
        {
            heroPlayer = SystemLevel.GetHeroObject().GetComponent<Player>();
        }

        // GUI
        SystemLevel.GetGUI().Hide("Boss", false);

        // Camera

        Singleton<SystemLevel>.Get.SetFlickerFocusPoint("boss", transform.position);

        // Music

        SystemAudio.StopMusic(1.6f);
        // The old music fades over 1.6 seconds while the new cue starts with the same 1.6-second
        // value.
        SystemMain.PlayMusic(m_musicBossOverride != null ? m_musicBossOverride : Singleton<Constants>.Get.m_musicBoss, 1.6f);

        // Only after this 0.25-second wait is the hero put into the cutscene; GUI, camera and
        // music change at once.
        yield return Wait.WaitForTime(this, 0.25f, false);

        if (heroPlayer != null)
        {
            heroPlayer.StartCutscene(true, false);
        }
    }

    protected void StopKillingBlowEffects(Player killed, DamageInfo damage)
    {
        // Every link of the chain is null-checked, so damage without a source or source owner
        // sends nothing.
        if (damage != null && damage.m_source != null
            && damage.m_source.m_sourceOwner != null)
        {
            // DontRequireReceiver lets an owner with no MsgSetState handler ignore the message
            // without an error.
            damage.m_source.m_sourceOwner.SendMessage("MsgSetState",
                                                            "Active",
                                                            SendMessageOptions.DontRequireReceiver);
        }
    }
}
