// Stand-in for UnityEngine.Rigidbody and its enums (ForceMode, RigidbodyConstraints,
// CollisionDetectionMode, RigidbodyInterpolation). Non-kinematic bodies are moved by the physics
// world (Physics.cs) on every Engine.PhysicsStep.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezePosition = 14,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public sealed class Rigidbody : Component
    {
        /// <summary>Metres per second; runtime state, so a clone starts at rest.</summary>
        [NonSerialized] public Vector3 velocity;

        /// <summary>Radians per second around each world axis; runtime state, so a clone starts at rest.</summary>
        [NonSerialized] public Vector3 angularVelocity;

        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public RigidbodyConstraints constraints = RigidbodyConstraints.None;
        public CollisionDetectionMode collisionDetectionMode = CollisionDetectionMode.Discrete;
        public RigidbodyInterpolation interpolation = RigidbodyInterpolation.None;

        [NonSerialized] internal Vector3 pendingForce;
        [NonSerialized] internal Vector3 pendingAcceleration;
        [NonSerialized] internal Vector3 pendingVelocityChange;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        /// <summary>Adds a force that takes effect at the next physics step, as in the engine.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    pendingForce += force;
                    break;
                case ForceMode.Acceleration:
                    pendingAcceleration += force;
                    break;
                case ForceMode.Impulse:
                    pendingVelocityChange += mass > 0f ? force / mass : force;
                    break;
                case ForceMode.VelocityChange:
                    pendingVelocityChange += force;
                    break;
            }
        }

        private void OnEnable() => PhysicsWorld.Add(this);

        private void OnDisable() => PhysicsWorld.Remove(this);
    }
}
