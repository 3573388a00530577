/*
 * Per-unit floating panel that stacks optional parts: status icons, feature icons, and bars for
 * health, dying, ritual, crafting and ship crafting. Each part is switched on by a Show_ method
 * that adds its own key to DisableClose, and hiding the part removes the key. When DisableClose
 * reports false, the panel closes itself through UIManager. Feature visibility has a second layer,
 * DisableFeatureClose, whose keys decide whether the feature row is shown. Every update re-reads
 * the unit for the bars and hides any timed part whose show time plus duration has passed in level
 * hours.
 */
using GameModules.UIModule;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class PanelRequest_Unit : UIRequest
{
    public UnitBase Unit { get; set; }
}

public class Panel_Unit : Panel_Base<PanelRequest_Unit>
{
    public GameObject buffObj;
    public GameObject featureObj;

    /// <summary>
    /// Cached from the request on open. Every Show_ and Update_ method reads the unit through this
    /// field.
    /// </summary>
    public UnitBase unit;

    /// <summary>
    /// The keys held here are the reasons the panel stays open, one per visible part ("Hp",
    /// "Status", "Feature" and so on).
    /// </summary>
    public MultiBool DisableClose { get; } = new MultiBool();
    /// <summary>
    /// Its keys "Show" and "ShowDuration" are the two reasons the feature row can be visible. The
    /// handler in OnInitInternal mirrors this state into DisableClose under the key "Feature".
    /// </summary>
    public MultiBool DisableFeatureClose { get; } = new MultiBool();

    public bool hpActive;
    public bool craftActive;
    public bool craftShopActive;
    public bool ritualActive;

    public Vector3 pos;

    public float lastUpdateAllViewTime;
    public override float MinUpdateInterval => 0.5f;

    // Status
    public Transform trans_status;
    public List<PanelPart_Status> statusPanels;

    // Feature
    public Transform trans_feature;
    public List<PanelPart_Feature> featurePanels;
    /// <summary>
    /// Times are in level hours (Level.I.hourTime). A start value of float.MinValue puts show time
    /// plus duration far below any current time, so the part counts as expired until a Show_ call
    /// sets the start.
    /// </summary>
    public float showTime_feature = float.MinValue;
    /// <summary>
    /// Consulted only when above zero: with a duration of zero, the "ShowDuration" reason never
    /// expires on its own.
    /// </summary>
    public float showDuration_feature;

    // Hp
    public Transform trans_hp;
    public UIPart_Bar slider_hp;
    public float showTime_hp = float.MinValue;
    public float showDuration_hp;

    // Dying
    public Transform trans_dying;
    public UIPart_Bar slider_dying;

    // Ritual
    public Transform trans_ritual;
    public UIPart_Bar slider_ritual;
    public float showTime_ritual = float.MinValue;
    public float showDuration_ritual;

    // Craft
    public Transform trans_craft;
    public UIPart_Bar slider_craft;
    public Image icon_craft;
    public float showTime_craft = float.MinValue;
    public float showDuraction_craft;

    public Transform trans_craftShop;
    public UIPart_Bar slider_craftShop;
    public float showTime_craftShop = float.MinValue;
    public float showDuraction_craftShop;

    protected override void OnInitInternal()
    {
        Init_Feature();
        Init_Status();
        Init_Hp();
        Init_Dying();
        Init_Ritual();
        Init_Craft();
        Init_CraftShop();

        // Closing is driven by this handler: when a change leaves DisableClose false, the panel
        // asks UIManager to close it.
        DisableClose.AfterValueChange += (a) =>
        {
            if (!a)
            {
                UIManager.Instance.ClosePanel<Panel_Unit>(this);
            }
        };

        // Turns the feature row on or off and keeps the "Feature" key in DisableClose in step. On
        // true, SetTrue("Feature") must run before Update_Feature, because Update_Feature returns
        // early unless that key is present.
        DisableFeatureClose.AfterValueChange += (a) =>
        {
            if (!a)
            {
                trans_feature.gameObject.SetActive(false);
                DisableClose.SetFalse("Feature");
            }
            else
            {
                trans_feature.gameObject.SetActive(true);
                DisableClose.SetTrue("Feature");
                Update_Feature();
            }
        };
    }

    /// <summary>
    /// Resets a reused panel for the new unit. Both MultiBools are cleared and every part is hidden
    /// before the bars are refreshed, so parts left over from the previous unit start hidden.
    /// </summary>
    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();

        this.unit = Request.Unit;

