// Stand-in for UnityEngine.Resources: assets are plain JSON files under a Resources folder (one file an asset; see README for the format).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>The folder holding the assets; by default Resources/ beside the program.</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly List<(ResourceRequest request, string path, Type type)> s_requests = new List<(ResourceRequest, string, Type)>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        static Resources() => PlayerLoop.beforeFrame += FinishRequests;

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            // The cache is keyed by path alone, so each file gives one asset, and a later Load of
            // that path with another type gets null or a prefab's component, unlike Unity, where
            // one path may hold assets of several types and the type picks one.
            if (!s_cache.TryGetValue(path, out var asset))
            {
                asset = Read(path, systemTypeInstance);
                if (asset == null) return null;
                s_cache[path] = asset;
            }
            if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            return null;
        }

        /// <summary>Finishes on the next frame.</summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest();
            s_requests.Add((request, path, type));
            return request;
        }

        static void FinishRequests()
        {
            foreach (var entry in s_requests.ToArray())
            {
                s_requests.Remove(entry);
                entry.request.m_asset = Load(entry.path, entry.type);
                entry.request.Finish();
            }
        }

        internal static void Reset()
        {
            s_cache.Clear();
            s_requests.Clear();
        }

        internal static Type FindType(string _name)
        {
            if (s_types.TryGetValue(_name, out var type)) return type;
            // Assemblies load on first use, so the game's may not be loaded when its first asset is read.
            if (s_types.Count == 0)
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    foreach (var reference in assembly.GetReferencedAssemblies())
                        try { Assembly.Load(reference); } catch (FileNotFoundException) { }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                type = types.FirstOrDefault(t => t.FullName == _name) ?? types.FirstOrDefault(t => t.Name == _name && !t.IsNested && typeof(Object).IsAssignableFrom(t)) ?? type;
                if (type != null && type.FullName == _name) break;
            }
            return s_types[_name] = type ?? throw new ArgumentException($"Asset type '{_name}' not found.");
        }

        static Object Read(string _path, Type _type)
        {
            // Every asset, a TextAsset too, is read only from the path plus .json under root,
            // unlike Unity, where text assets may also come from .txt, .bytes, .csv and other
            // files.
            var file = Path.Combine(root, _path + ".json");
            if (!File.Exists(file)) return null;
            var text = File.ReadAllText(file);
            if (_type.Name == "TextAsset")
            {
                var textAsset = (Object)Activator.CreateInstance(_type, text);
                textAsset.name = Path.GetFileName(_path);
                return textAsset;
            }
            var json = JObject.Parse(text);
            Object asset;
            if (json["components"] != null || json["children"] != null) asset = ReadPrefab(json);
            else
            {
                var type = json["type"] != null ? FindType((string)json["type"]) : _type;
                asset = (Object)Cloner.NewInstance(type);
                s_cache[_path] = asset; // assets that refer to each other get this one, not a loop
                Populate(asset, json);
                Cloner.FillDefaults(asset);
                PlayerLoop.Send(asset, "Awake");
                PlayerLoop.Send(asset, "OnEnable");
            }
            asset.name = (string)json["name"] ?? Path.GetFileName(_path);
            return asset;
        }

        /// <summary>A prefab: name, active, components (type and fields), children; a reference "#a/b" names an object inside the prefab.</summary>
        static GameObject ReadPrefab(JObject _json)
        {
            var fields = new List<(Component component, JObject json)>();
            GameObject Build(JObject j, Transform parent)
            {
                var go = new GameObject((string)j["name"] ?? "GameObject") { m_isAsset = true };
                GameObject.s_all.Remove(go);
                if (j["active"] != null && !(bool)j["active"]) go.m_activeSelf = false;
                if (j["layer"] != null) go.layer = (int)j["layer"];
                if (j["tag"] != null) go.tag = (string)j["tag"];
                if (parent != null) go.transform.SetParentRaw(parent);
                foreach (JObject c in j["components"] ?? new JArray())
                {
                    var component = go.AddComponent(FindType((string)(c["$type"] ?? c["type"])));
                    if (component is Behaviour b && c["enabled"] != null) b.enabled = (bool)c["enabled"];
                    fields.Add((component, c));
                }
                foreach (JObject child in j["children"] ?? new JArray()) Build(child, go.transform);
                return go;
            }
            var root = Build(_json, null);
            var previous = EngineJson.resolvePath;
            EngineJson.resolvePath = (path, type) => path.StartsWith("#") ? Inside(root, path.Substring(1), type) : Load(path, type);
            try { foreach (var (component, json) in fields) { Populate(component, json); Cloner.FillDefaults(component); } }
            finally { EngineJson.resolvePath = previous; }
            return root;
        }

        static Object Inside(GameObject _root, string _path, Type _type)
        {
            var t = _path.Length == 0 ? _root.transform : _root.transform.Find(_path);
            if (t == null) throw new ArgumentException($"Prefab '{_root.name}' has no object '{_path}'.");
            if (_type == typeof(GameObject) || _type == typeof(Object)) return t.gameObject;
            return t.gameObject.GetComponent(_type);
        }

        /// <summary>Sets serialized fields by name; a stand-in's own properties may be set by name too.</summary>
        static void Populate(object _target, JObject _json)
        {
            var serializer = JsonSerializer.Create(EngineJson.Settings);
            var type = _target.GetType();
            var fields = Cloner.SerializedFields(type);
            foreach (var p in _json.Properties())
            {
                // "$type" names the class of a component whose own fields include one named type
                if (p.Name is "$type" or "name" or "enabled" || p.Name == "type" && _json["$type"] == null) continue;
                var field = fields.FirstOrDefault(f => f.Name == p.Name);
                if (field != null) { field.SetValue(_target, p.Value.ToObject(field.FieldType, serializer)); continue; }
                var property = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property?.SetMethod != null && Cloner.IsEngineType(property.DeclaringType))
                    property.SetValue(_target, p.Value.ToObject(property.PropertyType, serializer));
                else throw new ArgumentException($"{type.Name} has no serialized field '{p.Name}'.");
            }
        }
    }
}
