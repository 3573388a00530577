/*
 * Draws a building entry with a tinted icon and a title. The icon is first set to its sprite's
 * native size, then shrunk to fit inside maxSize while keeping its aspect ratio.
 */
using GameModules.SoundModule;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPart_Building : MonoBehaviour {

    public Image icon;

    public TextMeshProUGUI title;

    public Vector2 maxSize;

    public SoundEffectConfig soundEnter;

    public UIPart_EventTrigger eventTrigger;

    public UIPart_EventTrigger EventTrigger {
        get {
            if (eventTrigger == null) {
                eventTrigger = gameObject.AddComponent<UIPart_EventTrigger>();
            }

            return eventTrigger;
        }
    }

    public void UpdateView(Sprite _icon, string _title, Color _color) {
        this.icon.sprite = _icon;
        this.icon.color = _color;
        this.title.text = _title;

        ResizeImageToFit(this.icon);
    }

    public void ResizeImageToFit(Image _image) {
        // Without a sprite the image keeps its current size.
        if (_image.sprite == null) return;

        var image = _image;
        image.SetNativeSize();
        var originalSize = image.sprite.rect.size;

        if (originalSize.x > maxSize.x || originalSize.y > maxSize.y) {
            // Uses the tighter of the two ratios. A 200 by 100 sprite in a 100 by 100 box scales
            // by 0.5 to 100 by 50, and sprites that already fit stay at native size.
            float scaleFactor = Mathf.Min(maxSize.x / originalSize.x, maxSize.y / originalSize.y);
            image.rectTransform.sizeDelta = originalSize * scaleFactor;
        }
    }
}
