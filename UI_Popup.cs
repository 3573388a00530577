/*
 * Shows a general confirm/cancel dialog with the text from the request. Each button only invokes
 * its callback and never closes the view, so the callbacks must unstack it. A button is hidden
 * when its callback is null, and OnClose runs on close.
 */
using System;
using TMPro;
using UnityEngine.UI;

public class UIRequest_Popup : UIRequest
{
    public string Content { get; set; }
    public Action OnConfirm { get; set; }
    public Action OnCancel { get; set; }
    public Action OnClose { get; set; }
}
public class UI_Popup : UI_Base<UIRequest_Popup>
{
    public TextMeshProUGUI content;
    public Button btnConfirm;
    public Button btnCancel;
    protected override void OnInitInternal()
    {
        btnConfirm.onClick.AddListener(() =>
        {
            Request.OnConfirm?.Invoke();
        });
        btnCancel.onClick.AddListener(() =>
        {
            Request.OnCancel?.Invoke();
        });
    }
    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        content.text = Request.Content;
        // With neither callback set, the popup shows only text and has no button of its own to
        // close it.
        btnConfirm.gameObject.SetActive(Request.OnConfirm != null);
        btnCancel.gameObject.SetActive(Request.OnCancel != null);
    }
    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        Request.OnClose?.Invoke();
    }
}
