// Stand-in for UnityEngine.SceneManagement: loading a scene name unloads the last scene's objects and creates the new one's from the host's scene table.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists here; Unity also offers Additive.
    /// </summary>
    public enum LoadSceneMode { Single }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_handle;
        internal string m_name;

        internal static readonly Scene DontDestroyOnLoadScene = new Scene { m_handle = -1, m_name = "DontDestroyOnLoad" };

        public string name => m_name;
        public bool Equals(Scene other) => m_handle == other.m_handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_handle;
        public static bool operator ==(Scene a, Scene b) => a.m_handle == b.m_handle;
        public static bool operator !=(Scene a, Scene b) => a.m_handle != b.m_handle;

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in GameObject.s_all)
                if (go.transform.parent == null && go.m_scene == this) list.Add(go);
            return list.ToArray();
        }
    }

    public static class SceneManager
    {
        /// <summary>The host's scene table: for each scene name, the Resources paths of the prefabs that scene holds.</summary>
        public static readonly Dictionary<string, string[]> sceneTable = new Dictionary<string, string[]>();

        static int s_nextHandle = 1;
        static Scene s_active = new Scene { m_handle = 0, m_name = "" };
        static readonly List<(string name, AsyncOperation op)> s_pending = new List<(string, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        static SceneManager() => PlayerLoop.beforeFrame += ProcessLoads;

        internal static Scene ActiveSceneForNewObjects => s_active;

        public static Scene GetActiveScene() => s_active;

        /// <summary>Loads at the start of the next frame.</summary>
        public static void LoadScene(string sceneName) => s_pending.Add((sceneName, null));

        /// <summary>Ready (progress 0.9) after a frame; activates on the next frame once allowSceneActivation is set.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            s_pending.Add((sceneName, op));
            return op;
        }

        static void ProcessLoads()
        {
            foreach (var entry in s_pending.ToArray())
            {
                if (entry.op != null)
                {
                    if (entry.op.m_progress < 0.9f) { entry.op.m_progress = 0.9f; continue; }
                    if (!entry.op.allowSceneActivation) continue;
                }
                s_pending.Remove(entry);
                Load(entry.name);
                entry.op?.Finish();
            }
        }

        static void Load(string _name)
        {
            // A name missing from the table throws here, while Unity logs an error and loads
            // nothing.
            if (!sceneTable.TryGetValue(_name, out var prefabs))
                throw new ArgumentException($"Scene '{_name}' couldn't be loaded because it is not in the scene table.");
            var old = s_active;
            foreach (var root in old.GetRootGameObjects()) PlayerLoop.DestroyNow(root);
            s_active = new Scene { m_handle = s_nextHandle++, m_name = _name };
            sceneUnloaded?.Invoke(old);
            foreach (var path in prefabs)
            {
                var prefab = Resources.Load<GameObject>(path);
                if (prefab == null) throw new ArgumentException($"Scene '{_name}': no prefab at Resources path '{path}'.");
                Object.Instantiate(prefab).name = prefab.name;
            }
            sceneLoaded?.Invoke(s_active, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            s_pending.Clear();
            s_active = new Scene { m_handle = 0, m_name = "" };
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
