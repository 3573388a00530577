// Stand-in for UnityEngine.JsonUtility: the engine's JSON rules (public and [SerializeField] fields, no properties, no dictionaries) on Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var format = prettyPrint ? Formatting.Indented : Formatting.None;
            // A plain value, array or list at the top is written here as a JSON value or array,
            // unlike Unity, which writes only an object's fields and gives {} for such input.
            if (obj is not Object) return JsonConvert.SerializeObject(obj, format, EngineJson.Settings);
            // an engine object (a MonoBehaviour or ScriptableObject) at the top is written by its fields, not as a reference
            var serializer = JsonSerializer.Create(EngineJson.Settings);
            var root = new JObject();
            foreach (var f in Cloner.SerializedFields(obj.GetType()))
                root[f.Name] = f.GetValue(obj) is object value ? JToken.FromObject(value, serializer) : JValue.CreateNull();
            return root.ToString(format);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            // Empty JSON gives a fresh default instance here, unlike Unity, which throws an
            // ArgumentException for an empty document.
            if (string.IsNullOrEmpty(json)) return Cloner.NewInstance(type);
            var obj = Cloner.NewInstance(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            using var reader = new JsonTextReader(new System.IO.StringReader(json));
            JsonSerializer.Create(EngineJson.Settings).Populate(reader, objectToOverwrite);
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    /// <summary>The engine's serialization rules for Newtonsoft.Json, and references to engine objects.</summary>
    internal static class EngineJson
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            Converters = { new ObjectReferenceConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        sealed class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                new List<MemberInfo>(Cloner.SerializedFields(objectType));

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                // Of the collections only arrays and lists are serialized as such; any other (dictionaries, sets, the game's own) by its fields.
                bool receiver = typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType);
                if (!receiver && (!typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType) || objectType == typeof(string) ||
                    objectType.IsArray || objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>)))
                    return base.CreateContract(objectType);
                var contract = base.CreateObjectContract(objectType);
                if (receiver)
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }
        }

        static readonly Dictionary<int, WeakReference<Object>> s_written = new Dictionary<int, WeakReference<Object>>();

        /// <summary>Resolves a reference read from an asset (a Resources path); the loader sets it while it reads a prefab.</summary>
        [ThreadStatic] internal static Func<string, Type, Object> resolvePath;

        sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var obj = (Object)value;
                if (obj == null) { writer.WriteStartObject(); writer.WritePropertyName("instanceID"); writer.WriteValue(0); writer.WriteEndObject(); return; }
                s_written[obj.GetInstanceID()] = new WeakReference<Object>(obj);
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(obj.GetInstanceID());
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                // A string token is taken here as a Resources path and loaded; Unity's JsonUtility
                // does not read object references in this form.
                if (token.Type == JTokenType.String)
                {
                    var path = (string)token;
                    if (string.IsNullOrEmpty(path)) return null;
                    return resolvePath != null ? resolvePath(path, objectType) : Resources.Load(path, objectType);
                }
                if (token is JObject o && o["instanceID"] is JToken id && s_written.TryGetValue((int)id, out var weak) && weak.TryGetTarget(out var target))
                    return target;
                return null;
            }
        }
    }
}
