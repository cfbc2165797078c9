// Stand-in for UnityEngine.Collider, BoxCollider, SphereCollider and CapsuleCollider: shapes placed in
// world space from their Transform (position, rotation, lossyScale). Enabled colliders on active
// objects are registered with the physics world (Physics.cs) and found by every query.
namespace UnityEngine
{
    /// <summary>A collider. It is a Behaviour here so that enabling, activation and Destroy keep the physics registry right.</summary>
    public abstract class Collider : Behaviour
    {
        public bool isTrigger;

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; !(t is null); t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (!(rb is null)) return rb;
                }
                return null;
            }
        }

        /// <summary>The point on the collider nearest to the position; the position itself when it is inside.</summary>
        public Vector3 ClosestPoint(Vector3 position) => WorldShape().ClosestPoint(position);

        internal abstract Shape WorldShape();

        private void OnEnable() => PhysicsWorld.Add(this);

        private void OnDisable() => PhysicsWorld.Remove(this);

        internal static float MaxAbs(float x, float y) => Mathf.Max(Mathf.Abs(x), Mathf.Abs(y));
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Shape WorldShape()
        {
            Transform t = transform;
            Vector3 half = Vector3.Scale(size, t.lossyScale) * 0.5f;
            return Shape.Box(t.TransformPoint(center), t.rotation, half);
        }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override Shape WorldShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            float r = Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            Vector3 c = t.TransformPoint(center);
            return Shape.Rounded(c, c, r);
        }
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;

        /// <summary>The local axis of the capsule: 0 X, 1 Y, 2 Z.</summary>
        public int direction = 1;

        internal override Shape WorldShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            int axis = Mathf.Clamp(direction, 0, 2);
            float along = Mathf.Abs(s[axis]);
            float across = MaxAbs(s[(axis + 1) % 3], s[(axis + 2) % 3]);
            float r = Mathf.Abs(radius) * across;
            float halfSegment = Mathf.Max(0f, Mathf.Abs(height) * along * 0.5f - r);
            Vector3 c = t.TransformPoint(center);
            Vector3 dir = t.rotation * Shape.Axis(axis);
            return Shape.Rounded(c - dir * halfSegment, c + dir * halfSegment, r);
        }
    }
}
