/*
 * Sends clicks to Game.I.OnAddWishlist. Each frame it shows the image for the current language:
 * "zh" gets the Chinese image, and every other code falls back to the English one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPart_AddWishlist : MonoBehaviour
{
    public Image imgEn;
    public Image imgZh;
    public Button btn;

    private void Awake()
    {
        btn = GetComponent<Button>();
        // Clearing first leaves exactly one click listener, even if listeners were set in the
        // inspector.
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() =>
        {
            Game.I.OnAddWishlist();
        });
    }

    private void Update()
    {
        // Skips the frame while the game singleton does not exist yet.
        if (Game.I == null)
        {
            return;
        }

        imgEn.gameObject.SetActive(false);
        imgZh.gameObject.SetActive(false);
        switch (Game.I.languageCode)
        {
            case "zh":
                imgZh.gameObject.SetActive(true);
                // targetGraphic follows the visible image so the button's colour transitions apply
                // to it.
                btn.targetGraphic = imgZh;
                break;
            case "en":
                imgEn.gameObject.SetActive(true);
                btn.targetGraphic = imgEn;
                break;
            default:
                imgEn.gameObject.SetActive(true);
                btn.targetGraphic = imgEn;
                break;
        }
    }
}
