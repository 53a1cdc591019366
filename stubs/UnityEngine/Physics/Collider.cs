// Stand-in for the Unity engine: Collider (base of the box, sphere and capsule shapes; kept in a list while active).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> s_all = new List<Collider>();

        bool m_enabled = true;
        bool m_isTrigger;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
        public bool isTrigger { get { return m_isTrigger; } set { m_isTrigger = value; } }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // World-space axis-aligned box around the shape.
        public Bounds bounds
        {
            get
            {
                PhysicsShape s = GetShape();
                return new Bounds(s.center, s.extents * 2f);
            }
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

        // Enabled, on an active object, not destroyed.
        internal bool Participates
        {
            get { return this != null && m_enabled && gameObject.activeInHierarchy; }
        }

        internal virtual PhysicsShape GetShape()
        {
            return PhysicsShape.Box(transform.position, Vector3.zero);
        }

        // A local box (center, half size) scaled, rotated and placed by the transform, as a world box.
        internal PhysicsShape WorldBox(Vector3 localCenter, Vector3 localHalf)
        {
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            Quaternion rot = t.rotation;
            Vector3 c = t.position + rot * Vector3.Scale(localCenter, scale);
            Vector3 h = Vector3.Scale(localHalf, scale);
            h = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
            if (rot != Quaternion.identity)
            {
                Vector3 ax = rot * Vector3.right;
                Vector3 ay = rot * Vector3.up;
                Vector3 az = rot * Vector3.forward;
                h = new Vector3(
                    Math.Abs(ax.x) * h.x + Math.Abs(ay.x) * h.y + Math.Abs(az.x) * h.z,
                    Math.Abs(ax.y) * h.x + Math.Abs(ay.y) * h.y + Math.Abs(az.y) * h.z,
                    Math.Abs(ax.z) * h.x + Math.Abs(ay.z) * h.y + Math.Abs(az.z) * h.z);
            }
            return PhysicsShape.Box(c, h);
        }
    }
}
