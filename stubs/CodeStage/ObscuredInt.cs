// Stand-in for the Anti-Cheat Toolkit's ObscuredInt (CodeStage.AntiCheat.ObscuredTypes): holds the plain
// value; arithmetic and comparisons go through the implicit conversion to int.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    [JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredInt
    {
        private int value;

        public ObscuredInt(int value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
        public static implicit operator int(ObscuredInt obscured) => obscured.value;

        public static ObscuredInt operator ++(ObscuredInt obscured) => new ObscuredInt(obscured.value + 1);
        public static ObscuredInt operator --(ObscuredInt obscured) => new ObscuredInt(obscured.value - 1);

        public override string ToString() => value.ToString();
        public string ToString(string format) => value.ToString(format);
    }
}
