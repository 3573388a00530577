/*
 * Lets the player edit a name through callbacks supplied in the request. Opening fills the input
 * from GetName. Every edit is filtered by Check. Confirm passes the text to OnConfirm and closes
 * the view. Reset calls OnReset and reloads the name. OnClose runs whenever the view closes.
 */
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.UI;

public class UIRequest_NameEdit : UIRequest
{
    public Func<string> GetName { get; set; }
    public Action<string> OnConfirm { get; set; }
    public Action OnReset { get; set; }
    public Action OnClose { get; set; }
}
public class UI_NameEdit : UI_Base<UIRequest_NameEdit>
{
    public Button btnConfirm;
    public Button btnReset;
    public Button btnClose;
    public TMP_InputField inputField;
    protected override void OnInitInternal()
    {
        //确认
        btnConfirm.onClick.AddListener(() =>
        {
            Request.OnConfirm?.Invoke(inputField.text);
            UIManager.Instance.UnstackView<UI_NameEdit>();
        });
        //重置
        btnReset.onClick.AddListener(() =>
        {
            Request.OnReset?.Invoke();
            // OnReset runs first, so GetName returns the value after the reset. GetName is called
            // without a null check here and on open, so it must always be set, while the other
            // callbacks are optional.
            inputField.text = Request.GetName();
        });
        //关闭
        btnClose.onClick.AddListener(() =>
        {
            UIManager.Instance.UnstackView<UI_NameEdit>();
        });
        // Removing the listeners added at runtime before adding Check keeps it attached only once.
        inputField.onValueChanged.RemoveAllListeners();
        inputField.onValueChanged.AddListener(Check);
    }
    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        inputField.text = Request.GetName();
    }
    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        Request.OnClose?.Invoke();
    }

    private void Check(string text)
    {
        // Removes every character other than ASCII letters, digits, the CJK range U+4E00 to
        // U+9FA5, dot, underscore and hyphen: "a b!" becomes "ab". Writing the result back raises
        // onValueChanged again, but that pass finds nothing to remove, so it stops there.
        string v = Regex.Replace(text, "[^a-zA-Z0-9\u4e00-\u9fa5._-]", "");
        if (text != v)
        {
            inputField.text = v;
        }
    }
}
