/*
 * Runs a coroutine through a CoroutineWrapper component, added either to the given GameObject or
 * to a global object made on first use and kept across scene loads, so callers can chain callbacks
 * before it starts.
 */
using System.Collections;
using UnityEngine;

namespace GameModules.ObjectPool
{
    public static class CoroutineExtend
    {
        static GameObject m_instance = null;

        public static CoroutineWrapper StartGlobalCoroutine(IEnumerator _coroutine)
        {
            if (m_instance == null)
            {
                m_instance = new GameObject("<CoroutineGameObject>");
                GameObject.DontDestroyOnLoad(m_instance);
            }

            // Resolves to the GameObject extension below, which adds a new wrapper on each call.
            return m_instance.StartCoroutine(_coroutine);
        }

        public static CoroutineWrapper StartCoroutine(this GameObject _gameObject, IEnumerator _coroutine)
        {
            CoroutineWrapper wrapper = _gameObject.AddComponent<CoroutineWrapper>();
            wrapper.Create(_coroutine);
            return wrapper;
        }
    }
}
