// Stand-in for UnityEngine.Camera and Gizmos: a perspective camera whose rays and screen/world
// conversions are computed from its Transform, its vertical field of view and the screen's aspect
// (Screen.width / Screen.height). Nothing is drawn; Gizmos only keep their color.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;

        /// <summary>Distance of the near plane, where rays start.</summary>
        public float nearClipPlane { get; set; } = 0.3f;

        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main => Engine.FindObjects(typeof(Camera), false)
            .OfType<Camera>()
            .FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));

        /// <summary>A ray from the near plane through the viewport point (0..1 on both axes; z is ignored).</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 local = ViewDirection(position.x, position.y);
            Transform t = transform;
            Vector3 origin = t.position + t.rotation * (local * nearClipPlane);
            return new Ray(origin, t.rotation * local);
        }

        /// <summary>A ray from the near plane through the screen point in pixels (z is ignored).</summary>
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewport(position));

        // The world point at the viewport point, position.z units along the view axis.
        private Vector3 ViewportToWorld(Vector3 position)
        {
            Transform t = transform;
            return t.position + t.rotation * (ViewDirection(position.x, position.y) * position.z);
        }

        /// <summary>The world point at the screen point (pixels), position.z units along the view axis.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorld(ScreenToViewport(position));

        // Camera-space direction through a viewport point, scaled so that its z is 1.
        private Vector3 ViewDirection(float viewportX, float viewportY)
        {
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((viewportX * 2f - 1f) * tanHalf * aspect, (viewportY * 2f - 1f) * tanHalf, 1f);
        }

        private static Vector3 ScreenToViewport(Vector3 position)
        {
            float w = Mathf.Max(1, Screen.width);
            float h = Mathf.Max(1, Screen.height);
            return new Vector3(position.x / w, position.y / h, position.z);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }
}
