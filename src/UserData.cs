/// <summary>
/// One local user: the ids the platform knows them by, the controller they hold, and whether their
/// save has been loaded. Tested as a bool like the engine's objects: a missing user is false.
/// </summary>
public class UserData
{
    public enum State
    {
        NotLoaded = 0,
        Active,
        Cleanup
    }

    private string m_uid                        = string.Empty;
    private string m_platformUid                = string.Empty;
    private string m_platformDisplayName        = string.Empty;
    private State m_state                       = State.NotLoaded;
    private eController m_assignedControllerId  = eController.None;
    private bool m_primaryUser                  = false;
    private string m_presence                   = string.Empty;

    // Interface
    public static implicit operator bool(UserData user)
    {
        return user != null;
    }

    public string GetUid()
    {
        return m_uid;
    }

    public void SetUid(string uid)
    {
        m_uid = uid;
    }

    /// <summary>
    /// Empty when no platform account is signed in, as on PC.
    /// </summary>
    public string GetPlatformUid()
    {
        return m_platformUid;
    }

    public string GetPlatformDisplayName()
    {
        return m_platformDisplayName;
    }

    public State GetState()
    {
        return m_state;
    }

    public void SetState(State state)
    {
        m_state = state;
    }

    public eController GetAssignedControllerId()
    {
        return m_assignedControllerId;
    }

    public void SetAssignedControllerId(eController controllerId)
    {
        m_assignedControllerId = controllerId;
    }

    /// <summary>
    /// The player slot driven by this user's controller, or -1 when no player has it.
    /// </summary>
    public int GetAssignedPlayerId()
    {
        if (m_assignedControllerId == eController.None || !SystemPlayers.HasInstance())
        {
            return -1;
        }

        PlayerData player = SystemPlayers.GetPlayerWithController(m_assignedControllerId);
        return player != null ? player.Id : -1;
    }

    /// <summary>
    /// Xbox controllers only exist on that console; elsewhere this is 0.
    /// </summary>
    public ulong GetAssignedXboxControllerId()
    {
        return 0;
    }

    public bool IsPrimaryUser()
    {
        return m_primaryUser;
    }

    public void SetPrimaryUser(bool primaryUser)
    {
        m_primaryUser = primaryUser;
    }

    public void SetPresence(string presenceId)
    {
        m_presence = presenceId;
    }
}
