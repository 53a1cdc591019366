/// <summary>
/// A skeleton achievement: ShouldUnlock compares a saved counter with the required value,
/// GetProgress returns their ratio, and Sync persists the counter. Nothing here increments it.
/// </summary>
[System.Serializable]
public class AchievementTEMPLATE : AchievementGenericBase<AchievementDataTEMPLATE>
{
    private int m_someStat;

    protected override bool ShouldUnlock()
    {
        return m_someStat >= m_data.m_someRequiredStat;
    }

    public override float GetProgress()
    {
        return (float)(m_someStat) / (float)(m_data.m_someRequiredStat);
    }

    protected override void Sync(SaveHelper save, string prefix)
    {
        save.Sync(prefix + "someStat", ref m_someStat);
    }
}