        this.trans_feature.gameObject.SetActive(false);
        this.trans_status.gameObject.SetActive(false);
        DisableClose.Clear();
        DisableFeatureClose.Clear();

        Hide_Hp();
        Hide_Ritual();
        Hide_Status();
        Hide_Feature();
        HideDuration_Feature();

        Hide_Craft();
        Hide_CraftShop();

        // Copying the camera's local rotation makes the panel face the view, as the other floating
        // panels do.
        base.transform.rotation = Camera.main.transform.localRotation;
        SetPos(this.unit.unitLinker.GetPanelViewPos());

        Refresh();
        OnViewSizeChange();
    }

    /// <summary>
    /// Releasing every part unsubscribes it from its buff's or feature's OnEffect event, so effects
    /// on the old unit no longer replay animations on this panel.
    /// </summary>
    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();

        foreach (PanelPart_Status statusPanel in this.statusPanels)
        {
            statusPanel.Release();
        }

        foreach (PanelPart_Feature featurePanel in featurePanels)
        {
            featurePanel.Release();
        }
    }

    /// <summary>
    /// The hide checks run after Refresh. For example, Show_Hp(1) at hour 10 makes the bar expire
    /// once hourTime passes 11, and the next update after that calls Hide_Hp. Bars that were never
    /// shown fail this test at once, but their Hide_ methods return early on the active flag.
    /// </summary>
    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        Refresh();

        float currentHourTime = Level.I.hourTime;

        // The feature timeout applies only when a duration was given. It removes just the
        // "ShowDuration" reason, so a row shown through Show_Feature stays up.
        if (this.showDuration_feature > 0)
        {
            if (this.showTime_feature + this.showDuration_feature < currentHourTime)
            {
                HideDuration_Feature();
            }
        }

        if (this.showTime_hp + this.showDuration_hp < currentHourTime)
        {
            Hide_Hp();
        }

        if (this.showTime_ritual + this.showDuration_ritual < currentHourTime)
        {
            Hide_Ritual();
        }

        if (this.showTime_craft + this.showDuraction_craft < currentHourTime)
        {
            this.Hide_Craft();
        }

        if (showTime_craftShop + showDuraction_craftShop < currentHourTime)
        {
            this.Hide_CraftShop();
        }
    }

    /// <summary>
    /// Scale follows the unit's view size divided by 3, clamped to 1..4. A view size of 6 gives a
    /// scale of 2, 1.5 gives 1, and 15 gives 4.
    /// </summary>
    public void OnViewSizeChange()
    {
        this.transform.localScale = Mathf.Clamp(this.unit.unitLinker.ViewSize / 3f, 1, 4) * Vector3.one;
    }

    /// <summary>
    /// Writes the transform only when the position differs from the last one stored in pos.
    /// </summary>
    public void SetPos(Vector3 _newPos)
    {
        if (pos != _newPos)
        {
            pos = _newPos;
            transform.position = pos;
        }
    }

    void Refresh()
    {
        Update_Hp();
        Update_Dying();
        Update_Ritual();
        Update_Craft();
        Update_CraftShop();
    }

    #region Status

    void Init_Status()
    {
        // Includes inactive children so that hidden slots are still found. The list order decides
        // which slot shows which buff.
        statusPanels = GetComponentsInChildren<PanelPart_Status>(true).ToList();
        this.trans_status.gameObject.SetActive(false);
    }

    public void Show_Status()
    {
        trans_status.gameObject.SetActive(true);
        DisableClose.SetTrue("Status");
        Update_Status();
    }

    public void Hide_Status()
    {
        this.trans_status.gameObject.SetActive(false);
        DisableClose.SetFalse("Status");
    }

    /// <summary>
    /// Runs only while "Status" holds the panel open. Buffs are listed only for a unit whose view
    /// is active and that is alive, and only those with isResidentShow. Slot i gets the i-th kept
    /// buff, extra slots are hidden, and buffs beyond the slot count are not shown.
    /// </summary>
    public void Update_Status()
    {
        if (!DisableClose.Contains("Status"))
        {
            return;
        }

        var buffs = this.unit.unitLinker.buffHandler.buffs;

        var isShow = unit.unitLinker.unitViewHandler.isViewActive && unit.LifeStatus == LifeStatus.Alive;

        List<Buff> showBuffs = null;
        if (isShow && buffs.Count > 0)
        {
            showBuffs = new List<Buff>(buffs.Count);
            for (int i = 0; i < buffs.Count; i++)
            {
                var buff = buffs[i];
                if (!buff.config.isResidentShow)
                {
                    continue;
                }

                showBuffs.Add(buff);
            }
        }

        int length = showBuffs?.Count ?? 0;
        for (int i = 0; i < statusPanels.Count; i++)
        {
            var statusPanel = statusPanels[i];
            var active = i < length;
            // SetActive is called only when the state changes, and Setup only for a different
            // buff, so an unchanged row does no work.
            if (statusPanel.gameObject.activeSelf != active)
            {
                statusPanel.gameObject.SetActive(active);
            }

            if (active)
            {
                var buff = showBuffs[i];
                if (statusPanel.buff != buff)
                {
                    statusPanel.Setup(buff);
                }
            }
        }
    }

    #endregion

    #region Feature

    void Init_Feature()
    {
        featurePanels = GetComponentsInChildren<PanelPart_Feature>(true).ToList();
        this.trans_feature.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the feature row for _duration level hours from now. OnUpdateInternal removes this
    /// reason once that time passes.
    /// </summary>
    public void ShowDuration_Feature(float _duration)
    {
        showTime_feature = Level.I.hourTime;
        showDuration_feature = _duration;
        DisableFeatureClose.SetTrue("ShowDuration");
    }

    public void Show_Feature()
    {
        DisableFeatureClose.SetTrue("Show");
        Update_Feature();
    }

    public void HideDuration_Feature()
    {
        DisableFeatureClose.SetFalse("ShowDuration");
    }

    public void Hide_Feature()
    {
        DisableFeatureClose.SetFalse("Show");
    }

    /// <summary>
    /// Mirrors Update_Status for features. length is 0 when the unit has no feature handler or sits
    /// in a Container, which hides every slot. For example, 2 effect features and 4 slots show
    /// slots 0 and 1 and hide slots 2 and 3.
    /// </summary>
    void Update_Feature()
    {
        if (!DisableClose.Contains("Feature"))
        {
            return;
        }

        var unitCon = this.unit.unitLinker;
        var features = unitCon.featureHandler?.EffectFeatures;
        int length = features != null && unitCon.Container == null ? features.Count : 0;
        for (int i = 0; i < featurePanels.Count; i++)
        {
            var featurePanel = featurePanels[i];
            var active = i < length;
            if (featurePanel.gameObject.activeSelf != active)
            {
                featurePanel.gameObject.SetActive(active);
            }

            if (active)
            {
                var feature = features[i];
                if (featurePanel.Feature != feature)
                {
                    featurePanel.Setup(feature);
                }
            }
        }
    }

    #endregion

    #region Hp

    private void Init_Hp()
    {
        this.trans_hp.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the health bar for _duration level hours, 1 by default. Each call restarts the timer
    /// and adds the "Hp" key again.
    /// </summary>
    public void Show_Hp(float _duration = 1f)
    {
        showTime_hp = Level.I.hourTime;
        showDuration_hp = _duration;

        this.trans_hp.gameObject.SetActive(true);
        hpActive = true;
        DisableClose.SetTrue("Hp");
        Update_Hp();
    }

    public void Hide_Hp()
    {
        if (!this.hpActive)
        {
            return;
        }

        this.hpActive = false;
        this.trans_hp.gameObject.SetActive(false);
        DisableClose.SetFalse("Hp");
    }

    public void Update_Hp()
    {
        if (!this.hpActive)
        {
            return;
        }

        // A unit inside a Container keeps the "Hp" reason and the active flag, but its bar stays
        // hidden until it leaves.
        if (this.unit.unitLinker.Container == null)
        {
            var attHandler = this.unit.unitLinker.attributeHandler;
            this.slider_hp.UpdateValue(null, attHandler.Health, attHandler.HealthMax);
            this.trans_hp.gameObject.SetActive(true);
        }
        else
        {
            this.trans_hp.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Dying

    private void Init_Dying()
    {
        this.trans_dying.gameObject.SetActive(false);
    }

    public void Show_Dying()
    {
        trans_dying.gameObject.SetActive(true);
        DisableClose.SetTrue("Dying");
        Update_Dying();
    }

    public void Hide_Dying()
    {
        trans_dying.gameObject.SetActive(false);
        DisableClose.SetFalse("Dying");
    }

    /// <summary>
    /// The bar shows dyingHour minus the dying ticker's current value. With a dyingHour of 24 and a
    /// ticker of 6, it reads 18 of 24.
    /// </summary>
    void Update_Dying()
    {
        if (!DisableClose.Contains("Dying"))
        {
            return;
        }

        if (unit.unitLinker.Container == null)
        {
            var animalHandler = unit.unitLinker.animalHandler;
            this.slider_dying.UpdateValue(null, Config_Level.I.dyingHour - animalHandler.dyingTicker.currentValue
                , Config_Level.I.dyingHour);
            trans_dying.gameObject.SetActive(true);
        }
        else
        {
            trans_dying.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Ritual

    void Init_Ritual()
    {
        this.trans_ritual.gameObject.SetActive(false);
    }

    public void Show_Ritual(float _duration)
    {
        showTime_ritual = Level.I.hourTime;
        showDuration_ritual = _duration;

        this.trans_ritual.gameObject.SetActive(true);
        ritualActive = true;
        DisableClose.SetTrue("Ritual");
        Update_Ritual();
    }

    public void Hide_Ritual()
    {
        if (!this.ritualActive)
        {
            return;
        }

        this.ritualActive = false;
        this.trans_ritual.gameObject.SetActive(false);
        DisableClose.SetFalse("Ritual");
    }

    public void Update_Ritual()
    {
        if (!this.ritualActive)
        {
            return;
        }

        if (this.unit.unitLinker.Container == null)
        {
            // Assumes the unit is a Ritual. The bar shows the pray duration against the configured
            // maximum.
            var ritual = this.unit as Ritual;
            this.slider_ritual.UpdateValue(null, ritual.prayDurationHour, ritual.config.maxPrayDurationHour);
            this.trans_ritual.gameObject.SetActive(true);
        }
        else
        {
            this.trans_ritual.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Craft

    void Init_Craft()
    {
        this.trans_craft.gameObject.SetActive(false);
    }

    /// <summary>
    /// The timing is refreshed on every call, which pushes the expiry later. An already active bar
    /// then returns early, so "Craft" is not added again.
    /// </summary>
    public void Show_Craft(float _duraction = 1f)
    {
        this.showTime_craft = Level.I.hourTime;
        this.showDuraction_craft = _duraction;

        if (craftActive)
        {
            return;
        }
        craftActive = true;

        this.trans_craft.gameObject.SetActive(true);
        DisableClose.SetTrue("Craft");
        Update_Craft();
    }

    public void Hide_Craft()
    {
        if (!craftActive)
        {
            return;
        }
        craftActive = false;

        // Resets the bar to 0 of 1 so it starts empty when shown again.
        this.slider_craft.UpdateValue(null, 0, 1);
        this.trans_craft.gameObject.SetActive(false);
        DisableClose.SetFalse("Craft");
    }

    private void Update_Craft()
    {
        if (!craftActive)
        {
            return;
        }

        var unitCon = unit.unitLinker;

        var craftHandler = unitCon.craftHandler;
        // Without a handler or a recipe, the bar keeps its last values and visibility.
        if (craftHandler == null || craftHandler.recipe == null) return;

        this.slider_craft.UpdateValue(null, craftHandler.craftHour, craftHandler.recipe.hourCost);
        icon_craft.sprite = craftHandler.recipe.Icon;
        this.trans_craft.gameObject.SetActive(true);
    }

    #endregion

    #region CraftShip

    void Init_CraftShop()
    {
        this.trans_craftShop.gameObject.SetActive(false);
    }

    public void Show_CraftShip(float _duraction = 1f)
    {
        this.showTime_craftShop = Level.I.hourTime;
        this.showDuraction_craftShop = _duraction;

        this.trans_craftShop.gameObject.SetActive(true);
        DisableClose.SetTrue("CraftShop");

        this.craftShopActive = true;

        Update_CraftShop();
    }

    public void Hide_CraftShop()
    {
        if (!this.craftShopActive)
        {
            return;
        }

        this.craftShopActive = false;

        this.slider_craftShop.UpdateValue(null, 0, 1);
        this.trans_craftShop.gameObject.SetActive(false);
        DisableClose.SetFalse("CraftShop");
    }

    void Update_CraftShop()
    {
        if (!craftShopActive)
        {
            return;
        }

        var unitCon = unit.unitLinker;

        var craftHandler = unitCon.craftHandler;
        if (craftHandler == null || craftHandler.craftShip == null) return;

        this.slider_craftShop.UpdateValue(null, craftHandler.craftShipHour, craftHandler.craftShip.craftHourCost);
        this.trans_craftShop.gameObject.SetActive(true);
    }

    #endregion
}
