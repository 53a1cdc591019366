/// <summary>
/// Keeps a float mean of all int values added since the last reset.
/// </summary>
public class RunningAverage
{
    private float m_total = 0;
    private float m_num = 0;
    private float m_average = 0;

    /// <summary>
    /// Resets and seeds with one sample, so SetAverage(10) then AddValue(20) averages to 15.
    /// </summary>
    public void SetAverage(int average)
    {
        m_total = 0;
        m_num = 0;
        m_average = 0;
        AddValue(average);
    }

    public void AddValue(int value)
    {
        m_total = m_total + (float)value;
        m_num = m_num + 1;
        m_average = m_total / m_num;
    }

    public float GetAverage()
    {
        return m_average;
    }
}
