// Stand-in for UnityEngine.CharacterController and CollisionFlags: an upright capsule that Move sweeps
// against the solid colliders outside its own hierarchy, stopping at contacts and sliding along them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public sealed class CharacterController : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public float skinWidth = 0.08f;
        public float stepOffset = 0.3f;
        public float slopeLimit = 45f;

        [NonSerialized] private bool grounded;
        [NonSerialized] private CollisionFlags flags;
        [NonSerialized] private Vector3 lastVelocity;

        /// <summary>Whether the last Move was blocked from below by a surface facing up (normal.y above 0.7).</summary>
        public bool isGrounded => grounded;

        public CollisionFlags collisionFlags => flags;

        /// <summary>The displacement of the last Move divided by the frame time.</summary>
        public Vector3 velocity => lastVelocity;

        /// <summary>Moves by the motion, stopping at solid colliders and sliding along them; returns where it was touched.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!isActiveAndEnabled || destroyed)
            {
                return CollisionFlags.None;
            }
            Transform self = transform;
            List<PhysicsWorld.Contact> contacts = new List<PhysicsWorld.Contact>();
            Vector3 moved = PhysicsWorld.MoveShapes(new[] { WorldShape() }, motion, c => !c.isTrigger && !c.transform.IsChildOf(self), contacts, true);
            self.position += moved;

            CollisionFlags result = CollisionFlags.None;
            foreach (PhysicsWorld.Contact contact in contacts)
            {
                if (contact.normal.y > 0.7f) result |= CollisionFlags.Below;
                else if (contact.normal.y < -0.7f) result |= CollisionFlags.Above;
                else result |= CollisionFlags.Sides;
            }
            flags = result;
            grounded = (result & CollisionFlags.Below) != 0;
            float dt = Time.deltaTime;
            lastVelocity = dt > 0f ? moved / dt : Vector3.zero;
            return result;
        }

        internal override Shape WorldShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            float r = Mathf.Abs(radius) * MaxAbs(s.x, s.z);
            float halfSegment = Mathf.Max(0f, Mathf.Abs(height * s.y) * 0.5f - r);
            Vector3 c = t.TransformPoint(center);
            return Shape.Rounded(c - Vector3.up * halfSegment, c + Vector3.up * halfSegment, r);
        }
    }
}
