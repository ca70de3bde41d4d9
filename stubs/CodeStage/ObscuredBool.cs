// Stand-in for the Anti-Cheat Toolkit's ObscuredBool (CodeStage.AntiCheat.ObscuredTypes): holds the plain
// value; logic and comparisons go through the implicit conversion to bool.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    [JsonConverter(typeof(ObscuredJsonConverter))]
    public struct ObscuredBool
    {
        private bool value;

        private ObscuredBool(bool value)
        {
            this.value = value;
        }

        public bool Value => value;

        public static implicit operator ObscuredBool(bool value) => new ObscuredBool(value);
        public static implicit operator bool(ObscuredBool obscured) => obscured.value;

        public override string ToString() => value.ToString();
    }
}
