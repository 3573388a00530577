// Stand-in for TMPro.TMP_InputField: an editable text raising onValueChanged and onEndEdit.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private string m_Text = "";
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private CharacterValidation m_CharacterValidation;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        /// <summary>
        /// Setting contentType here only stores it, while TMPro's setter also changes
        /// characterValidation and the line and keyboard types to match.
        /// </summary>
        public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
        public CharacterValidation characterValidation { get => m_CharacterValidation; set => m_CharacterValidation = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnValidateInput onValidateInput { get; set; }
        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set
            {
                string newText = value ?? "";
                if (m_Text == newText) return;
                // TMPro passes each assigned character through onValidateInput or the
                // characterValidation rule before storing it, but this stub stores the text
                // unfiltered.
                m_Text = newText;
                ForceLabelUpdate();
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        // Shows the current text on the label.
        public void ForceLabelUpdate()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
        }

        public void ActivateInputField() { isFocused = true; }

        // Ending an edit raises onEndEdit with the text, as leaving the field does.
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }
    }
}
