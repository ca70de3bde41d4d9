// Stand-in for the engine's Ray and Plane (UnityEngine): a half-line and a plane, computed for real.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        internal Vector3 origin => m_Origin;
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
    }

    // Points p on the plane satisfy Dot(normal, p) + distance = 0.
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        internal Plane(Vector3 normal, float distance) { m_Normal = normal; m_Distance = distance; }

        internal Vector3 normal => m_Normal;
        internal float GetDistanceToPoint(Vector3 p) => Vector3.Dot(m_Normal, p) + m_Distance;

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Math.Abs(vdot) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }
}
