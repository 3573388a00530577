/*
 * Drives an off-screen indicator made of a text label, an icon image and four arrows, of which
 * SetDirection shows the one for the given side.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class UIPart_OutScreenTip: MonoBehaviour {
    public enum Direction {
        Up,
        Down,
        Left,
        Right
    }
    public RectTransform rectTrans;
    public GameObject arrowUp;
    public GameObject arrowDown;
    public GameObject arrowLeft;
    public GameObject arrowRight;
    public TextMeshProUGUI text;
    public Image iconImage;
    public UIPart_EventTrigger eventTrigger;

    /// <summary>
    /// Adds a trigger component on first access when none was assigned in the inspector.
    /// </summary>
    public UIPart_EventTrigger EventTrigger {
        get {
            if(eventTrigger == null) {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    public void SetText(string _text) {
        text.text = _text;
    }

    /// <summary>
    /// Each arrow is set explicitly, so exactly one is active after the call.
    /// </summary>
    public void SetDirection(Direction _dir) {
        arrowUp.SetActive(_dir == Direction.Up);
        arrowDown.SetActive(_dir == Direction.Down);
        arrowLeft.SetActive(_dir == Direction.Left);
        arrowRight.SetActive(_dir == Direction.Right);
    }
}
