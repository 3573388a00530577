/*
 * Shows a reward popup with a title and an optional icon. The confirm button invokes the request's
 * OnConfirm and does not close the view itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class UIRequest_RewardPopup : UIRequest
{
    public Sprite GodIcon { get; set; }
    public Sprite SupplyIcon { get; set; }
    public string Title { get; set; }
    public System.Action OnConfirm { get; set; }
}
public class UI_RewardPopup : UI_Base<UIRequest_RewardPopup>
{
    public TextMeshProUGUI title;
    public GameObject iconParent;
    public Image icon;
    public Button btnConfirm;
    protected override void OnInitInternal()
    {
        btnConfirm.onClick.AddListener(() =>
        {
            Request.OnConfirm?.Invoke();
        });
    }
    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        // The title and the reward icon are applied from the request.
        title.text = Request.Title;
        // GodIcon wins when both icons are set; with neither, the icon's parent is hidden.
        Sprite sprite = Request.GodIcon != null ? Request.GodIcon : Request.SupplyIcon;
        icon.sprite = sprite;
        iconParent.SetActive(sprite != null);
        btnConfirm.gameObject.SetActive(true);
    }
}
