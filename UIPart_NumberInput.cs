/*
 * Restricts a TextMeshPro input field to either a decimal from 0 to 1 or a whole number within an
 * inspector range. Keystrokes are filtered as they are typed. When editing ends, the text is
 * parsed, clamped and written back in a normalized form. The mode is applied on Awake and again on
 * every inspector change, so switching Mode in the editor rewires the field at once.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_InputField))]
public class UIPart_NumberInput : MonoBehaviour
{
    public enum InputMode
    {
        ZeroToOneFloat,
        Integer
    }

    [Header("Mode")]
    public InputMode Mode;

    [Header("Integer Mode")]
    public int MinInt = 0;
    public int MaxInt = 100;

    private TMP_InputField _input;
    /// <summary>
    /// Set while an end-edit handler rewrites the text, so a nested end-edit call during that
    /// rewrite is ignored.
    /// </summary>
    private bool _editing;

    void Awake()
    {
        _input = GetComponent<TMP_InputField>();
        ApplyMode();
    }

    void OnValidate()
    {
        if (_input == null)
            _input = GetComponent<TMP_InputField>();

        ApplyMode();
    }

    private void ApplyMode()
    {
        // Listeners are removed before being added, so repeated calls from Awake and OnValidate
        // never register them twice.
        _input.onValidateInput -= ValidateInput;
        _input.onEndEdit.RemoveListener(OnEndEdit);

        _input.onValidateInput += ValidateInput;
        _input.onEndEdit.AddListener(OnEndEdit);

        switch (Mode)
        {
            case InputMode.ZeroToOneFloat:
                _input.contentType = TMP_InputField.ContentType.DecimalNumber;
                _input.characterValidation = TMP_InputField.CharacterValidation.None;
                break;

            case InputMode.Integer:
                _input.contentType = TMP_InputField.ContentType.IntegerNumber;
                _input.characterValidation = TMP_InputField.CharacterValidation.None;
                break;
        }

        _input.ForceLabelUpdate();
    }

    /// <summary>
    /// Returning the null character rejects the keystroke. Digits always pass, a dot passes only in
    /// float mode and only if the text has none yet, and a minus sign is never accepted.
    /// </summary>
    private char ValidateInput(string text, int index, char ch)
    {
        switch (Mode)
        {
            case InputMode.ZeroToOneFloat:
                if (char.IsDigit(ch)) return ch;
                if (ch == '.' && !text.Contains(".")) return ch;
                break;

            case InputMode.Integer:
                if (char.IsDigit(ch)) return ch;
                break;
        }
        return '\0';
    }


    private void OnEndEdit(string value)
    {
        if (_editing) return;
        _editing = true;

        switch (Mode)
        {
            case InputMode.ZeroToOneFloat:
                HandleZeroOneFloat(value);
                break;

            case InputMode.Integer:
                HandleInteger(value);
                break;
        }

        _editing = false;
    }

    private void HandleZeroOneFloat(string value)
    {
        if (string.IsNullOrEmpty(value) || value == ".")
        {
            _input.text = "0";
            return;
        }

        if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
        {
            _input.text = "0";
            return;
        }

        // For example "1.25" clamps to 1 and is shown as "1", while "0.12345" becomes "0.123"
        // because the format keeps at most three decimals.
        f = Mathf.Clamp01(f);
        _input.text = f.ToString("0.###", CultureInfo.InvariantCulture);
    }

    private void HandleInteger(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            _input.text = MinInt.ToString();
            return;
        }

        if (!int.TryParse(value, out int i))
        {
            _input.text = MinInt.ToString();
            return;
        }

        // For example "250" with MaxInt 100 is written back as "100", and empty or unparsable text
        // becomes MinInt.
        i = Mathf.Clamp(i, MinInt, MaxInt);
        _input.text = i.ToString();
    }
}
