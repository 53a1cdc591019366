// Stand-in for the Unity engine: CapsuleCollider (treated as the box around the capsule).
using System;

namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        Vector3 m_center = Vector3.zero;
        float m_radius = 0.5f;
        float m_height = 2f;
        int m_direction = 1;

        public Vector3 center { get { return m_center; } set { m_center = value; } }
        public float radius { get { return m_radius; } set { m_radius = value; } }
        public float height { get { return m_height; } set { m_height = value; } }

        // The capsule's axis: 0 = X, 1 = Y, 2 = Z.
        public int direction { get { return m_direction; } set { m_direction = value; } }

        internal override PhysicsShape GetShape()
        {
            Vector3 half = new Vector3(m_radius, m_radius, m_radius);
            half[m_direction] = Math.Max(m_height * 0.5f, m_radius);
            return WorldBox(m_center, half);
        }
    }
}
