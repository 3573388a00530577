// Stand-in for UnityEngine.Object: names, identity, "== null" after Destroy, Instantiate (a deep copy of a GameObject tree) and Destroy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_nextId;
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] int m_id = ++s_nextId;
        [NonSerialized] string m_name;

        public virtual string name { get => m_name; set => m_name = value; }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_id;

        /// <summary>
        /// Only the short type name is shown here, while Unity's ToString gives the full type name
        /// with its namespace, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => m_id;

        static bool IsNull(Object _obj) => ReferenceEquals(_obj, null) || _obj.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object _obj) => !IsNull(_obj);

        /// <summary>Destroys at the end of this frame, or after t seconds of game time.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsNull(obj)) PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => PlayerLoop.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of any object's tree is moved here, unlike Unity, which applies
            // DontDestroyOnLoad only to root GameObjects (or components on them) and warns for
            // others.
            if (go != null) go.transform.root.gameObject.m_scene = SceneManagement.Scene.DontDestroyOnLoadScene;
        }

        protected virtual Object CloneInternal(Dictionary<object, object> _map) => (Object)Cloner.CloneObject(this, _map);

        public static T Instantiate<T>(T original) where T : Object => (T)InstantiateInternal(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)InstantiateInternal(original, parent, false);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = (T)InstantiateInternal(original, parent, true);
            RootOf(clone)?.SetPositionAndRotation(position, rotation);
            return clone;
        }

        static Transform RootOf(Object _obj) => (_obj as GameObject)?.transform ?? (_obj as Component)?.transform;

        static Object InstantiateInternal(Object original, Transform parent, bool worldSpace)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = original.CloneInternal(new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var cloneGo = GameObject.CloneTree(sourceGo, map);
            cloneGo.name = sourceGo.name + "(Clone)";
            cloneGo.m_scene = SceneManagement.SceneManager.ActiveSceneForNewObjects;
            if (parent != null) cloneGo.transform.SetParent(parent, worldSpace);
            cloneGo.AwakeTree();
            return original is GameObject ? cloneGo : (Object)map[original];
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in GameObject.s_all)
            {
                if (!go.activeInHierarchy) continue;
                if (go is T t) list.Add(t);
                foreach (var c in go.m_components)
                    if (c is T tc && !c.m_destroyed) list.Add(tc);
            }
            return list.ToArray();
        }
    }
}
