// Stand-in for the Cinemachine package: virtual cameras with a lens and a priority, the third-person
// follow body, Perlin noise settings (kept, no shake) and the brain. Every LateUpdate the brain places
// the virtual cameras (third-person follow behind the Follow target, an optional look at LookAt),
// picks the live one (enabled, active, highest Priority, most recently enabled on a tie) and copies its
// pose and field of view into the brain's Camera, so the game's screen-centre rays follow it.
using System;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        int Priority { get; set; }
        GameObject VirtualCameraGameObject { get; }
        Transform Follow { get; set; }
        Transform LookAt { get; set; }
    }

    [Serializable]
    public struct LensSettings
    {
        /// <summary>Vertical field of view in degrees.</summary>
        public float FieldOfView;

        public LensSettings(float fieldOfView)
        {
            FieldOfView = fieldOfView;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        private static int enableCounter;

        public int m_Priority = 10;

        /// <summary>Order of the last OnEnable among all virtual cameras: the newest wins a priority tie.</summary>
        [NonSerialized] internal int enableOrder;

        public int Priority
        {
            get => m_Priority;
            set => m_Priority = value;
        }

        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;

        public abstract Transform Follow { get; set; }

        public abstract Transform LookAt { get; set; }

        internal abstract float FieldOfView { get; }

        /// <summary>Moves this camera's own transform to where its pipeline puts it this frame.</summary>
        internal abstract void Place();

        private void OnEnable()
        {
            enableOrder = ++enableCounter;
        }
    }

    public sealed class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_Follow;
        public Transform m_LookAt;
        public LensSettings m_Lens = new LensSettings(40f);

        public override Transform Follow
        {
            get => m_Follow;
            set => m_Follow = value;
        }

        public override Transform LookAt
        {
            get => m_LookAt;
            set => m_LookAt = value;
        }

        internal override float FieldOfView => m_Lens.FieldOfView;

        /// <summary>The pipeline component of that type: a component on this object (or a child).</summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T found = GetComponent<T>();
            return found != null ? found : GetComponentInChildren<T>(true);
        }

        /// <summary>Host: adds a pipeline component (as a component on this object) and returns it.</summary>
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T existing = GetCinemachineComponent<T>();
            return existing != null ? existing : gameObject.AddComponent<T>();
        }

        internal override void Place()
        {
            Cinemachine3rdPersonFollow body = GetCinemachineComponent<Cinemachine3rdPersonFollow>();
            bool hasBody = body != null && body.enabled;
            if (hasBody && m_Follow != null)
            {
                Quaternion rotation = m_Follow.rotation;
                Vector3 hand = m_Follow.position + rotation * (body.ShoulderOffset + Vector3.up * body.VerticalArmLength);
                transform.SetPositionAndRotation(hand - (rotation * Vector3.forward) * body.CameraDistance, rotation);
            }
            // With Cinemachine3rdPersonFollow the rotation follows the Follow target (Aim "Do nothing");
            // without a Body component the camera turns toward LookAt.
            if (!hasBody && m_LookAt != null)
            {
                Vector3 direction = m_LookAt.position - transform.position;
                if (direction.sqrMagnitude > 1E-10f) transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }
    }

    /// <summary>A stage of a virtual camera's pipeline; here a plain component on the virtual camera's object.</summary>
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }

    public sealed class Cinemachine3rdPersonFollow : CinemachineComponentBase
    {
        /// <summary>Offset of the shoulder pivot from the Follow target, in the target's frame.</summary>
        public Vector3 ShoulderOffset = new Vector3(0.5f, -0.4f, 0f);

        /// <summary>Height of the hand above the shoulder, in the target's frame.</summary>
        public float VerticalArmLength = 0.4f;

        /// <summary>How far behind the hand the camera sits, along the target's forward axis.</summary>
        public float CameraDistance = 2f;
    }

    public sealed class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        /// <summary>Kept only: the camera does not shake.</summary>
        public float m_AmplitudeGain = 1f;

        /// <summary>Kept only: the camera does not shake.</summary>
    }

    public sealed class CinemachineBrain : MonoBehaviour
    {
        /// <summary>The live virtual camera: enabled, on an active object, highest Priority, most recently enabled on a tie.</summary>
        public ICinemachineCamera ActiveVirtualCamera => PickLive();

        private static CinemachineVirtualCameraBase PickLive()
        {
            return Engine.FindObjects(typeof(CinemachineVirtualCameraBase), false)
                .OfType<CinemachineVirtualCameraBase>()
                .Where(v => v.enabled)
                .OrderByDescending(v => v.Priority)
                .ThenByDescending(v => v.enableOrder)
                .FirstOrDefault();
        }

        // Runs after the game's Updates: places every live-able virtual camera, then copies the live one
        // into this object's transform and Camera.
        private void LateUpdate()
        {
            CinemachineVirtualCameraBase[] vcams = Engine.FindObjects(typeof(CinemachineVirtualCameraBase), false)
                .OfType<CinemachineVirtualCameraBase>()
                .Where(v => v.enabled)
                .ToArray();
            foreach (CinemachineVirtualCameraBase vcam in vcams) vcam.Place();

            CinemachineVirtualCameraBase live = PickLive();
            if (live == null) return;
            transform.SetPositionAndRotation(live.transform.position, live.transform.rotation);
            Camera camera = GetComponent<Camera>();
            if (camera != null) camera.fieldOfView = live.FieldOfView;
        }
    }
}
