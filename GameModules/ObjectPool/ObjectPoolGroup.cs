/*
 * Keeps one ObjectPool per prefab under this object, plus a fallback pool for a null prefab. Each
 * created object gets an ObjectInfo naming its prefab, and Release reads it to route the object
 * back. Init must run before Get or Release.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameModules.ObjectPool
{
    public class ObjectPoolGroup : MonoBehaviour
    {
        public void Init(Func<GameObject, Component> _createWithPrefabFunc)
        {
            m_createWithPrefabFunc = (_prefab) =>
            {
                var component = _createWithPrefabFunc.Invoke(_prefab);

                // A null result is passed on untagged.
                if (component == null)    return null;
                
                component.gameObject.AddComponent<ObjectInfo>().ObjectPrefab = _prefab;
                
                return component;
            };

            // The fallback pool calls the create function with a null prefab.
            m_emptyPool = NewPool<Component>(null);
        }

        public ObjectState<T> Get<T>(GameObject _prefab, bool _withAnim) where T : Component
        {
            var pool = GetPoolOrCreate<T>(_prefab);
            return pool.Get<T>(_withAnim);
        }

        public void Release(Component _obj, bool _withAnim)
        {
            var info = _obj.GetComponent<ObjectInfo>();
            // The null check comes first because Dictionary lookups throw on a null key.
            if (info.ObjectPrefab != null && m_poolDic.ContainsKey(info.ObjectPrefab))
            {
                m_poolDic[info.ObjectPrefab].Release(_obj, _withAnim);
            }
            else
            {
                // This also takes objects whose prefab pool was removed by ClearCache; the
                // fallback pool ignores objects it does not hold.
                m_emptyPool.Release(_obj, _withAnim);
            }
        }

        public void ClearCache()
        {
            // Only prefab pools are destroyed, their objects in use released first; the
            // null-prefab pool and its objects remain.
            foreach (var pool in m_poolDic.Values)
            {
                pool.ClearCache();
                Destroy(pool.gameObject);
            }

            m_poolDic.Clear();
        }

        #region 工具方法

        private ObjectPool GetPoolOrCreate<T>(GameObject _prefab) where T : Component
        {
            if (_prefab == null)
                return m_emptyPool;
            
            if (!m_poolDic.ContainsKey(_prefab))
            {
                // The first T requested for a prefab fixes the create function of its pool.
                m_poolDic.Add(_prefab, NewPool<T>(_prefab));
            }

            return m_poolDic[_prefab];
        }

        ObjectPool NewPool<T>(GameObject _prefab) where T : Component
        {
            string poolName = "Unknown";
            if (_prefab != null)
            {
                poolName = _prefab.name;
            }

            // The pool name shows the prefab name, or Unknown for the fallback pool.
            var poolTransform = new GameObject($"Pool<{poolName}>").transform;
            poolTransform.SetParent(transform);
            ObjectPool pool = poolTransform.gameObject.AddComponent<ObjectPool>();
            // as T yields null when the created component is not a T.
            pool.Init(() => m_createWithPrefabFunc.Invoke(_prefab) as T);
            return pool;
        }

        #endregion

        #region 属性和变量

        Func<GameObject, Component> m_createWithPrefabFunc;
        Dictionary<GameObject, ObjectPool> m_poolDic = new Dictionary<GameObject, ObjectPool>();
        ObjectPool m_emptyPool;

        #endregion
    }
}
