// Stand-in for the Unity engine: Physics (raycasts against the colliders, and the fixed step that moves rigidbodies and sends trigger and collision messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        const float Skin = 0.01f;
        const float Penetration = 1E-04f;

        static readonly uint[] s_ignoreLayers = new uint[32];
        static Dictionary<PairKey, Pair> s_pairs = new Dictionary<PairKey, Pair>();

        public static bool queriesHitTriggers = true;

        // For Engine.Reset: no layer ignored, no pair touching.
        internal static void Reset()
        {
            Array.Clear(s_ignoreLayers, 0, s_ignoreLayers.Length);
            s_pairs.Clear();
            queriesHitTriggers = true;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                s_ignoreLayers[layer1] |= 1u << layer2;
                s_ignoreLayers[layer2] |= 1u << layer1;
            }
            else
            {
                s_ignoreLayers[layer1] &= ~(1u << layer2);
                s_ignoreLayers[layer2] &= ~(1u << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (s_ignoreLayers[layer1] & (1u << layer2)) != 0;
        }

        // Raycasts

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask);
            if (hits.Count == 0)
                return false;
            hitInfo = hits[0];
            return true;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            // Hits come back sorted nearest first here, while the order of RaycastAll results in
            // Unity is not defined, so callers that rely on this order may behave differently in
            // Unity.
            return Cast(origin, direction, maxDistance, layerMask).ToArray();
        }

        // Hits nearest first; a collider the ray starts inside is not hit.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1E-12f)
                return hits;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !queriesHitTriggers))
                    continue;
                float dist;
                Vector3 normal;
                if (c.GetShape().Raycast(origin, dir, out dist, out normal) && dist <= maxDistance)
                    hits.Add(new RaycastHit(origin + dir * dist, normal, dist, c));
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static List<Collider> Colliders()
        {
            Collider.s_all.RemoveAll(c => c == null);
            List<Collider> list = new List<Collider>();
            foreach (Collider c in Collider.s_all)
            {
                if (c.Participates)
                    list.Add(c);
            }
            return list;
        }

        // The fixed step

        class Entry
        {
            public Collider collider;
            public Rigidbody body;
            public PhysicsShape shape;
            public int layer;
        }

        struct PairKey : IEquatable<PairKey>
        {
            public Collider a;
            public Collider b;

            public PairKey(Collider x, Collider y)
            {
                bool swap = x.GetInstanceID() > y.GetInstanceID();
                a = swap ? y : x;
                b = swap ? x : y;
            }

            public bool Equals(PairKey o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b); }
            public override bool Equals(object o) { return o is PairKey k && Equals(k); }
            public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(a) * 31 + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(b); }
        }

        class Pair
        {
            public Entry a;
            public Entry b;
            public bool trigger;
        }

        static bool LayersCollide(Entry a, Entry b)
        {
            return (s_ignoreLayers[a.layer] & (1u << b.layer)) == 0;
        }

        /// <summary>
        /// Unlike Unity's Physics.Simulate, which also applies gravity, drag and angular motion and
        /// resolves contacts with bounce and friction, this step moves each non-kinematic body only
        /// by its current velocity times step. It moves one axis at a time (x, then y, then z), and
        /// on an axis that hits a solid collider it stops short and zeroes that velocity component.
        /// It never rotates a body.
        /// </summary>
        public static void Simulate(float step)
        {
            List<Entry> entries = new List<Entry>();
            foreach (Collider c in Colliders())
            {
                Rigidbody rb = c.attachedRigidbody;
                if (rb != null && !rb.detectCollisions)
                    continue;
                entries.Add(new Entry { collider = c, body = rb, shape = c.GetShape(), layer = c.gameObject.layer });
            }

            HashSet<PairKey> blocked = new HashSet<PairKey>();
            Rigidbody.s_all.RemoveAll(r => r == null);
            foreach (Rigidbody rb in Rigidbody.s_all.ToArray())
            {
                if (rb == null || rb.isKinematic || !rb.gameObject.activeInHierarchy)
                    continue;
                Vector3 v = rb.velocity;
                if (v == Vector3.zero)
                    continue;
                Transform t = rb.transform;
                if (!rb.detectCollisions)
                {
                    t.position = t.position + v * step;
                    continue;
                }
                Vector3 moved = Vector3.zero;
                for (int axis = 0; axis < 3; axis++)
                {
                    float d = v[axis] * step;
                    if (d == 0f)
                        continue;
                    Vector3 delta = Vector3.zero;
                    delta[axis] = d;
                    float allowed = Allowed(entries, rb, moved, delta, blocked);
                    moved[axis] += d * allowed;
                    if (allowed < 1f)
                        v[axis] = 0f;
                }
                if (moved != Vector3.zero || v != rb.velocity)
                {
                    t.position = t.position + moved;
                    foreach (Entry e in entries)
                    {
                        if (e.body == rb)
                            e.shape = e.shape.Moved(moved);
                    }
                }
                rb.SetVelocityQuiet(v);
            }

            Dictionary<PairKey, Pair> pairs = new Dictionary<PairKey, Pair>();
            List<PairKey> order = new List<PairKey>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                for (int j = i + 1; j < entries.Count; j++)
                {
                    Entry b = entries[j];
                    if ((a.body == null && b.body == null) || a.body == b.body || !LayersCollide(a, b))
                        continue;
                    PairKey key = new PairKey(a.collider, b.collider);
                    bool trigger = a.collider.isTrigger || b.collider.isTrigger;
                    bool touch;
                    if (trigger)
                        touch = PhysicsShape.Overlap(a.shape, b.shape, 0f);
                    else
                        touch = (Dynamic(a.body) || Dynamic(b.body))
                            && (blocked.Contains(key) || PhysicsShape.Overlap(a.shape, b.shape, Skin));
                    if (touch)
                    {
                        pairs[key] = new Pair { a = a, b = b, trigger = trigger };
                        order.Add(key);
                    }
                }
            }

            List<Pair> exits = new List<Pair>();
            foreach (KeyValuePair<PairKey, Pair> kv in s_pairs)
            {
                if (!pairs.ContainsKey(kv.Key) && kv.Value.a.collider.Participates && kv.Value.b.collider.Participates)
                    exits.Add(kv.Value);
            }
            Dictionary<PairKey, Pair> previous = s_pairs;
            s_pairs = pairs;

            foreach (PairKey key in order)
            {
                Pair p = pairs[key];
                bool stay = previous.ContainsKey(key) && previous[key].trigger == p.trigger;
                Send(p, p.trigger ? (stay ? "OnTriggerStay" : "OnTriggerEnter") : (stay ? "OnCollisionStay" : "OnCollisionEnter"));
            }
            foreach (Pair p in exits)
                Send(p, p.trigger ? "OnTriggerExit" : "OnCollisionExit");
        }

        static bool Dynamic(Rigidbody rb)
        {
            return rb != null && !rb.isKinematic;
        }

        // Fraction of delta that the body's solid colliders can move (from their offset 'moved') without newly overlapping a solid collider.
        static float Allowed(List<Entry> entries, Rigidbody rb, Vector3 moved, Vector3 delta, HashSet<PairKey> blocked)
        {
            List<Entry> own = new List<Entry>();
            foreach (Entry e in entries)
            {
                if (e.body == rb && !e.collider.isTrigger)
                    own.Add(e);
            }
            if (own.Count == 0)
                return 1f;
            List<Entry> ownHit = new List<Entry>();
            List<Entry> blockers = new List<Entry>();
            foreach (Entry o in own)
            {
                PhysicsShape from = o.shape.Moved(moved);
                PhysicsShape to = from.Moved(delta);
                foreach (Entry e in entries)
                {
                    if (e.body == rb || e.collider.isTrigger || !LayersCollide(o, e))
                        continue;
                    if (PhysicsShape.Overlap(to, e.shape, -Penetration) && !PhysicsShape.Overlap(from, e.shape, -Penetration))
                    {
                        ownHit.Add(o);
                        blockers.Add(e);
                    }
                }
            }
            if (blockers.Count == 0)
                return 1f;
            float lo = 0f, hi = 1f;
            for (int n = 0; n < 12; n++)
            {
                float mid = (lo + hi) * 0.5f;
                bool hit = false;
                for (int k = 0; k < blockers.Count && !hit; k++)
                    hit = PhysicsShape.Overlap(ownHit[k].shape.Moved(moved + delta * mid), blockers[k].shape, -Penetration);
                if (hit)
                    hi = mid;
                else
                    lo = mid;
            }
            for (int k = 0; k < blockers.Count; k++)
                blocked.Add(new PairKey(ownHit[k].collider, blockers[k].collider));
            return lo;
        }

        static void Send(Pair p, string message)
        {
            if (p.trigger)
            {
                Deliver(p.a, message, p.b.collider);
                Deliver(p.b, message, p.a.collider);
                return;
            }
            Vector3 va = p.a.body != null ? p.a.body.velocity : Vector3.zero;
            Vector3 vb = p.b.body != null ? p.b.body.velocity : Vector3.zero;
            Deliver(p.a, message, MakeCollision(p.a, p.b, va - vb));
            Deliver(p.b, message, MakeCollision(p.b, p.a, vb - va));
        }

        // Sent to the collider's object, and to its rigidbody's object if that is another one.
        static void Deliver(Entry to, string message, object arg)
        {
            if (to.collider == null)
                return;
            GameObject go = to.collider.gameObject;
            if (go != null)
                go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (to.body != null && to.body.gameObject != go && to.body.gameObject != null)
                to.body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        // One contact in the middle of the boxes' common part; its normal points from other to self along the axis of least penetration.
        static Collision MakeCollision(Entry self, Entry other, Vector3 relativeVelocity)
        {
            PhysicsShape s = self.shape, o = other.shape;
            Vector3 lo = Vector3.Max(s.center - s.extents, o.center - o.extents);
            Vector3 hi = Vector3.Min(s.center + s.extents, o.center + o.extents);
            Vector3 point = (lo + hi) * 0.5f;
            Vector3 normal;
            if (s.sphere && o.sphere)
            {
                normal = (s.center - o.center).normalized;
                point = o.center + normal * o.radius;
            }
            else
            {
                int axis = 0;
                float least = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float pen = s.extents[i] + o.extents[i] - Math.Abs(s.center[i] - o.center[i]);
                    if (pen < least)
                    {
                        least = pen;
                        axis = i;
                    }
                }
                normal = Vector3.zero;
                normal[axis] = s.center[axis] >= o.center[axis] ? 1f : -1f;
            }
            // Unity builds contact points from the actual touching surfaces and can report
            // several. This gives exactly one point, and except for two spheres, its normal lies
            // along a world axis.
            ContactPoint[] contacts = { new ContactPoint(point, normal, self.collider, other.collider) };
            return new Collision(other.collider, contacts, relativeVelocity);
        }
    }
}
