// Stand-in for UnityEngine.Events.UnityEventBase: the runtime listener list shared by all UnityEvents.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized, so a cloned event starts with none.
        [NonSerialized] private List<Delegate> m_Listeners;

        private List<Delegate> Listeners => m_Listeners ??= new List<Delegate>();

        protected void AddDelegate(Delegate _listener) { Listeners.Add(_listener); }

        protected void RemoveDelegate(Delegate _listener) { Listeners.Remove(_listener); }

        public void RemoveAllListeners() { Listeners.Clear(); }

        // A copy is walked, so listeners may add or remove listeners while the event runs.
        protected Delegate[] Snapshot() { return Listeners.ToArray(); }
    }
}
