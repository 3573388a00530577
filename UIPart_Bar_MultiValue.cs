/*
 * Draws a segmented bar. Awake collects every LayoutElement under contentObj along with its text
 * and image. UpdateValue fills one segment per data entry with a label, colour and flexible width,
 * and hides the segments left over. The text under the row is set separately from the segments.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_Bar_MultiValue : MonoBehaviour {

    public TextMeshProUGUI nameText;
    public GameObject contentObj;

    public TextMeshProUGUI valueText;

    public Button button;

    public UIPart_EventTrigger eventTrigger;

    public List<(TextMeshProUGUI, Image, LayoutElement)> contentElements;

    public UIPart_EventTrigger EventTrigger {
        get {
            if (eventTrigger == null) {
                eventTrigger = this.gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    private void Awake() {
        this.button.interactable = false;
        // Inactive children are included so hidden segments can be reused later; order follows the
        // hierarchy.
        contentElements = contentObj.GetComponentsInChildren<LayoutElement>(true)
            .Select(a => (a.GetComponentInChildren<TextMeshProUGUI>(true), a.GetComponent<Image>(), a)).ToList();
    }

    public void UpdateValue(string _title, string _text, List<(string, Color, float)> _data) {
        nameText.text = _title;
        UpdateValue(_text, _data);
    }

    public void UpdateValue(string _text, List<(string, Color, float)> _data) {
        for (int i = 0; i < contentElements.Count; i++) {
            // Entries beyond the number of segments are ignored: with 3 segments and 5 entries
            // only the first 3 show.
            if (i < _data.Count) {
                contentElements[i].Item2.gameObject.SetActive(true);
                contentElements[i].Item1.text = _data[i].Item1;
                contentElements[i].Item2.color = _data[i].Item2;
                // Flexible widths of 2 and 1 split the row's spare width about two thirds to one
                // third.
                contentElements[i].Item3.flexibleWidth = _data[i].Item3;
            } else {
                contentElements[i].Item2.gameObject.SetActive(false);
            }
        }

        valueText.text = _text;
    }
}
