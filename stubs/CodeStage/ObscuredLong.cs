// Stand-in for the Anti-Cheat Toolkit's ObscuredLong (CodeStage.AntiCheat.ObscuredTypes): holds the plain
// value; arithmetic and comparisons go through the implicit conversion to long.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    [JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredLong
    {
        private long value;

        private ObscuredLong(long value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredLong(long value) => new ObscuredLong(value);
        public static implicit operator long(ObscuredLong obscured) => obscured.value;

        public override string ToString() => value.ToString();
    }
}
