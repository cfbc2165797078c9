// Stand-in for UnityEngine.Physics, RaycastHit and QueryTriggerInteraction, plus the physics world
// behind them: the registry of live colliders and bodies, ray and sphere casts, overlap queries,
// collide-and-slide movement, the rigidbody step and trigger enter/exit messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    /// <summary>
    /// Carries only point, normal, distance and collider, unlike Unity's RaycastHit, which also
    /// gives transform, rigidbody, triangleIndex and texture coordinates.
    /// </summary>
    public struct RaycastHit
    {
        private Vector3 hitPoint;
        private Vector3 hitNormal;
        private float hitDistance;
        private Collider hitCollider;

        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            hitPoint = point;
            hitNormal = normal;
            hitDistance = distance;
            hitCollider = collider;
        }

        /// <summary>The point where the ray (or the cast sphere) touched the collider's surface.</summary>
        public Vector3 point => hitPoint;

        public Vector3 normal => hitNormal;

        /// <summary>How far the ray (or the cast sphere's centre) travelled to the hit.</summary>
        public float distance => hitDistance;

        public Collider collider => hitCollider;
    }

    public static class Physics
    {
        // Everything but layer 2, "Ignore Raycast".
        private const int DefaultRaycastLayers = ~(1 << 2);
        private const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>Whether queries with QueryTriggerInteraction.UseGlobal (the default) hit trigger colliders.</summary>
        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastNearest(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null, out _);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastNearest(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastNearest(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
        }

        /// <summary>Every collider the ray passes into, in no particular order.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            PhysicsWorld.CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null, hits);
            return hits.ToArray();
        }

        /// <summary>Sweeps a sphere along the direction; colliders it already overlaps at the start are not hit.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastNearest(origin, direction, Mathf.Max(0f, radius), maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);
        }

        /// <summary>Every collider with a point within the radius of the position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
        }

        /// <summary>Nothing to do: queries read the transforms as they are.</summary>
        public static void SyncTransforms()
        {
        }
    }

    /// <summary>The live colliders and bodies, the queries over them and the per-step simulation.</summary>
    internal static class PhysicsWorld
    {
        internal struct Contact
        {
            internal Vector3 normal;
            internal Collider collider;
        }

        private const float Friction = 0.6f;
        private const float AngularDrag = 0.05f;
        private const float GroundNormalY = 0.7f;

        private static readonly List<Collider> colliders = new List<Collider>();
        private static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        private static readonly List<(Collider, Collider)> pairs = new List<(Collider, Collider)>();
        private static readonly HashSet<(Collider, Collider)> pairSet = new HashSet<(Collider, Collider)>();

        static PhysicsWorld()
        {
            Engine.PhysicsStep += Step;
        }

        // ---------------- registry ----------------

        internal static void Add(Collider c)
        {
            if (!colliders.Contains(c)) colliders.Add(c);
        }

        internal static void Remove(Collider c) => colliders.Remove(c);

        internal static void Add(Rigidbody rb)
        {
            if (!bodies.Contains(rb)) bodies.Add(rb);
        }

        internal static void Remove(Rigidbody rb) => bodies.Remove(rb);

        /// <summary>Enabled, not destroyed, on an active scene object.</summary>
        internal static bool Usable(Collider c)
        {
            if (c is null || c.destroyed || !c.enabled) return false;
            GameObject go = c.gameObject;
            return !(go is null) && !go.isAsset && go.activeInHierarchy;
        }

        private static bool HitsTriggers(QueryTriggerInteraction q)
        {
            return q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && Physics.queriesHitTriggers);
        }

        private static bool Passes(Collider c, int layerMask, bool hitTriggers)
        {
            if (!Usable(c)) return false;
            if (c.isTrigger && !hitTriggers) return false;
            int layer = c.gameObject.layer;
            return layer >= 0 && layer < 32 && (layerMask & (1 << layer)) != 0;
        }

        // ---------------- queries ----------------

        private static void Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q,
            Func<Collider, bool> filter, Action<RaycastHit> found)
        {
            float length = direction.magnitude;
            if (length < 1E-06f || !(maxDistance >= 0f)) return;
            Vector3 d = direction / length;
            bool hitTriggers = HitsTriggers(q);
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider c = colliders[i];
                if (!Passes(c, layerMask, hitTriggers)) continue;
                Shape s = c.WorldShape();
                Bounds b = s.Bounds;
                if (radius > 0f) b.extents += new Vector3(radius, radius, radius);
                if (!Geometry.RayTouchesBounds(origin, d, maxDistance, b) || (filter != null && !filter(c))) continue;
                if (Geometry.Cast(s, origin, d, radius, maxDistance, out float t, out Vector3 n, out Vector3 p))
                {
                    found(new RaycastHit(p, n, t, c));
                }
            }
        }

        internal static bool CastNearest(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q,
            Func<Collider, bool> filter, out RaycastHit hit)
        {
            RaycastHit best = default;
            bool any = false;
            Cast(origin, direction, radius, maxDistance, layerMask, q, filter, h =>
            {
                if (!any || h.distance < best.distance)
                {
                    best = h;
                    any = true;
                }
            });
            hit = best;
            return any;
        }

        internal static void CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q,
            Func<Collider, bool> filter, List<RaycastHit> results)
        {
            Cast(origin, direction, radius, maxDistance, layerMask, q, filter, results.Add);
        }

        internal static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q)
        {
            List<Collider> result = new List<Collider>();
            bool hitTriggers = HitsTriggers(q);
            Shape probe = Shape.Rounded(position, position, Mathf.Max(0f, radius));
            Bounds probeBounds = probe.Bounds;
            foreach (Collider c in colliders)
            {
                if (!Passes(c, layerMask, hitTriggers)) continue;
                Shape s = c.WorldShape();
                if (!Geometry.BoundsOverlap(probeBounds, s.Bounds)) continue;
                if (Geometry.Overlap(probe, s)) result.Add(c);
            }
            return result.ToArray();
        }

        // ---------------- movement ----------------

        /// <summary>
        /// Moves the rounded shapes together by the motion against the colliders the filter accepts: each small
        /// step is followed by pushing the shapes out of whatever they sank into, and the rest of the motion
        /// loses its part into that surface (so it slides along it). With standUpright (a character), contacts
        /// with ground (normal.y above 0.7) push straight up and only stop the downward motion, so a character
        /// does not creep down slopes. Returns the displacement achieved.
        /// </summary>
        internal static Vector3 MoveShapes(Shape[] movers, Vector3 motion, Func<Collider, bool> filter, List<Contact> contacts, bool standUpright = false)
        {
            if (movers.Length == 0) return motion;
            float minRadius = float.PositiveInfinity, maxRadius = 0f;
            Bounds swept = movers[0].Bounds;
            foreach (Shape m in movers)
            {
                minRadius = Mathf.Min(minRadius, m.radius);
                maxRadius = Mathf.Max(maxRadius, m.radius);
                Bounds b = m.Bounds;
                swept.Encapsulate(b.min);
                swept.Encapsulate(b.max);
                swept.Encapsulate(b.min + motion);
                swept.Encapsulate(b.max + motion);
            }
            float margin = maxRadius + 0.05f;
            swept.extents += new Vector3(margin, margin, margin);

            List<(Collider collider, Shape shape)> candidates = new List<(Collider, Shape)>();
            foreach (Collider c in colliders)
            {
                if (!Usable(c)) continue;
                Shape s = c.WorldShape();
                if (Geometry.BoundsOverlap(swept, s.Bounds) && filter(c)) candidates.Add((c, s));
            }

            float length = motion.magnitude;
            float maxStep = Mathf.Max(0.5f * minRadius, Mathf.Max(length / 300f, 0.005f));
            Vector3 offset = Vector3.zero;
            Vector3 remaining = motion;
            int steps = 0;
            do
            {
                Vector3 step = remaining;
                float m = step.magnitude;
                if (m > maxStep) step = step / m * maxStep;
                offset += step;
                remaining -= step;
                for (int iteration = 0; iteration < 4; iteration++)
                {
                    bool pushed = false;
                    foreach ((Collider collider, Shape shape) in candidates)
                    {
                        foreach (Shape mover in movers)
                        {
                            if (!Geometry.Penetration(mover.Offset(offset), shape, out Vector3 n, out float depth) || depth <= 1E-06f) continue;
                            pushed = true;
                            contacts?.Add(new Contact { normal = n, collider = collider });
                            if (standUpright && n.y > GroundNormalY)
                            {
                                offset.y += depth / n.y;
                                if (remaining.y < 0f) remaining.y = 0f;
                                continue;
                            }
                            offset += n * depth;
                            float into = Vector3.Dot(remaining, n);
                            if (into < 0f) remaining -= n * into;
                        }
                    }
                    if (!pushed) break;
                }
            }
            while (remaining.sqrMagnitude > 1E-12f && ++steps < 400);
            return offset;
        }

        // ---------------- simulation ----------------

        private static void Step(float dt)
        {
            // Each step moves the bodies and then sends only OnTriggerEnter and OnTriggerExit.
            // Unlike Unity, this stub sends no OnTriggerStay and no OnCollisionEnter,
            // OnCollisionStay or OnCollisionExit messages.
            if (dt > 0f) MoveBodies(dt);
            UpdateTriggers();
        }

        private static void MoveBodies(float dt)
        {
            if (bodies.Count == 0) return;
            Dictionary<Rigidbody, List<Collider>> owned = new Dictionary<Rigidbody, List<Collider>>();
            foreach (Collider c in colliders)
            {
                if (!Usable(c) || c.isTrigger) continue;
                Rigidbody rb = c.attachedRigidbody;
                if (rb is null) continue;
                if (!owned.TryGetValue(rb, out List<Collider> list)) owned[rb] = list = new List<Collider>();
                list.Add(c);
            }

            foreach (Rigidbody rb in bodies.ToArray())
            {
                if (rb.destroyed || rb.gameObject is null || !rb.gameObject.activeInHierarchy) continue;
                if (rb.isKinematic) continue;
                MoveBody(rb, owned.TryGetValue(rb, out List<Collider> own) ? own : null, dt);
            }
        }

        private static void MoveBody(Rigidbody rb, List<Collider> own, float dt)
        {
            // Gravity is added to every non-kinematic body, and no mass, useGravity flag or linear
            // drag is read. In Unity, useGravity can turn gravity off and drag slows the body.
            Vector3 v = rb.velocity + Physics.gravity * dt;
            Vector3 w = rb.angularVelocity * Mathf.Clamp01(1f - AngularDrag * dt);

            Transform t = rb.transform;
            Vector3 motion = v * dt;
            List<Contact> contacts = new List<Contact>();
            Vector3 moved = motion;
            if (own != null && own.Count > 0)
            {
                Shape[] movers = own.Select(c => c.WorldShape().AsRounded()).ToArray();
                // Every other collider, including another body's collider, is treated as fixed.
                // Only this body is pushed out and loses velocity, and the body it strikes is
                // neither moved nor sped up. In Unity, both bodies respond according to their
                // masses.
                moved = MoveShapes(movers, motion, c => !c.isTrigger && !ReferenceEquals(c.attachedRigidbody, rb) && !c.transform.IsChildOf(t), contacts);
            }
            t.position += moved;

            bool grounded = false;
            foreach (Contact contact in contacts)
            {
                Vector3 n = contact.normal;
                if (n.y > GroundNormalY) grounded = true;
                float vn = Vector3.Dot(v, n);
                if (vn >= 0f) continue;
                v -= n * vn;
                Vector3 vt = v - n * Vector3.Dot(v, n);
                float speed = vt.magnitude, reduce = Friction * -vn;
                v -= speed > reduce ? vt / speed * reduce : vt;
                w *= 0.8f;
            }
            if (grounded && v.sqrMagnitude < 0.0025f) v = Vector3.zero;
            if (grounded && w.sqrMagnitude < 0.25f) w = Vector3.zero;

            // Here angular velocity only decays, because contacts and friction never add spin, and
            // the rotation is applied without a collision check. In Unity, contacts can set a body
            // turning, so a ball rolls, and rotation is resolved against other colliders.
            float angle = w.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 1E-05f) t.rotation = Quaternion.AngleAxis(angle, w) * t.rotation;
            rb.velocity = v;
            rb.angularVelocity = w;
        }

        // ---------------- triggers ----------------

        private static void UpdateTriggers()
        {
            Collider[] live = colliders.Where(Usable).ToArray();
            int count = live.Length;
            List<int> triggers = new List<int>();
            for (int i = 0; i < count; i++)
            {
                if (live[i].isTrigger) triggers.Add(i);
            }
            List<(Collider, Collider)> current = new List<(Collider, Collider)>();
            HashSet<(Collider, Collider)> currentSet = new HashSet<(Collider, Collider)>();
            if (triggers.Count > 0)
            {
                Shape?[] shapes = new Shape?[count];
                Rigidbody[] rbs = new Rigidbody[count];
                bool[] moving = new bool[count];
                for (int i = 0; i < count; i++)
                {
                    rbs[i] = live[i].attachedRigidbody;
                    moving[i] = !(rbs[i] is null) || live[i] is CharacterController;
                }
                Shape ShapeOf(int i) => shapes[i] ??= live[i].WorldShape();

                // Unity's rule: at least one of the two is a trigger and at least one moves (a Rigidbody, kinematic
                // or not, or a CharacterController); colliders of the same Rigidbody never pair.
                foreach (int i in triggers)
                {
                    for (int j = 0; j < count; j++)
                    {
                        if (j == i || (live[j].isTrigger && j < i)) continue;
                        if (!moving[i] && !moving[j]) continue;
                        if (!(rbs[i] is null) && ReferenceEquals(rbs[i], rbs[j])) continue;
                        Shape si = ShapeOf(i), sj = ShapeOf(j);
                        if (!Geometry.BoundsOverlap(si.Bounds, sj.Bounds) || !Geometry.Overlap(si, sj)) continue;
                        (Collider, Collider) key = live[i].GetInstanceID() < live[j].GetInstanceID() ? (live[i], live[j]) : (live[j], live[i]);
                        if (currentSet.Add(key)) current.Add(key);
                    }
                }
            }

            foreach ((Collider a, Collider b) pair in pairs.ToArray())
            {
                if (currentSet.Contains(pair)) continue;
                pairs.Remove(pair);
                pairSet.Remove(pair);
                // A pair whose collider was disabled, deactivated or destroyed is dropped without a message.
                if (!Usable(pair.a) || !Usable(pair.b)) continue;
                Send(pair.a, pair.b, "OnTriggerExit");
                Send(pair.b, pair.a, "OnTriggerExit");
            }

            foreach ((Collider a, Collider b) pair in current)
            {
                if (!pairSet.Add(pair)) continue;
                pairs.Add(pair);
                if (!Usable(pair.a) || !Usable(pair.b)) continue;
                Send(pair.a, pair.b, "OnTriggerEnter");
                Send(pair.b, pair.a, "OnTriggerEnter");
            }
        }

        /// <summary>Sends the message to the collider's object and, when it differs, to its Rigidbody's object.</summary>
        private static void Send(Collider self, Collider other, string message)
        {
            GameObject go = self.gameObject;
            if (!Object.IsAlive(go) || !go.activeInHierarchy) return;
            object[] args = { other };
            Engine.SendMessage(go, message, args);
            Rigidbody rb = self.attachedRigidbody;
            if (!(rb is null) && !ReferenceEquals(rb.gameObject, go) && Object.IsAlive(rb.gameObject) && rb.gameObject.activeInHierarchy)
            {
                Engine.SendMessage(rb.gameObject, message, args);
            }
        }
    }
}
