/*
 * Draws a horizontal bar whose slider width is current over maximum times the full width. The
 * label reads like "HP(37/100)" with floored numbers. Awake records the slider's inspector size as
 * the full size and disables the optional button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_Bar : MonoBehaviour {

    public RectTransform slider;

    public TextMeshProUGUI valueText;

    public Button button;

    public Vector2 fullSize;

    private void Awake() {
        if (button != null) {
            button.interactable = false;
        }

        fullSize = slider.sizeDelta;
    }

    public void UpdateValue(string _scoreName, float _curValue, float _maxValue, bool _isShowMaxValue = true) {
        // An inactive bar skips the update entirely.
        if (!gameObject.activeInHierarchy) {
            return;
        }

        // The ratio is capped at 1 but not floored, so 150 of 100 still draws exactly full width.
        slider.sizeDelta = new Vector2(Mathf.Min(1, _curValue / _maxValue) * fullSize.x, fullSize.y);
        if (valueText != null) {
            if (_isShowMaxValue) {
                valueText.text = $"{_scoreName}({Mathf.FloorToInt(_curValue)}/{Mathf.FloorToInt(_maxValue)})";
            }
            else {
                valueText.text = $"{_scoreName}({Mathf.FloorToInt(_curValue)})";
            }
        }
    }
}
