/*
 * Shows a readable object's scene icon at its native size and a selection marker. A dead marker
 * appears whenever the object's world differs from the level's main world, checked every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPart_Readable : MonoBehaviour {
    public Image iconImage;
    public Image selectSign;
    public GameObject deadSign;
    public UIPart_EventTrigger eventTrigger;
    public IReadable readable;

    private void Awake() {
        // Replaces any inspector assignment with the trigger found on this object.
        eventTrigger = GetComponent<UIPart_EventTrigger>();
    }

    public void Setup(IReadable _readable) {
        readable = _readable;
        iconImage.sprite = _readable.SceneIcon;
        iconImage.SetNativeSize();
    }

    public void SetSelectStatus(bool _status) {
        selectSign.gameObject.SetActive(_status);
    }

    private void Update() {
        deadSign.SetActive(readable.World != Config_Level.I.mainWorld);
    }
}
