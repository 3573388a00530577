/*
 * Wraps one coroutine in a component that fires start, complete and stop callbacks and removes
 * itself when done. Create schedules the run for end of frame, which leaves the caller that frame
 * to chain callbacks, unless StartUpImmediately runs it first. m_isRunning keeps the delayed start
 * from running it a second time. Stop callbacks fire from OnDestroy, so they run after the
 * coroutine finishes, is stopped or its component is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameModules.ObjectPool
{
    public class CoroutineWrapper : MonoBehaviour
    {
        private bool m_isRunning = false;

        private Action m_onStartCallback = null;
        private Action m_onCompleteCallback = null;
        private Action m_onStopCallback = null;

        public CoroutineWrapper OnStart(Action _callback)
        {
            m_onStartCallback += _callback;
            return this;
        }

        public CoroutineWrapper OnComplete(Action _callback)
        {
            m_onCompleteCallback += _callback;
            return this;
        }

        public CoroutineWrapper OnStop(Action _callback)
        {
            m_onStopCallback += _callback;
            return this;
        }

        internal void Create(IEnumerator _coroutine)
        {
            coroutine = CoroutineAddon(_coroutine);
            StartCoroutine(WaitForStartUp());
        }

        public CoroutineWrapper StartUpImmediately()
        {
            m_isRunning = true;
            StartCoroutine(coroutine);
            return this;
        }

        /// <summary>
        /// Complete callbacks fire only when _isComplete is true; stop callbacks still fire through
        /// OnDestroy.
        /// </summary>
        public CoroutineWrapper Stop(bool _isComplete = false)
        {
            if (_isComplete)
            {
                m_onCompleteCallback?.Invoke();
            }
            StopCoroutine(coroutine);
            Destroy(this);
            return this;
        }

        private IEnumerator coroutine;

        private IEnumerator CoroutineAddon(IEnumerator _coroutine)
        {
            m_onStartCallback?.Invoke();
            // Runs the inner routine as a nested coroutine on this component and waits for it to
            // end.
            yield return StartCoroutine(_coroutine);
            m_onCompleteCallback?.Invoke();
            Destroy(this);
        }
        
        void OnDisable()
        {
            Destroy(this);
        }

        void OnDestroy()
        {
            m_onStopCallback?.Invoke();
        }

        private IEnumerator WaitForStartUp()
        {
            yield return new WaitForEndOfFrame();
            if (!m_isRunning)
            {
                StartUpImmediately();
            }
        }
    }
}
