// Stand-in for the Unity engine: coroutine handles and the yield instructions the frame loop understands.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal Coroutine m_waitingOn;
        internal Coroutine m_nestedChild;
        internal int m_waitKind;
        internal double m_waitUntil;
        internal CustomYieldInstruction m_custom;
        internal int m_yieldFrame;
        internal long m_yieldSeq;
        internal bool m_done;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_until = -1;

        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public override bool keepWaiting
        {
            get
            {
                // Timed on Time.s_unscaledTime, where Unity's version reads
                // Time.realtimeSinceStartup.
                if (m_until < 0)
                {
                    m_until = Time.s_unscaledTime + waitTime;
                }
                if (Time.s_unscaledTime + 1e-6 < m_until)
                {
                    return true;
                }
                m_until = -1;
                return false;
            }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }
}
