/*
 * Drives the timed effects of tracked monster deaths. Each Update adds the frame delta to instance
 * timers, shows an instance's object once its timer passes the number delay, and begins a named
 * slow motion once it passes the slow-mo delay. An instance is dropped after both delays have
 * passed. The ghost spawn delay is not used here and is only exposed through a read-only property.
 */
using UnityEngine;
using System.Collections.Generic;

/*============================================================================*/
/*                                   Code                                     */
/*============================================================================*/
/** 
 * @ingroup GamePlay
 * @brief Monster Death Control
 */
[System.Serializable]
public class MonsterDeathData
{
    [SerializeField]
    private float m_numberDelay = 0.2f;
    [SerializeField]
    private float m_slowMoDelay = 0.3f;
    [SerializeField]
    private float m_slowMoSpeed = 0.4f;
    [SerializeField]
    private float m_slowMoTime = 0.4f;
    [SerializeField]
    private float m_ghostSpawnDelay = 1.2f;

    // logic
    private List<MonsterDeathInstance> m_instances = new List<MonsterDeathInstance>();

    /**
     * @brief Get Ghost Spawn Delay
     * */
    public float GhostSpawnDelay
    {
        get { return m_ghostSpawnDelay; }
    }

    /**
     * @brief Update
     * */
    public void Update()
    {
        // update instances
        foreach (var o in m_instances)
        {
            // The timer from before this frame's increment is kept so each threshold fires once,
            // on the frame the timer crosses it; e.g. with a delay of 0.2, a timer of 0.18 plus a
            // 0.03 delta gives 0.21 and triggers, and the next frame does not.
            var timer = o.m_timer;

            // update timer
            o.m_timer += Time.deltaTime;

            // activate number
            if (timer < m_numberDelay && o.m_timer >= m_numberDelay)
            {
                o.m_object.SetActive(true);
            }

            // slow mo
            if (timer < m_slowMoDelay && o.m_timer >= m_slowMoDelay)
            {
                SystemTime.SlowMoBegin("MonsterDeath", m_slowMoSpeed, m_slowMoTime);
            }

            // end
            if (o.m_timer >= m_numberDelay && o.m_timer >= m_slowMoDelay)
            {
                // Removing from the list being enumerated invalidates the foreach enumerator, so
                // the loop must break straight after; instances after the removed one are not
                // advanced until the next call.
                m_instances.Remove(o);
                break;
            }
        }
    }

    // for each instance of monster death
    private class MonsterDeathInstance
    {
        public float m_timer;
        public GameObject m_object;
    }

}
