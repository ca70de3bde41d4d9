// Stand-in for the engine's Vector4 (UnityEngine): a 4D vector of floats, computed for real.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector4
    {
        /// <summary>
        /// These components are internal here, unlike Unity, where x, y, z and w are public fields.
        /// </summary>
        internal float x;
        internal float y;
        internal float z;
        internal float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Vector4 operator *(Vector4 a, float d) => new Vector4(a.x * d, a.y * d, a.z * d, a.w * d);
        public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);

        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0f);

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w);
    }
}
