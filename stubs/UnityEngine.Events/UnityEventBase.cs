// Stand-in for UnityEngine.Events.UnityEventBase: the persistent calls set in an asset (target, method, argument) and the runtime listener list shared by all UnityEvents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        // A GameObject target stands for the component of it that has the method.
        public Object target;
        public string methodName;
        public Object objectArgument;
        public string stringArgument;

        internal void Invoke(object[] _eventArgs)
        {
            if (target == null || string.IsNullOrEmpty(methodName)) return;
            var owners = target is GameObject go ? go.GetComponents<Component>().Cast<object>() : new object[] { target };
            foreach (var owner in owners)
            {
                var method = owner.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
                if (method == null) continue;
                var parameters = method.GetParameters();
                object[] args;
                if (parameters.Length == 0) args = new object[0];
                else if (objectArgument != null) args = new object[] { objectArgument };
                else if (stringArgument != null && stringArgument.Length > 0 || _eventArgs.Length == 0)
                    args = new object[] { parameters[0].ParameterType == typeof(string) ? stringArgument : Convert.ChangeType(stringArgument, parameters[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
                else args = _eventArgs;
                method.Invoke(owner, args);
                return;
            }
            throw new MissingMethodException($"{target.name} has no method {methodName}");
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // Runtime listeners are not serialized, so a cloned event starts with none.
        [NonSerialized] private List<Delegate> m_Listeners;

        private List<Delegate> Listeners => m_Listeners ??= new List<Delegate>();

        protected void AddDelegate(Delegate _listener) { Listeners.Add(_listener); }

        protected void RemoveDelegate(Delegate _listener) { Listeners.Remove(_listener); }

        /// <summary>Removes the runtime listeners; the persistent calls stay.</summary>
        public void RemoveAllListeners() { Listeners.Clear(); }

        // The persistent calls run first. A copy is walked, so listeners may add or remove listeners while the event runs.
        protected Delegate[] Snapshot(params object[] _eventArgs)
        {
            foreach (var call in m_PersistentCalls) call.Invoke(_eventArgs);
            return Listeners.ToArray();
        }
    }
}
