// Stand-in for UnityEngine.UI.Toggle: an on/off widget, exclusive within its ToggleGroup.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get => m_IsOn; set => Set(value, true); }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                if (m_Group == value) return;
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                Join(true);
            }
        }

        protected override void OnEnable() { Join(false); }

        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
        }

        private void Join(bool sendCallback)
        {
            if (m_Group == null) return;
            m_Group.RegisterToggle(this);
            if (m_IsOn && IsActive()) m_Group.NotifyToggleOn(this, sendCallback);
        }

        // While the group and the toggle are active, turning one on turns the others off, and a
        // group that does not allow switching off keeps its last toggle on.
        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            bool grouped = m_Group != null && m_Group.isActiveAndEnabled && IsActive();
            // Unity keeps such a toggle on and still raises onValueChanged with true, but here the
            // call returns with no callback.
            if (grouped && !value && !m_Group.allowSwitchOff && !m_Group.AnyTogglesOn(this)) return;
            m_IsOn = value;
            if (grouped && value) m_Group.NotifyToggleOn(this, sendCallback);
            // Unity also fades the checkmark graphic in or out here, which this stub does not
            // have.
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }
}
