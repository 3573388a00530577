// Stand-in for UnityEngine.MonoBehaviour: coroutines on the player loop (the messages are sent by PlayerLoop).
using System;
using System.Collections;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield, then on the player loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) PlayerLoop.StopCoroutine(routine);
        }

        public void StopCoroutine(IEnumerator routine) => PlayerLoop.StopCoroutine(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            // as the engine creates them: serialized strings, lists and plain objects are never null
            Cloner.FillDefaults(so);
            PlayerLoop.Send(so, "Awake");
            PlayerLoop.Send(so, "OnEnable");
            return so;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal object m_current;
        internal Coroutine m_waitingFor;
        internal bool m_done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_until;
        /// <summary>
        /// The deadline is fixed at construction, unlike Unity, which starts timing at the first
        /// keepWaiting check and resets after the wait so the same object can be yielded again.
        /// </summary>
        public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => m_predicate();
    }

    /// <summary>An operation that finishes on a later frame; isDone is set by whoever runs it.</summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_isDone;
        internal float m_progress;
        public bool isDone => m_isDone;
        public float progress => m_isDone ? 1f : m_progress;
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// Unlike Unity, a handler added after Finish is never called; Unity calls it at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            if (m_isDone) return;
            m_isDone = true;
            completed?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        /// <summary>
        /// Null until the request finishes; in Unity, reading it early stalls until the load
        /// completes.
        /// </summary>
        public Object asset => m_asset;
    }
}
