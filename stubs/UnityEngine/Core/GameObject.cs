// Stand-in for UnityEngine.GameObject: components, active state with the engine's Awake/OnEnable/OnDisable messages, Find.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal Scene m_scene;
        [NonSerialized] internal Transform m_transform;
        [NonSerialized] internal bool m_activeSelf = true;
        [NonSerialized] internal bool m_isAsset;

        /// <summary>
        /// Any string is kept as the tag here, and CompareTag only compares strings, unlike Unity,
        /// where setting a tag that is not defined in the project throws.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as the layer here, while Unity accepts only layers 0 to 31 and logs an
        /// error for any other value.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        GameObject(string _name, bool _withTransform)
        {
            base.name = _name;
            m_scene = SceneManager.ActiveSceneForNewObjects;
            s_all.Add(this);
            if (_withTransform) Attach(new Transform());
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public Scene scene => m_transform.root.gameObject.m_scene;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => !m_destroyed && !m_isAsset && m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string _tag) => tag == _tag;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool parentActive = m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy;
            if (!parentActive) { m_activeSelf = value; return; }
            if (value)
            {
                m_activeSelf = true;
                AwakeTree();
            }
            else
            {
                foreach (var b in BehavioursInTree(this)) if (b.IsLive) b.SendDisable();
                m_activeSelf = false;
                foreach (var b in BehavioursInTree(this)) PlayerLoop.StopCoroutinesOf(b);
            }
        }

        /// <summary>Runs Awake (once) and OnEnable for every live behaviour in this tree, object by object.</summary>
        internal void AwakeTree()
        {
            if (!activeInHierarchy) return;
            foreach (var b in BehavioursInTree(this))
            {
                if (b.m_destroyed || !b.gameObject.activeInHierarchy) continue;
                b.SendAwake();
                if (b.enabled && !b.m_enabledSent) b.SendEnable();
            }
        }

        static List<Behaviour> BehavioursInTree(GameObject _root)
        {
            var list = new List<Behaviour>();
            void Walk(GameObject go)
            {
                foreach (var c in go.m_components.ToArray()) if (c is Behaviour b) list.Add(b);
                foreach (var child in go.m_transform.m_children.ToArray()) Walk(child.gameObject);
            }
            Walk(_root);
            return list;
        }

        internal void Attach(Component _component)
        {
            _component.m_gameObject = this;
            if (_component is Transform t)
            {
                if (m_transform != null)
                {
                    t.CopyFrom(m_transform);
                    m_components[m_components.IndexOf(m_transform)] = t;
                }
                else m_components.Add(t);
                m_transform = t;
            }
            else m_components.Add(_component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType) && m_transform != null && m_transform.GetType() == componentType)
                return m_transform;
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (component is Behaviour b && activeInHierarchy)
            {
                b.SendAwake();
                if (b.enabled && !b.m_destroyed) b.SendEnable();
            }
            return component;
        }

        internal static bool Matches(Component _c, Type _type) => !_c.m_destroyed && _type.IsInstanceOfType(_c);

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (Matches(c, type)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_components) if (Matches(c, typeof(T))) results.Add((T)(object)c);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            // The object itself is always searched; only inactive children are left out.
            void Walk(GameObject go)
            {
                if (!includeInactive && go != this && !go.activeSelf) return;
                foreach (var c in go.m_components) if (Matches(c, typeof(T))) list.Add((T)(object)c);
                foreach (var child in go.m_transform.m_children) Walk(child.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = m_transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = m_transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.m_components) if (Matches(c, typeof(T))) list.Add((T)(object)c);
            return list.ToArray();
        }

        /// <summary>An active object by name, or by path ("a/b") from a root.</summary>
        public static GameObject Find(string name)
        {
            foreach (var go in s_all.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    if (go.m_transform.parent == null && name.StartsWith(go.name + "/"))
                    {
                        var found = go.m_transform.Find(name.Substring(go.name.Length + 1));
                        if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                    }
                }
                else if (go.name == name) return go;
            }
            return null;
        }

        /// <summary>Copies this tree: new objects and components, serialized field values, references inside the tree pointing into the copy.</summary>
        internal static GameObject CloneTree(GameObject _source, Dictionary<object, object> _map)
        {
            var created = new List<(Component src, Component dst)>();
            GameObject Create(GameObject src, Transform parent)
            {
                var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, m_activeSelf = src.m_activeSelf };
                _map[src] = go;
                foreach (var c in src.m_components)
                {
                    if (c.m_destroyed) continue;
                    var copy = (Component)Cloner.NewInstance(c.GetType());
                    go.Attach(copy);
                    _map[c] = copy;
                    created.Add((c, copy));
                }
                if (parent != null) go.m_transform.SetParentRaw(parent);
                foreach (var child in src.m_transform.m_children.ToArray()) Create(child.gameObject, go.m_transform);
                return go;
            }
            var root = Create(_source, null);
            foreach (var (src, dst) in created) Cloner.CopyFields(src, dst, _map);
            return root;
        }

        internal void DestroyTree()
        {
            foreach (var child in m_transform.m_children.ToArray()) child.gameObject.DestroyTree();
            foreach (var c in m_components.ToArray()) c.DestroyComponent();
            m_destroyed = true;
            m_transform.m_parent?.m_children.Remove(m_transform);
            s_all.Remove(this);
        }
    }
}
