// Stand-in for the Anti-Cheat Toolkit's ObscuredFloat (CodeStage.AntiCheat.ObscuredTypes): holds the plain
// value; arithmetic and comparisons go through the implicit conversion to float.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    [JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredFloat
    {
        private float value;

        private ObscuredFloat(float value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value);
        public static implicit operator float(ObscuredFloat obscured) => obscured.value;
        public static implicit operator ObscuredFloat(ObscuredInt value) => new ObscuredFloat(value);

        public override string ToString() => value.ToString();
    }
}
