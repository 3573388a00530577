/*
 * Provides a scene-persistent singleton, created on first access, that holds one ObjectPoolGroup
 * per component type. CreateGroup must run once for a type before Get or Release use that type;
 * otherwise the dictionary lookup throws on the missing key.
 */
using System;
using System.Collections.Generic;
using GameModules.ObjectPool;
using UnityEngine;
using Object = UnityEngine.Object;

public class ObjectPoolManager : MonoBehaviour
{
    private static ObjectPoolManager m_instance;

    public static ObjectPoolManager Instance
    {
        get
        {
            // Outside play mode no instance is made, and null can be returned.
            if (m_instance == null && Application.isPlaying)
            {
                var obj = new GameObject("ObjectPoolManager");
                DontDestroyOnLoad(obj);
                // AddComponent runs Awake at once, which sets m_instance before the return.
                obj.AddComponent<ObjectPoolManager>();
            }

            return m_instance;
        }
    }

    private void Awake()
    {
        m_instance = this;
    }

    public void CreateGroup<T>(Func<GameObject, T> _createWithPrefabFunc) where T : Component
    {
        var group = new GameObject("Group<" + typeof(T).Name + ">").transform;
        group.SetParent(transform);
        var pool = group.gameObject.AddComponent<ObjectPoolGroup>();
        pool.Init((_prefab) => _createWithPrefabFunc?.Invoke(_prefab));
        // Add throws if a group for T already exists.
        m_groups.Add(typeof(T), pool);
    }

    public bool ContainsGroup<T>()
    {
        return m_groups.ContainsKey(typeof(T));
    }

    public ObjectState<T> Get<T>(GameObject _prefab, bool _withAnim = true) 
        where T : Component
    {
        return m_groups[typeof(T)].Get<T>(_prefab, _withAnim);
    }

    public void Release<T>(Component _obj, bool _withAnim = true) where T : Component
    {
        // The type argument picks the group, not the object's runtime type.
        m_groups[typeof(T)].Release(_obj, _withAnim);
    }

    public void ClearCache()
    {
        foreach (var obj in m_groups.Values)
        {
            obj.ClearCache();
        }
    }

    #region 属性和变量

    Dictionary<Type, ObjectPoolGroup> m_groups = new Dictionary<Type, ObjectPoolGroup>();

    #endregion
}
