/// <summary>
/// A named player of one user. Stats are kept over every game (m_stats), as the best single game
/// (m_statsGameMax) and since the last lost game (m_statsSinceLoss). SystemPlayers owns, finds and
/// saves them.
/// </summary>
[System.Serializable]
public class Profile
{
    public string m_name = string.Empty;
    public PlayerStats m_stats = new PlayerStats();
    public PlayerStats m_statsGameMax = new PlayerStats();
    public PlayerStats m_statsSinceLoss = new PlayerStats();

    public Profile(string name)
    {
        m_name = name;
    }

    // Interface
    public void Sync(SaveHelper save, string prefix)
    {
        m_stats.Sync(save, prefix + "s.");
        m_statsGameMax.Sync(save, prefix + "g.");
        m_statsSinceLoss.Sync(save, prefix + "l.");
    }
}
