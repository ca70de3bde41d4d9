// Stand-in part of the Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): writes and reads each
// obscured type as its plain value, so a field `ObscuredInt gold` is stored as "gold": 5.
using System;
using Newtonsoft.Json;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Converts the five obscured types to and from plain JSON values: WriteJson casts each one to
    /// its plain type and writes that, while ReadJson deserializes the plain type and wraps it. A
    /// JSON null reads as 0 for the number types and false for the bool.
    /// </summary>
    internal sealed class ObscuredJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ObscuredInt) || objectType == typeof(ObscuredLong) || objectType == typeof(ObscuredFloat)
                || objectType == typeof(ObscuredBool) || objectType == typeof(ObscuredString);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            switch (value)
            {
                case ObscuredInt i: writer.WriteValue((int)i); break;
                case ObscuredLong l: writer.WriteValue((long)l); break;
                case ObscuredFloat f: writer.WriteValue((float)f); break;
                case ObscuredBool b: writer.WriteValue((bool)b); break;
                case ObscuredString s: writer.WriteValue((string)s); break;
                default: writer.WriteNull(); break;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            Type plain = objectType == typeof(ObscuredInt) ? typeof(int)
                : objectType == typeof(ObscuredLong) ? typeof(long)
                : objectType == typeof(ObscuredFloat) ? typeof(float)
                : objectType == typeof(ObscuredBool) ? typeof(bool)
                : typeof(string);
            object read = reader.TokenType == JsonToken.Null ? null : serializer.Deserialize(reader, plain);
            if (objectType == typeof(ObscuredInt)) return (ObscuredInt)(read == null ? 0 : (int)read);
            if (objectType == typeof(ObscuredLong)) return (ObscuredLong)(read == null ? 0L : (long)read);
            if (objectType == typeof(ObscuredFloat)) return (ObscuredFloat)(read == null ? 0f : (float)read);
            if (objectType == typeof(ObscuredBool)) return (ObscuredBool)(read != null && (bool)read);
            return (ObscuredString)(string)read;
        }
    }
}
