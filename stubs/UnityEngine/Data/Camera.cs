// Stand-in for the Unity engine: Camera, an orthographic view at its transform's position (rotation ignored) that renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // Enabled cameras on active objects, in the order they were enabled.
        static readonly List<Camera> s_enabled = new List<Camera>();

        // Half the view's height in world units.
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                s_enabled.RemoveAll(c => c == null);
                foreach (Camera camera in s_enabled)
                {
                    if (camera.isActiveAndEnabled && camera.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        // The whole screen.
        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        // Width over height of the screen (16:9 when the screen has no size).
        public float aspect
        {
            get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 16f / 9f; }
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            return new Vector3(eye.x + (position.x * 2f - 1f) * orthographicSize * aspect, eye.y + (position.y * 2f - 1f) * orthographicSize, eye.z + position.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            return new Vector3((position.x - eye.x) / (2f * orthographicSize * aspect) + 0.5f, (position.y - eye.y) / (2f * orthographicSize) + 0.5f, position.z - eye.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect rect = pixelRect;
            return ViewportToWorldPoint(new Vector3((position.x - rect.x) / rect.width, (position.y - rect.y) / rect.height, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Rect rect = pixelRect;
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(rect.x + viewport.x * rect.width, rect.y + viewport.y * rect.height, viewport.z);
        }

        void OnEnable()
        {
            if (!s_enabled.Contains(this))
            {
                s_enabled.Add(this);
            }
        }

        void OnDisable()
        {
            s_enabled.Remove(this);
        }
    }
}
