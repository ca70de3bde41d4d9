// Stand-in for the engine's Bounds (UnityEngine): an axis-aligned box, computed for real.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        Vector3 m_Center;
        Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public Vector3 extents => m_Extents;
        public Vector3 min => m_Center - m_Extents;
        public Vector3 max => m_Center + m_Extents;

        void SetMinMax(Vector3 mn, Vector3 mx)
        {
            m_Extents = (mx - mn) * 0.5f;
            m_Center = mn + m_Extents;
        }

        /// <summary>
        /// Internal in this stub; Unity makes Encapsulate(Vector3) public.
        /// </summary>
        internal void Encapsulate(Vector3 point)
        {
            Vector3 mn = min, mx = max;
            SetMinMax(new Vector3(Math.Min(mn.x, point.x), Math.Min(mn.y, point.y), Math.Min(mn.z, point.z)),
                      new Vector3(Math.Max(mx.x, point.x), Math.Max(mx.y, point.y), Math.Max(mx.z, point.z)));
        }

        public void Encapsulate(Bounds b)
        {
            Encapsulate(b.m_Center - b.m_Extents);
            Encapsulate(b.m_Center + b.m_Extents);
        }

        public bool Contains(Vector3 p)
        {
            Vector3 mn = min, mx = max;
            return p.x >= mn.x && p.x <= mx.x && p.y >= mn.y && p.y <= mx.y && p.z >= mn.z && p.z <= mx.z;
        }

        public bool Intersects(Bounds b)
        {
            Vector3 mn = min, mx = max, bmn = b.min, bmx = b.max;
            return mn.x <= bmx.x && mx.x >= bmn.x && mn.y <= bmx.y && mx.y >= bmn.y && mn.z <= bmx.z && mx.z >= bmn.z;
        }

        // Slab test: true when the ray meets the box at a distance of zero or more.
        public bool IntersectRay(Ray ray)
        {
            Vector3 o = ray.origin, d = ray.direction, mn = min, mx = max;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = i == 0 ? mn.x : i == 1 ? mn.y : mn.z;
                float hi = i == 0 ? mx.x : i == 1 ? mx.y : mx.z;
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            return tmax >= 0f;
        }
    }
}
