/*
 * Pools reference-type items behind Unity's IObjectPool<T>. Get reuses the most recently released
 * item or calls the create function. Release stores an item while fewer than maxSize are inactive
 * and destroys it otherwise. With collectionCheck, a HashSet mirrors the inactive list to catch
 * double releases. CountAll counts items created and not yet destroyed.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Pool;

namespace GameModules.ObjectPool
{
    public class ObjectPool<T> : IDisposable,IObjectPool<T> where T : class
    {
        internal readonly System.Collections.Generic.List<T> m_List;
        internal readonly System.Collections.Generic.HashSet<T> m_InactiveSet;
        
        private readonly Func<T> m_CreateFunc;
        private readonly Action<T> m_ActionOnGet;
        private readonly Action<T> m_ActionOnRelease;
        private readonly Action<T> m_ActionOnDestroy;
        private readonly int m_MaxSize;
        internal bool m_CollectionCheck;
        
        public int CountAll { get; private set; }
        public int CountActive => CountAll - CountInactive;
        public int CountInactive => m_List.Count;
        
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null)
                throw new ArgumentNullException(nameof (createFunc));
            if (maxSize <= 0)
                throw new ArgumentException("Max Size must be greater than 0", nameof (maxSize));
            m_CreateFunc = createFunc;
            m_ActionOnGet = actionOnGet;
            m_ActionOnRelease = actionOnRelease;
            m_ActionOnDestroy = actionOnDestroy;
            m_MaxSize = maxSize;
            m_CollectionCheck = collectionCheck;
            // defaultCapacity only presizes the list; it does not create items.
            m_List = new System.Collections.Generic.List<T>(defaultCapacity);
            // Without collectionCheck the set is null and double releases go undetected.
            m_InactiveSet = collectionCheck ? new System.Collections.Generic.HashSet<T>() : null;
        }

        public T Get()
        {
            T obj;
            if (m_List.Count == 0)
            {
                obj = m_CreateFunc();
                ++CountAll;
            }
            else
            {
                // Takes from the end, so items come back last in, first out.
                int index = m_List.Count - 1;
                obj = m_List[index];
                m_List.RemoveAt(index);
                m_InactiveSet?.Remove(obj);
            }
            m_ActionOnGet?.Invoke(obj);
            return obj;
        }

        public PooledObject<T> Get(out T value)
        {
            value = Get();
            // PooledObject<T> releases the value back to this pool when disposed.
            return new PooledObject<T>(value, this);
        }

        public void Release(T element)
        {
            if (element == null)
                throw new ArgumentNullException(nameof (element));
            // HashSet.Add returns false when the item is already inactive.
            if (m_CollectionCheck && !m_InactiveSet.Add(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            m_ActionOnRelease?.Invoke(element);
            // Example with maxSize 2: releasing a third item while two are inactive fails 2 < 2,
            // so that item is destroyed and CountAll drops by one.
            if (CountInactive < m_MaxSize)
            {
                m_List.Add(element);
            }
            else
            {
                --CountAll;
                m_InactiveSet?.Remove(element);
                m_ActionOnDestroy?.Invoke(element);
            }
        }

        public void Clear()
        {
            // Only inactive items are destroyed; items still out are left alone, yet CountAll is
            // reset to zero.
            if (m_ActionOnDestroy != null)
            {
                foreach (T obj in m_List)
                    m_ActionOnDestroy(obj);
            }
            m_List.Clear();
            m_InactiveSet?.Clear();
            CountAll = 0;
        }

        public void Dispose()
        {
            Clear();
        }
    }
}
