// Stand-in for UnityEngine.Camera: keeps its settings and does real world/screen/viewport conversion
// (orthographic and perspective) from its transform and Screen.width/height (or its target texture's size). Draws nothing.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float _aspect = -1f; // < 0: follows the pixel size

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }

        // The first enabled camera on an active object tagged "MainCamera", as in Unity.
        public static Camera main
        {
            get
            {
                GameObject[] tagged = GameObject.FindGameObjectsWithTag("MainCamera");
                if (tagged == null) return null;
                for (int i = 0; i < tagged.Length; i++)
                {
                    if (tagged[i] == null || !tagged[i].activeInHierarchy) continue;
                    Camera cam = tagged[i].GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public float aspect
        {
            get { return _aspect >= 0f ? _aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { _aspect = value; }
        }

        // Renders nothing: there is no screen here.
        public void Render() { }

        // Viewport (0..1, z = distance along the view) <-> camera-local space (x right, y up, z forward).
        private Vector3 ViewportToLocal(Vector3 v)
        {
            float halfHeight = orthographic ? orthographicSize : v.z * MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * aspect;
            return new Vector3((v.x * 2f - 1f) * halfWidth, (v.y * 2f - 1f) * halfHeight, v.z);
        }

        private Vector3 LocalToViewport(Vector3 l)
        {
            float halfHeight = orthographic ? orthographicSize : l.z * MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (halfHeight == 0f) return new Vector3(0.5f, 0.5f, l.z);
            float halfWidth = halfHeight * aspect;
            return new Vector3((l.x / halfWidth + 1f) * 0.5f, (l.y / halfHeight + 1f) * 0.5f, l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            return t.position + t.rotation * ViewportToLocal(position);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            return LocalToViewport(Quaternion.Inverse(t.rotation) * (position - t.position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }
    }
}
