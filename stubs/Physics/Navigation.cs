// Stand-in for UnityEngine.AI (NavMeshAgent, NavMesh, NavMeshHit, NavMeshPath, NavMeshPathStatus) for
// open ground: the walkable surface is the top of the solid scene colliders that belong to no
// character or body, found with downward rays; agents walk straight to their destination.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public sealed class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        internal void Set(NavMeshPathStatus newStatus)
        {
            status = newStatus;
        }
    }

    public static class NavMesh
    {
        /// <summary>Host: the layers the NavMesh is baked on (the bake settings); their top surfaces are open ground.</summary>
        public static int WalkableLayers = ~0;

        public const int AllAreas = -1;

        /// <summary>
        /// The walkable ground point nearest to the source within maxDistance, found with a downward ray
        /// from maxDistance above it; false (and an infinite position) when there is none.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit
            {
                position = Vector3.positiveInfinity,
                normal = Vector3.zero,
                distance = float.PositiveInfinity,
                hit = false,
            };
            if (!(maxDistance >= 0f)) return false;
            List<RaycastHit> hits = new List<RaycastHit>();
            Ground.CastDown(sourcePosition + Vector3.up * maxDistance, maxDistance * 2f, null, hits);
            float best = float.PositiveInfinity;
            foreach (RaycastHit h in hits)
            {
                float d = Vector3.Distance(h.point, sourcePosition);
                if (d > maxDistance || d >= best) continue;
                best = d;
                hit = new NavMeshHit { position = h.point, normal = h.normal, distance = d, hit = true };
            }
            return hit.hit;
        }

        /// <summary>A straight path from source to target: complete when the target has ground under it, else invalid.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (!Ground.Below(targetPosition, Ground.SearchAbove, Ground.SearchBelow, null, out _))
            {
                path.Set(NavMeshPathStatus.PathInvalid);
                return false;
            }
            path.Set(NavMeshPathStatus.PathComplete);
            return true;
        }
    }

    /// <summary>Finding the walkable ground: tops of solid colliders that belong to no character or moving body.</summary>
    internal static class Ground
    {
        internal const float SearchAbove = 0.5f;
        internal const float SearchBelow = 2.5f;
        internal const float WalkableNormalY = 0.5f;

        /// <summary>Whether the collider is part of the static level (what a baked NavMesh is made from).</summary>
        internal static bool IsLevel(Collider c)
        {
            if (c.isTrigger || c is CharacterController || !(c.attachedRigidbody is null)) return false;
            for (Transform t = c.transform; !(t is null); t = t.parent)
            {
                GameObject go = t.gameObject;
                if (!(go.GetComponent<CharacterController>() is null) || !(go.GetComponent<NavMeshAgent>() is null)) return false;
            }
            return true;
        }

        internal static void CastDown(Vector3 from, float length, Transform exclude, List<RaycastHit> hits)
        {
            PhysicsWorld.CastAll(from, Vector3.down, 0f, length, ~0, QueryTriggerInteraction.Ignore,
                c => IsLevel(c) && ((1 << c.gameObject.layer) & NavMesh.WalkableLayers) != 0 && (exclude is null || !c.transform.IsChildOf(exclude)), hits);
            hits.RemoveAll(h => h.normal.y < WalkableNormalY);
        }

        /// <summary>The highest walkable point under p, searching from above over above + below metres.</summary>
        internal static bool Below(Vector3 p, float above, float below, Transform exclude, out Vector3 ground)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            CastDown(p + Vector3.up * above, above + below, exclude, hits);
            ground = p;
            float best = float.PositiveInfinity;
            foreach (RaycastHit h in hits)
            {
                if (h.distance < best)
                {
                    best = h.distance;
                    ground = h.point;
                }
            }
            return best < float.PositiveInfinity;
        }
    }

    /// <summary>
    /// Walks straight over open ground toward its destination at its speed, following the ground height, never
    /// leaving the ground and sliding along level colliders taller than a step.
    /// </summary>
    public sealed class NavMeshAgent : Behaviour
    {
        private const float StepHeight = 0.4f;
        private const float ArriveDistance = 0.01f;

        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        public float radius = 0.5f;
        public float height = 2f;
        public bool updateRotation = true;

        [NonSerialized] private bool stopped;
        [NonSerialized] private bool havePath;
        [NonSerialized] private bool haveTarget;
        [NonSerialized] private Vector3 target;
        [NonSerialized] private NavMeshPathStatus status = NavMeshPathStatus.PathComplete;
        [NonSerialized] private Vector3 currentVelocity;
        [NonSerialized] private Vector3 wantedVelocity;
        [NonSerialized] private Vector3? velocityOverride;

        public bool isStopped
        {
            get => stopped;
            set => stopped = value;
        }

        /// <summary>The last destination, on the ground under the point given; the agent's position after ResetPath.</summary>
        public Vector3 destination => haveTarget ? target : transform.position;

        public bool hasPath => havePath;

        /// <summary>Paths are computed at once, so never pending.</summary>
        public bool pathPending => false;

        public NavMeshPathStatus pathStatus => status;

        /// <summary>True while the agent is enabled on an active object.</summary>
        public bool isOnNavMesh => isActiveAndEnabled && !destroyed;

        /// <summary>The horizontal straight distance to the destination while there is a path, else 0.</summary>
        public float remainingDistance => havePath ? Flat(target - transform.position).magnitude : 0f;

        /// <summary>The real velocity of the last frame; setting it moves the agent with that velocity on its next update.</summary>
        public Vector3 velocity
        {
            get => currentVelocity;
            set
            {
                currentVelocity = value;
                velocityOverride = value;
            }
        }

        /// <summary>The velocity the agent wants toward its destination.</summary>
        public Vector3 desiredVelocity => wantedVelocity;

        /// <summary>Sets the destination, projected onto the ground under it; false when the agent is not on the NavMesh.</summary>
        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            if (Ground.Below(target, Ground.SearchAbove, Ground.SearchBelow, null, out Vector3 ground))
            {
                this.target = ground;
                status = NavMeshPathStatus.PathComplete;
            }
            else
            {
                this.target = target;
                status = NavMeshPathStatus.PathPartial;
            }
            havePath = true;
            haveTarget = true;
            return true;
        }

        public void ResetPath()
        {
            havePath = false;
            haveTarget = false;
            wantedVelocity = Vector3.zero;
        }

        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        private void Update()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            Transform t = transform;
            Vector3 position = t.position;

            Vector3 want = Vector3.zero;
            float travel = float.PositiveInfinity;
            if (havePath)
            {
                Vector3 to = Flat(target - position);
                float distance = to.magnitude;
                if (distance <= stoppingDistance + ArriveDistance)
                {
                    // Arrived: the path is done with, as the game's "deliberate hold" checks expect.
                    // The tolerance counts an agent that stopped at the stopping distance as arrived.
                    havePath = false;
                }
                else if (!stopped)
                {
                    want = to / distance * speed;
                    travel = distance - stoppingDistance;
                }
            }
            wantedVelocity = want;

            Vector3 move = velocityOverride ?? want;
            velocityOverride = null;
            if (stopped) move = Vector3.zero;
            Vector3 step = Flat(move) * dt;
            if (step.magnitude > travel) step = step.normalized * travel;

            Vector3 next = Walk(position, step);
            t.position = next;
            currentVelocity = (next - position) / dt;

            Vector3 facing = Flat(currentVelocity);
            if (updateRotation && facing.sqrMagnitude > 1E-06f)
            {
                t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(facing), angularSpeed * dt);
            }
        }

        /// <summary>Moves the feet by the horizontal step, sliding along the level and staying on the ground.</summary>
        private Vector3 Walk(Vector3 feet, Vector3 step)
        {
            Transform self = transform;
            Vector3 next = feet + step;
            if (step.sqrMagnitude > 1E-12f)
            {
                float r = Mathf.Max(0.01f, radius);
                float bottom = StepHeight + r;
                float top = Mathf.Max(bottom, height - r);
                Shape body = Shape.Rounded(feet + Vector3.up * bottom, feet + Vector3.up * top, r);
                Vector3 moved = PhysicsWorld.MoveShapes(new[] { body }, step, c => Ground.IsLevel(c) && !c.transform.IsChildOf(self), null);
                next = feet + Flat(moved);
            }
            if (Ground.Below(next, StepHeight, height, self, out Vector3 ground)) return ground;
            // No ground there: the agent stays where it is, on the ground if it has any.
            return Ground.Below(feet, StepHeight, height, self, out ground) ? ground : feet;
        }
    }
}
