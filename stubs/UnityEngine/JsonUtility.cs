// Stand-in for the engine's JsonUtility (UnityEngine): JSON with the engine serializer's rules (the public fields and
// [SerializeField] private fields whose types it can serialize: [Serializable] classes and structs, lists, arrays;
// no properties, no dictionaries, no top-level arrays), done by Newtonsoft.Json. Types carrying their own
// [JsonConverter] and Newtonsoft's member attributes are honoured.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class EngineRules : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                Stack<Type> chain = new Stack<Type>();
                for (Type t = objectType; t != null && !Cloner.IsBase(t); t = t.BaseType) chain.Push(t);
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (Cloner.IsSerialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType)) members.Add(f);
                    }
                }
                return members;
            }

            /// <summary>Like the engine, a type without a parameterless constructor is made without running one.</summary>
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                {
                    contract.OverrideCreator = null;
                    contract.CreatorParameters.Clear();
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }

        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineRules(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, Formatting.None, Settings);

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            CheckObjectType(typeof(T));
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        /// <summary>Fills an existing object (assets are read this way).</summary>
        internal static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
        }

        static void CheckObjectType(Type type)
        {
            if (type.IsPrimitive || type == typeof(string) || typeof(IEnumerable).IsAssignableFrom(type))
                throw new ArgumentException("JSON must represent an object type.");
        }
    }
}
