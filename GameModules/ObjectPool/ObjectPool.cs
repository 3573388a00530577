/*
 * Pools instances of one component and drives each one's ObjectState every frame. Get takes an
 * ObjectData from the generic ObjectPool<T> of this namespace, builds its state on first use and
 * queues it in waitEnableStates; the next Update enables queued states before ticking the ones in
 * use. Release lets the state play its leave sequence, and the data goes back to the inner pool
 * and leaves m_usingObject only once that finishes. FixedUpdate and a coroutine that resumes after
 * each fixed step supply the fixed ticks. Init must run before Get or Release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

namespace GameModules.ObjectPool
{
    public class ObjectPool : MonoBehaviour
    {
        public class ObjectData
        {
            public Component obj;
            public ObjectState state;
        }

        ObjectPool<ObjectData> m_objectDataPool;

        public void Init(Func<Component> _createFunc)
        {
            m_objectDataPool = new ObjectPool<ObjectData>(
                // create
                () =>
                {
                    // New instances are parented under this pool at its origin with unit scale and
                    // start inactive, so they stay hidden until their state enables them.
                    Component component = _createFunc.Invoke();
                    component.transform.SetParent(transform, false);
                    component.transform.localScale = Vector3.one;
                    component.transform.localPosition = Vector3.zero;
                    component.gameObject.SetActive(false);

                    return new ObjectData
                    {
                        obj = component
                    };
                },
                // actionOnGet
                null,
                // actionOnRelease
                null,
                // actionOnDestroy
                (_objData) => { Destroy(_objData.obj.gameObject); }
            );

            StartCoroutine(LateFixedUpdateCoroutine());
        }

        private void Update()
        {
            // Copied because OnEnable removes each state from this list.
            foreach (var state in waitEnableStates.ToArray())
            {
                state.OnEnable();
            }

            // Copied because a state may release its object, which removes it from the map.
            foreach (var objectData in m_usingObject.Values.ToArray())
            {
                objectData.state.Update();
            }
        }

        private IEnumerator LateFixedUpdateCoroutine()
        {
            var wait = new WaitForFixedUpdate();
            while (true)
            {
                // WaitForFixedUpdate resumes after the fixed step's FixedUpdate calls, so
                // LateFixedUpdate follows FixedUpdate within the same step.
                yield return wait;
                foreach (var objectData in m_usingObject.Values.ToArray())
                {
                    objectData.state.LateFixedUpdate();
                }
            }
        }

        private void FixedUpdate()
        {
            foreach (var objectData in m_usingObject.Values.ToArray())
            {
                objectData.state.FixedUpdate();
            }
        }

        public ObjectState<T> Get<T>(bool _withAnim) where T : Component
        {
            var objData = ActualGetObject<T>(_withAnim);
            m_usingObject.Add(objData.obj, objData);
            // The state was built with the T of this object's first Get; the as cast yields null
            // if this call asks for a different T.
            return objData.state as ObjectState<T>;
        }

        public void Release(Component _object, bool _withAnim)
        {
            if (m_usingObject.TryGetValue(_object, out var obj))
            {
                // The entry is removed only after Disable finishes, so an object in its leave
                // animation keeps getting ticks; objects not in the map are ignored.
                ActualReleaseObject(obj, _withAnim, () => { m_usingObject.Remove(_object); });
            }
        }

        public void ClearCache()
        {
            foreach (var objectData in m_usingObject.Values.ToArray())
            {
                if (objectData.state.CurStage != ObjectState.Stage.Disable)
                {
                    // Without animation Disable finishes at once, so the object is back in the
                    // inner pool before Clear destroys it there.
                    ActualReleaseObject(objectData, false, null);
                }
            }

            waitEnableStates.Clear();
            m_objectDataPool.Clear();
            m_usingObject.Clear();
        }

        #region Util

        ObjectData ActualGetObject<T>(bool _withAnim) where T : Component
        {
            var objData = GetOrCreateObject<T>();
            objData.state.Enable(_withAnim);
            return objData;
        }

        void ActualReleaseObject(ObjectData _objData, bool _withAnim, Action _onComplete)
        {
            _objData.state.Disable(_withAnim, () =>
            {
                m_objectDataPool.Release(_objData);
                _onComplete?.Invoke();
            });
        }

        ObjectData GetOrCreateObject<T>() where T : Component
        {
            var objData = m_objectDataPool.Get();
            if (objData.state == null)
            {
                objData.state = new ObjectState<T>(objData.obj as T, this);
            }

            return objData;
        }

        #endregion

        #region 属性和变量

        private Dictionary<Component, ObjectData> m_usingObject = new Dictionary<Component, ObjectData>();

        public List<ObjectState> waitEnableStates = new List<ObjectState>();

        #endregion
    }
}
