// Stand-in for the Unity engine (internal): a collider's shape in world space, an axis-aligned box or a sphere.
using System;

namespace UnityEngine
{
    internal struct PhysicsShape
    {
        public bool sphere;
        public Vector3 center;
        public Vector3 extents;
        public float radius;

        public static PhysicsShape Box(Vector3 center, Vector3 extents)
        {
            PhysicsShape s = new PhysicsShape();
            s.center = center;
            s.extents = extents;
            return s;
        }

        public static PhysicsShape Sphere(Vector3 center, float radius)
        {
            PhysicsShape s = new PhysicsShape();
            s.sphere = true;
            s.center = center;
            s.radius = radius;
            s.extents = new Vector3(radius, radius, radius);
            return s;
        }

        public PhysicsShape Moved(Vector3 offset)
        {
            PhysicsShape s = this;
            s.center += offset;
            return s;
        }

        // True if the shapes overlap by more than -tolerance (tolerance > 0 also counts near misses).
        public static bool Overlap(PhysicsShape a, PhysicsShape b, float tolerance)
        {
            if (a.sphere && b.sphere)
            {
                float r = a.radius + b.radius + tolerance;
                return r > 0f && (a.center - b.center).sqrMagnitude < r * r;
            }
            if (a.sphere || b.sphere)
            {
                PhysicsShape s = a.sphere ? a : b;
                PhysicsShape box = a.sphere ? b : a;
                Vector3 lo = box.center - box.extents, hi = box.center + box.extents;
                Vector3 p = new Vector3(Mathf.Clamp(s.center.x, lo.x, hi.x), Mathf.Clamp(s.center.y, lo.y, hi.y), Mathf.Clamp(s.center.z, lo.z, hi.z));
                float r = s.radius + tolerance;
                return r > 0f && (p - s.center).sqrMagnitude < r * r;
            }
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(a.center[i] - b.center[i]) >= a.extents[i] + b.extents[i] + tolerance)
                    return false;
            }
            return true;
        }

        // Distance along a normalized ray to the surface and the normal there; false if missed or if the origin is inside.
        public bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (sphere)
            {
                Vector3 oc = origin - center;
                float b = Vector3.Dot(oc, dir);
                float c = Vector3.Dot(oc, oc) - radius * radius;
                if (c <= 0f)
                    return false;
                float disc = b * b - c;
                if (disc < 0f)
                    return false;
                float t = -b - (float)Math.Sqrt(disc);
                if (t < 0f)
                    return false;
                distance = t;
                normal = (origin + dir * t - center).normalized;
                return true;
            }
            Vector3 lo = center - extents, hi = center + extents;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i], d = dir[i];
                if (Math.Abs(d) < 1E-09f)
                {
                    if (o <= lo[i] || o >= hi[i])
                        return false;
                    continue;
                }
                float t1 = (lo[i] - o) / d, t2 = (hi[i] - o) / d;
                if (t1 > t2)
                {
                    float t = t1;
                    t1 = t2;
                    t2 = t;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }
            if (axis < 0 || tMin < 0f)
                return false;
            distance = tMin;
            normal[axis] = dir[axis] > 0f ? -1f : 1f;
            return true;
        }
    }
}
