// Stand-in for the engine's player loop: frames with a fixed time step, the MonoBehaviour messages, coroutines and end-of-frame Destroy.
// This is the part of the engine that the host (and tests) drive: RunFrame, Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        /// <summary>Unscaled seconds one frame lasts.</summary>
        public static float frameDuration = 1f / 30f;

        /// <summary>Exceptions thrown inside messages and coroutines; the engine logs them and goes on.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> s_destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Coroutine, float> s_waitUntil = new Dictionary<Coroutine, float>();
        static readonly Dictionary<Coroutine, int> s_stepFrame = new Dictionary<Coroutine, int>();

        internal static event Action beforeFrame;

        /// <summary>Runs one frame: scene loads, Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end of frame, Destroy.</summary>
        public static void RunFrame()
        {
            Time.Advance(frameDuration);
            beforeFrame?.Invoke();
            foreach (var b in s_behaviours.ToArray())
                if (b.IsLive && !b.m_started) { b.m_started = true; Send(b, "Start"); }
            // FixedUpdate runs exactly once per frame here, unlike Unity, which runs it zero or
            // more times per frame to keep pace with its fixed time step.
            SendAll("FixedUpdate");
            StepCoroutines(y => y is WaitForFixedUpdate);
            SendAll("Update");
            StepCoroutines(null);
            SendAll("LateUpdate");
            // OnGUI gets one call per frame here, while Unity calls it once for each GUI event, so
            // several times per frame.
            SendAll("OnGUI");
            StepCoroutines(y => y is WaitForEndOfFrame);
            ProcessDestroys();
            Application.EndOfFrame();
        }

        public static void RunFrames(int _count)
        {
            for (int i = 0; i < _count && !Application.hasQuit; i++) RunFrame();
        }

        /// <summary>Destroys every object and clears the engine's state, as at a fresh start.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.s_all.ToArray())
                if (!go.m_destroyed && go.transform.parent == null) go.DestroyTree();
            GameObject.s_all.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_waitUntil.Clear();
            s_stepFrame.Clear();
            exceptions.Clear();
            Time.Reset();
            Application.Reset();
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
            I2.Loc.LocalizationManager.Reset();
            Input.Reset();
            Screen.Reset();
            QualitySettings.vSyncCount = 1;
            AudioListener.volume = 1f;
            Rendering.GraphicsSettings.renderPipelineAsset = null;
        }

        internal static void Register(Behaviour _b) => s_behaviours.Add(_b);
        internal static void Unregister(Behaviour _b) => s_behaviours.Remove(_b);

        static void SendAll(string _message)
        {
            foreach (var b in s_behaviours.ToArray())
                if (b.IsLive && b.m_started) Send(b, _message);
        }

        static MethodInfo FindMethod(Type _type, string _message)
        {
            if (s_methods.TryGetValue((_type, _message), out var m)) return m;
            for (var t = _type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                m = t.GetMethod(_message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            return s_methods[(_type, _message)] = m;
        }

        internal static void Send(object _target, string _message)
        {
            var m = FindMethod(_target.GetType(), _message);
            if (m == null) return;
            try
            {
                var result = m.Invoke(_target, null);
                // A Start declared as IEnumerator runs as a coroutine.
                if (result is IEnumerator routine && _target is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e, _target as Object); }
        }

        internal static void LogException(Exception _e, Object _context)
        {
            exceptions.Add(_e);
            Debug.LogException(_e, _context);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            var c = new Coroutine { m_owner = _owner, m_routine = _routine };
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine _c)
        {
            s_coroutines.Remove(_c);
        }

        internal static void StopCoroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            s_coroutines.RemoveAll(c => c.m_owner == (object)_owner && c.m_routine == _routine);
        }

        internal static void StopCoroutinesOf(Behaviour _owner)
        {
            s_coroutines.RemoveAll(c => ReferenceEquals(c.m_owner, _owner));
        }

        static void Advance(Coroutine _c)
        {
            s_stepFrame[_c] = Time.frameCount;
            bool more;
            try { more = _c.m_routine.MoveNext(); }
            catch (Exception e) { LogException(e, _c.m_owner); more = false; }
            if (!more)
            {
                _c.m_done = true;
                s_coroutines.Remove(_c);
                s_stepFrame.Remove(_c);
                return;
            }
            var y = _c.m_routine.Current;
            _c.m_current = y;
            _c.m_waitingFor = null;
            if (y is WaitForSeconds w) s_waitUntil[_c] = Time.time + w.m_seconds;
            else if (y is Coroutine child) _c.m_waitingFor = child;
            else if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                _c.m_waitingFor = StartCoroutine(_c.m_owner, nested);
        }

        static bool IsReady(Coroutine _c)
        {
            var y = _c.m_current;
            if (_c.m_waitingFor != null) return _c.m_waitingFor.m_done;
            switch (y)
            {
                case WaitForSeconds _: return Time.time >= s_waitUntil[_c];
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case WaitForEndOfFrame _:
                case WaitForFixedUpdate _: return false;
                default: return s_stepFrame.TryGetValue(_c, out var f) && f < Time.frameCount;
            }
        }

        static void StepCoroutines(Func<object, bool> _phase)
        {
            foreach (var c in s_coroutines.ToArray())
            {
                if (!s_coroutines.Contains(c) || c.m_done) continue;
                if (_phase != null) { if (_phase(c.m_current) && c.m_waitingFor == null) Advance(c); }
                else if (IsReady(c)) Advance(c);
            }
        }

        internal static void ScheduleDestroy(Object _obj, float _delay) => s_destroyQueue.Add((_obj, Time.time + _delay));

        static void ProcessDestroys()
        {
            foreach (var entry in s_destroyQueue.ToArray())
            {
                if (entry.time > Time.time) continue;
                s_destroyQueue.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        internal static void DestroyNow(Object _obj)
        {
            if (_obj == null) return;
            switch (_obj)
            {
                case GameObject go:
                    go.DestroyTree();
                    break;
                case Component c:
                    c.DestroyComponent();
                    break;
                default:
                    Send(_obj, "OnDestroy");
                    _obj.m_destroyed = true;
                    break;
            }
        }
    }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This follows unscaledTime, which grows only by frameDuration on each RunFrame, unlike
        /// Unity's wall clock; so WaitForSecondsRealtime here counts simulated frames, not real
        /// seconds.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }

        internal static void Advance(float _frame)
        {
            frameCount++;
            unscaledDeltaTime = _frame;
            deltaTime = _frame * timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
        }
    }
}
