// Stand-in for UnityEngine.Rigidbody and CollisionDetectionMode. Non-kinematic bodies fall under gravity
// and are moved by the physics world (Physics.cs) on every Engine.PhysicsStep.
using System;

namespace UnityEngine
{
    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    public sealed class Rigidbody : Component
    {
        /// <summary>Metres per second; runtime state, so a clone starts at rest.</summary>
        [NonSerialized] public Vector3 velocity;

        /// <summary>Radians per second around each world axis; runtime state, so a clone starts at rest.</summary>
        [NonSerialized] public Vector3 angularVelocity;

        public bool isKinematic;
        public CollisionDetectionMode collisionDetectionMode = CollisionDetectionMode.Discrete;

        private void OnEnable() => PhysicsWorld.Add(this);

        private void OnDisable() => PhysicsWorld.Remove(this);
    }
}
