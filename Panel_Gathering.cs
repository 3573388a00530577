/*
 * Floating gathering indicator for a building. On open and on each update, Refresh places it at
 * the request's GetPos, turns it to the main camera's local rotation, and shows the building's
 * gathering icon, its remaining-hour ratio as the fill and its count of internal units.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PanelRequest_Gathering : UIRequest
{
    public System.Func<Vector3> GetPos { get; set; }
    public Building Building { get; set; }
}

public class Panel_Gathering : Panel_Base<PanelRequest_Gathering>
{
    public Image iconImage;
    public Image fillImage;
    public TextMeshProUGUI humanCountText;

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

    public void Refresh()
    {
        this.transform.position = base.Request.GetPos();
        this.transform.rotation = Camera.main.transform.localRotation;

        this.iconImage.sprite = base.Request.Building.config.gathering.icon;
        // Image clamps fillAmount to 0..1, so a ratio outside that range shows as empty or full.
        this.fillImage.fillAmount = base.Request.Building.GatheringRemainHourRatio;
        this.humanCountText.text = base.Request.Building.unitContainerHandler.internalUnits.Count.ToString();
    }
}
