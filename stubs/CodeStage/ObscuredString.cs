// Stand-in for the Anti-Cheat Toolkit's ObscuredString (CodeStage.AntiCheat.ObscuredTypes): a class holding
// the plain string; converts both ways and compares by value.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    [JsonConverter(typeof(ObscuredJsonConverter))]
    public sealed class ObscuredString
    {
        /// <summary>
        /// Kept as readable text in memory, whereas the toolkit's ObscuredString stores its value
        /// encrypted with a key and decrypts it when read.
        /// </summary>
        private string value;

        private ObscuredString(string value)
        {
            this.value = value;
        }

        public static implicit operator ObscuredString(string value) => value == null ? null : new ObscuredString(value);
        public static implicit operator string(ObscuredString obscured) => ReferenceEquals(obscured, null) ? null : obscured.value;

        public static bool operator ==(ObscuredString a, ObscuredString b) => string.Equals((string)a, (string)b);
        public static bool operator !=(ObscuredString a, ObscuredString b) => !string.Equals((string)a, (string)b);

        public override bool Equals(object obj)
        {
            if (obj is ObscuredString other) return value == other.value;
            if (obj is string text) return value == text;
            return false;
        }

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value;
    }
}
