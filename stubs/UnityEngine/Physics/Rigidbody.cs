// Stand-in for the Unity engine: Rigidbody (moved by its velocity in Physics.Simulate; no gravity, no forces).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> s_all = new List<Rigidbody>();

        Vector3 m_velocity;
        bool m_isKinematic;
        bool m_useGravity = true;
        bool m_detectCollisions = true;
        float m_sleepThreshold = 0.005f;
        bool m_sleeping;

        public Vector3 velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; m_sleeping = false; }
        }

        public bool isKinematic { get { return m_isKinematic; } set { m_isKinematic = value; } }
        public bool useGravity { get { return m_useGravity; } set { m_useGravity = value; } }
        public bool detectCollisions { get { return m_detectCollisions; } set { m_detectCollisions = value; } }
        public float sleepThreshold { get { return m_sleepThreshold; } set { m_sleepThreshold = value; } }

        public bool IsSleeping()
        {
            return m_sleeping;
        }

        public void Sleep()
        {
            // Only Sleep sets this flag here, while Unity also puts bodies to sleep once their
            // energy drops below sleepThreshold.
            m_sleeping = true;
            m_velocity = Vector3.zero;
        }

        public void WakeUp()
        {
            m_sleeping = false;
        }

        protected void OnEnable()
        {
            if (!s_all.Contains(this))
                s_all.Add(this);
        }

        protected void OnDisable()
        {
            s_all.Remove(this);
        }

        internal void SetVelocityQuiet(Vector3 v)
        {
            m_velocity = v;
        }
    }
}
