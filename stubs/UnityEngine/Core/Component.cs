// Stand-in for UnityEngine.Component: the link to its GameObject and the component look-ups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        public override string name { get => m_gameObject?.name; set => m_gameObject.name = value; }
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public bool CompareTag(string _tag) => m_gameObject.CompareTag(_tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentInParent<T>(includeInactive);

        internal virtual void DestroyComponent()
        {
            m_destroyed = true;
            m_gameObject?.m_components.Remove(this);
        }
    }

    public partial class Behaviour : Component
    {
        [NonSerialized] internal bool m_awoken, m_enabledSent, m_started;
        bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_gameObject == null || !m_gameObject.activeInHierarchy) return;
                if (value) { SendAwake(); if (!m_enabledSent) SendEnable(); }
                else if (m_enabledSent) SendDisable();
            }
        }

        public bool isActiveAndEnabled => m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;

        internal bool IsLive => m_enabledSent && !m_destroyed;

        internal void SendAwake()
        {
            if (m_awoken) return;
            m_awoken = true;
            PlayerLoop.Register(this);
            PlayerLoop.Send(this, "Awake");
        }

        internal void SendEnable()
        {
            if (m_destroyed) return;
            m_enabledSent = true;
            PlayerLoop.Send(this, "OnEnable");
        }

        internal void SendDisable()
        {
            m_enabledSent = false;
            PlayerLoop.Send(this, "OnDisable");
        }

        internal override void DestroyComponent()
        {
            if (m_destroyed) return;
            if (m_enabledSent) SendDisable();
            PlayerLoop.StopCoroutinesOf(this);
            if (m_awoken) PlayerLoop.Send(this, "OnDestroy");
            base.DestroyComponent();
            PlayerLoop.Unregister(this);
        }
    }
}
