// Stand-in for UnityEngine.CharacterController: an upright capsule that Move sweeps
// against the solid colliders outside its own hierarchy, stopping at contacts and sliding along them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class CharacterController : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;

        [NonSerialized] private bool grounded;
        [NonSerialized] private Vector3 lastVelocity;

        /// <summary>Whether the last Move was blocked from below by a surface facing up (normal.y above 0.7).</summary>
        public bool isGrounded => grounded;

        /// <summary>The displacement of the last Move divided by the frame time.</summary>
        public Vector3 velocity => lastVelocity;

        /// <summary>Moves by the motion, stopping at solid colliders and sliding along them.</summary>
        public void Move(Vector3 motion)
        {
            if (!isActiveAndEnabled || destroyed) return;
            Transform self = transform;
            List<PhysicsWorld.Contact> contacts = new List<PhysicsWorld.Contact>();
            Vector3 moved = PhysicsWorld.MoveShapes(new[] { WorldShape() }, motion, c => !c.isTrigger && !c.transform.IsChildOf(self), contacts, true);
            self.position += moved;
            grounded = contacts.Exists(contact => contact.normal.y > 0.7f);
            float dt = Time.deltaTime;
            lastVelocity = dt > 0f ? moved / dt : Vector3.zero;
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
