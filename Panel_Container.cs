/*
 * Floating panel that, on open and on every update, moves to the request's GetPos result, copies
 * the main camera's local rotation so it faces the view, and shows the GetCount value.
 */
using TMPro;
using UnityEngine;

public class Panel_Container : Panel_Base<PanelRequest_Container>
{
    public GameObject highlightObj;
    public TextMeshProUGUI numText;

    protected override void OnInitInternal() { }

    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        Refresh();
    }

    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        Refresh();
    }

    private void Refresh()
    {
        this.transform.position = base.Request.GetPos();
        this.transform.rotation = Camera.main.transform.localRotation;
        this.numText.text = Request.GetCount().ToString();
    }
}
