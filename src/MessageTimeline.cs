/// <summary>
/// Queues callbacks with data to run after a delay measured in Time.timeSinceLevelLoad, firing them
/// when Update is called. New messages go to the front and Update walks back to front, so older due
/// messages fire first. The loop index is shifted by any messages a callback adds.
/// </summary>
public class MessageTimeline<T>
{
    public delegate void DelegateMsg(T data);

    public void Add(T data, float delay, DelegateMsg callback)
    {
        m_messages.Insert(0, new Message()
        {
            m_data = data,
            m_callback = callback,
            m_time = UnityEngine.Time.timeSinceLevelLoad + delay
        });
    }

    public void Update()
    {
        for (int i = m_messages.Count - 1; i >= 0; i--)
        {
            Message m = m_messages[i];
            if (UnityEngine.Time.timeSinceLevelLoad >= m.m_time)
            {
                m_messages.RemoveAt(i);
                int count = m_messages.Count;
                m.m_callback(m.m_data);
                i += m_messages.Count - count;
            }
        }
    }

    private class Message
    {
        public T m_data;
        public float m_time;
        public DelegateMsg m_callback;
    }

    private System.Collections.Generic.List<Message> m_messages = new System.Collections.Generic.List<Message>();
}
