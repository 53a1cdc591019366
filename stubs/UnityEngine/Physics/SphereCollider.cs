// Stand-in for the Unity engine: SphereCollider (a sphere around center; radius scaled by the largest scale axis).
using System;

namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        Vector3 m_center = Vector3.zero;
        float m_radius = 0.5f;

        public Vector3 center { get { return m_center; } set { m_center = value; } }
        public float radius { get { return m_radius; } set { m_radius = value; } }

        internal override PhysicsShape GetShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            float r = m_radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return PhysicsShape.Sphere(t.position + t.rotation * Vector3.Scale(m_center, s), Math.Abs(r));
        }
    }
}
