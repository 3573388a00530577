/*
 * Faith-coin shop screen where the player selects one of their supplies with a toggle and upgrades
 * it. currentShopSupply holds the selection. Toggle handlers set it, and RefreshFaithPointShop
 * redraws the cost, the upgrade button, the current and next-level detail views and every toggle
 * slot from it. Upgrading calls Samsara.I.UpgradeSupply, clears the selection and refreshes with a
 * reset that turns all toggles off. Closing unstacks the view and runs the request's OnClose
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_FaithShop : UI_Base<UIRequest_FaithShop>
{
    public Button btnShopClose;
    public Button btnShopUpgrade;
    public TextMeshProUGUI costShopUpgrade;
    public TextMeshProUGUI shopFaithPoint;
    public UIPart_DetailView shopCur;
    public UIPart_DetailView shopNext;
    public RectTransform shopSupplyObjs;
    public List<UIPart_SupplyToggle> shopSupplyUIs;
    public Config_Supply currentShopSupply;
    protected override void OnInitInternal()
    {
        this.btnShopClose.onClick.AddListener(() =>
        {
            UIManager.Instance.UnstackView<UI_FaithShop>();
        });
        this.btnShopUpgrade.onClick.AddListener(() =>
        {
            Samsara.I.UpgradeSupply(currentShopSupply);
            // The selection is cleared before the reset refresh, so both detail views and the
            // button show the unselected state afterwards.
            currentShopSupply = null;
            RefreshFaithPointShop(true);
            if (Config_Level.I.upgradeSkillSound != null)
            {
                SoundManager.Instance.PlaySoundEffect(Config_Level.I.upgradeSkillSound);
            }


        });
        // Passing true also collects toggles under inactive objects; the list order sets which
        // slot shows which supply.
        shopSupplyUIs = shopSupplyObjs.GetComponentsInChildren<UIPart_SupplyToggle>(true).ToList();
    }
    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        Request.OnClose?.Invoke();
    }
    protected override void OnOpenInternal()
    {
        RefreshFaithPointShop(true);
    }
    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        // The coin label is rewritten on each update call, so it tracks faithCoin without a full
        // refresh.
        this.shopFaithPoint.text = $"{Samsara.I.faithCoin}";
    }
    public void RefreshFaithPointShop(bool _isReset = false)
    {
        // int.MaxValue stands for no next level, which makes faithCoin >= _cost false, so the
        // button stays hidden.
        int _cost = int.MaxValue;
        this.costShopUpgrade.text = "";
        if (currentShopSupply != null)
        {
            int _level = currentShopSupply.Level;
            if (currentShopSupply.nextLevelSupply != null)
            {
                _cost = currentShopSupply.UpgradeCost;
                this.costShopUpgrade.text = $"{Config_LocalizedText.I.costTitle.Text.Text} : {_cost}";
                this.costShopUpgrade.color = Samsara.I.faithCoin >= _cost ? Color.white : Color.red;
            }
        }

        // Shown only when there is a selection, a next level exists and faithCoin covers the cost,
        // e.g. 30 coins against a cost of 50 hides it.
        this.btnShopUpgrade.gameObject.SetActive(currentShopSupply != null && currentShopSupply.nextLevelSupply != null && Samsara.I.faithCoin >= _cost);
        SetupSupplyWithDetailView(this.shopCur, currentShopSupply);
        SetupSupplyWithDetailView(this.shopNext, currentShopSupply?.nextLevelSupply);

        // Owned supplies are sorted by Order; each Value is the new flag shown by newTip.
        List<KeyValuePair<Config_Supply, bool>> _gotSupplies = Samsara.I.supplies.OrderBy((a) => { return a.Key.Order; }).ToList();
        for (int i = 0; i < this.shopSupplyUIs.Count; i++)
        {
            var shopUI = this.shopSupplyUIs[i];
            if (i < _gotSupplies.Count)
            {
                var supply = _gotSupplies[i];
                shopUI.Setup(supply.Key);
                shopUI.toggle.interactable = true;
                // Old handlers are removed before isOn is reset and a new handler is added, so
                // resetting fires no refresh and repeated refreshes never stack handlers.
                shopUI.toggle.onValueChanged.RemoveAllListeners();
                if (_isReset)
                {
                    shopUI.toggle.isOn = false;
                }
                shopUI.toggle.onValueChanged.AddListener((a) =>
                {
                    // Selecting clears the supply's new flag and stores it as the selection, and
                    // deselecting clears the selection; the refresh without reset leaves other
                    // toggles as they are and hides the new tip at once.
                    if (a)
                    {
                        //兼容旧式new
                        if (Samsara.I.supplies.ContainsKey(supply.Key))
                        {
                            Samsara.I.supplies[supply.Key] = false;
                        }
                        currentShopSupply = supply.Key;
                    }
                    else
                    {
                        currentShopSupply = null;
                    }
                    RefreshFaithPointShop();
                });
                shopUI.newTip.gameObject.SetActive(supply.Value);
            }
            else
            {
                // Slots beyond the owned supplies are emptied and made non-interactive.
                shopUI.toggle.interactable = false;
                shopUI.Setup(null);
                shopUI.newTip.gameObject.SetActive(false);
            }

        }
    }
    public void SetupSupplyWithDetailView(UIPart_DetailView _detailView, Config_Supply _supply)
    {
        _detailView.Setup(_supply);
        if (_supply != null)
        {
            // A callback is passed instead of a list, so the supply's secondary details are read
            // whenever it is invoked.
            _detailView.EventTrigger.SetDetail(null, () =>
            {
                return _supply.GetSecDetails();
            }, DetailDirection.Right, 2);
        }
        else
        {
            // With no supply, both detail callbacks are null, so the view has no detail to open.
            _detailView.EventTrigger.SetDetail(null, null, DetailDirection.Right, 2);
        }
    }
}
