// Stand-in for the engine's Camera, GeometryUtility and RectTransformUtility (UnityEngine): a camera
// holds its settings and computes its real projection, view frustum and screen projection from its
// transform; rendering draws nothing (the screen shows the camera's background colour).
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        Matrix4x4? customProjection;

        // The colour the blank screen was last cleared to by a camera that rendered.
        internal static Color screenColor = Color.clear;

        public float fieldOfView { get; set; } = 60f;
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; }
        internal float nearClipPlane = 0.3f;
        internal float farClipPlane = 1000f;

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in (Camera[])Object.FindObjectsOfType(typeof(Camera)))
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Rect pixelRect => targetTexture != null
            ? new Rect(0f, 0f, targetTexture.width, targetTexture.height)
            : new Rect(0f, 0f, Screen.width, Screen.height);

        public float aspect
        {
            get
            {
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => customProjection = value;
        }

        public void ResetProjectionMatrix() { customProjection = null; }

        public void Render() { screenColor = backgroundColor; }

        // World to camera space: the camera looks down its -Z in camera space (OpenGL convention).
        internal Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 flip = Matrix4x4.identity;
                flip.m22 = -1f;
                return flip * Matrix4x4.Inverse(Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one));
            }
        }

        internal Vector3 WorldToScreenPoint(Vector3 position)
        {
            Matrix4x4 vp = projectionMatrix * worldToCameraMatrix;
            Vector3 cam = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector3 ndc = vp.MultiplyPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + (ndc.x + 1f) * 0.5f * r.width, r.y + (ndc.y + 1f) * 0.5f * r.height, -cam.z);
        }
    }

    public static class GeometryUtility
    {
        // The six planes of the camera's view frustum (left, right, bottom, top, near, far), normals inward.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            return new[]
            {
                MakePlane(r3 + r0), MakePlane(r3 + r0 * -1f),
                MakePlane(r3 + r1), MakePlane(r3 + r1 * -1f),
                MakePlane(r3 + r2), MakePlane(r3 + r2 * -1f)
            };
        }

        static Plane MakePlane(Vector4 p)
        {
            Vector3 n = new Vector3(p.x, p.y, p.z);
            float len = n.magnitude;
            return len > 0f ? new Plane(n / len, p.w / len) : new Plane(Vector3.up, 0f);
        }

        // False when the box lies wholly outside one of the planes.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (p.GetDistanceToPoint(c) + r < 0f) return false;
            }
            return true;
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}
