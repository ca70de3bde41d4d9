// Stand-in for the engine's AnimationCurve, Keyframe and WrapMode (UnityEngine): keyed curves evaluated
// with cubic Hermite interpolation between keys, clamped before the first and after the last key.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        ClampForever = 8
    }

    [Serializable]
    public struct Keyframe
    {
        public float time { get; internal set; }
        internal float value;
        internal float inTangent;
        internal float outTangent;

        internal Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
            this.time = time;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }

        public Keyframe[] keys => m_Keys.ToArray();

        public int length => m_Keys.Count;

        /// <summary>
        /// Both wrap modes are stored, but Evaluate never reads them and always clamps to the first
        /// and last key values. Unity's Evaluate honours these modes, for example repeating the
        /// curve for Loop.
        /// </summary>
        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        // Adds a key with smooth tangents (the slope through its neighbours); returns its index,
        // or -1 when a key already sits at that time.
        public int AddKey(float time, float value)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < time) i++;
            if (i < m_Keys.Count && m_Keys[i].time == time) return -1;
            m_Keys.Insert(i, new Keyframe(time, value, 0f, 0f));
            for (int k = Math.Max(0, i - 1); k <= Math.Min(m_Keys.Count - 1, i + 1); k++) SmoothTangent(k);
            return i;
        }

        void SmoothTangent(int k)
        {
            Keyframe key = m_Keys[k];
            float slope = 0f;
            if (k > 0 && k < m_Keys.Count - 1)
            {
                Keyframe a = m_Keys[k - 1], b = m_Keys[k + 1];
                slope = (b.value - a.value) / (b.time - a.time);
            }
            key.inTangent = slope;
            key.outTangent = slope;
            m_Keys[k] = key;
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1 || time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f, h10 = t3 - 2f * t2 + t, h01 = -2f * t3 + 3f * t2, h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
