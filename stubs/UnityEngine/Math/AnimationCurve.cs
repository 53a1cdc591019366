// Stand-in for the Unity engine: AnimationCurve (keys interpolated as Hermite splines, clamped at the ends).
using System;

namespace UnityEngine
{
    public class AnimationCurve
    {
        Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public AnimationCurve()
        {
            m_keys = new Keyframe[0];
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_keys.Clone(); }
            set
            {
                m_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return m_keys.Length; } }

        public Keyframe this[int index] { get { return m_keys[index]; } }

        /// <summary>
        /// Clamps at both ends only, while Unity's AnimationCurve also has preWrapMode and
        /// postWrapMode, which can loop or ping-pong outside the keys.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = m_keys.Length;
            if (n == 0)
                return 0f;
            if (time <= m_keys[0].time)
                return m_keys[0].value;
            if (time >= m_keys[n - 1].time)
                return m_keys[n - 1].value;
            int i = 1;
            while (m_keys[i].time < time)
                i++;
            Keyframe k0 = m_keys[i - 1];
            Keyframe k1 = m_keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
                return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
                return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
    }
}
