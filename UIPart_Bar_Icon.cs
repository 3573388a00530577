/*
 * Draws a bar with an optional icon whose label shows the filled share as a percent out of 100.
 * UpdateValue stores the ratio in CurValue, then sizes the slider by lerping between zero and the
 * full width.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_Bar_Icon : MonoBehaviour {

    public Image icon;

    public RectTransform slider;

    public TextMeshProUGUI valueText;

    public UIPart_EventTrigger eventTrigger;

    public Vector2 fullSize;

    public float curValue = 0;

    public void UpdateValue(Sprite _icon, string _scoreName, float _curValue, float _maxValue) {
        icon.sprite = _icon;
        // Hides the icon when no sprite is given.
        icon.gameObject.SetActive(_icon != null);

        UpdateValue(_scoreName, _curValue, _maxValue);
    }


    public float CurValue {
        get { return curValue; }
        set {
            float oldCurValue = curValue;
            float newValue = value;
            // An unchanged ratio returns early. When the ratio drops, the width is reset to zero
            // before UpdateValue sets the new size.
            if (oldCurValue == newValue) {
                return;
            }

            curValue = newValue;

            //size值变小取最小极值
            if (newValue < oldCurValue) {
                slider.sizeDelta = new Vector2(0, fullSize.y);
            }
        }
    }

    public void UpdateValue(string _scoreName, float _curValue, float _maxValue) {
        CurValue = _curValue / _maxValue;

        // Lerp clamps the ratio to 0..1, so 30 of 40 gives 0.75 of the full width, while 50 of 40
        // gives the full width.
        float endSizeX = Mathf.Lerp(0, fullSize.x, CurValue);

        slider.sizeDelta = new Vector2(endSizeX, fullSize.y);
        // The percent is read back from the drawn width, so 0.75 gives "(75/100)".
        valueText.text = $"{_scoreName}({Mathf.FloorToInt(slider.sizeDelta.x / fullSize.x * 100)}/100)";
    }
}
