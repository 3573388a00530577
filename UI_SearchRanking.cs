/*
 * Shows a paged ranking panel of units, societies or families from live game data. Toggles in
 * three groups select the category, the metric to rank by, and the sort direction. Each of these
 * toggles calls RefreshView and then RefreshList, always in that order. RefreshView decides which
 * metric toggles are shown, rebuilds and sorts the one data list that matches the category, resets
 * to the first page and works out the last page index. RefreshList then fills the fixed row slots
 * for the current page. Page buttons move CurPageIndex, and OnUpdateInternal enables or disables
 * them every frame.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_SearchRanking : UI_Base<UIRequest_SearchRanking>
{
    /// <summary>
    /// Maps each category to its toggle. OnInitInternal looks up the Unit entry with First, so that
    /// entry must exist or init throws.
    /// </summary>
    public List<SerializableKeyValue<RankingType, Toggle>> typeToggles;
    /// <summary>
    /// Maps each metric to its toggle. A tag can only be sorted on if it appears here, because
    /// sorting is gated by the dictionary that RefreshView builds from this list.
    /// </summary>
    public List<SerializableKeyValue<RankingTag, Toggle>> tagToggles;
    public Button btnClose;
    public Button featureSelector;
    public Button buffSelector;
    public Button prevPageBtn;
    public Button nextPageBtn;
    public Toggle AscendingOrderToggle;
    public Toggle DescendingOrderToggle;
    public TextMeshProUGUI pageText;
    public UIPart_Mod_DetailOptionsPopup selectorPopup;
    /// <summary>
    /// Fixed row slots. Their count is the page size, and RefreshList writes the i-th entry of the
    /// current page into slot i.
    /// </summary>
    public UIPart_Text3[] rankingItems;
    public RankingType CurSelectRankingType { get;set; }
    public RankingTag CurSelectRankingTag { get ; set; }
    public bool IsAscendingOrder { get; set; }
    /// <summary>
    /// With 10 slots, page 0 holds ranks 1–10 and page 1 holds ranks 11–20.
    /// </summary>
    public int PageShowCount => rankingItems.Length;
    /// <summary>
    /// Holds the zero-based index of the last page, not the number of pages. The page label shows
    /// PageCount + 1, and 0 also covers an empty list.
    /// </summary>
    public int PageCount { get; set; }
    public int CurPageIndex { get; set; }
    /// <summary>
    /// Only one of these three lists is filled after RefreshView, chosen by category. RefreshList
    /// renders the first one that is not empty.
    /// </summary>
    public List<UnitBase> UnitBases { get;set; } = new List<UnitBase>();
    public List<Society> Societies { get; set; } = new List<Society>();
    public List<Family> Families { get; set; } = new List<Family>();
    public List<Config_Feature> Features { get;set; } = new List<Config_Feature>();
    public List<Config_Buff> Buffs { get; set; } = new List<Config_Buff>();
    /// <summary>
    /// Listeners are attached before the initial toggles are set, so setting those toggles below
    /// can already fire the handlers and fill the panel.
    /// </summary>
    protected override void OnInitInternal()
    {
        // 关闭按钮
        btnClose.onClick.AddListener(() =>
        {
            UIManager.Instance.UnstackView<UI_SearchRanking>();
        });

        // 翻页按钮
        prevPageBtn.onClick.AddListener(() =>
        {
            // The index is clamped at 0, so pressing this on the first page just redraws page 0.
            CurPageIndex--;
            if(CurPageIndex < 0) CurPageIndex = 0;
            RefreshList();
        });
        nextPageBtn.onClick.AddListener(() =>
        {
            CurPageIndex++;
            // The clamp is to PageCount itself, because it is the last valid index. With PageCount
            // 2, pressing this on page 2 stays on page 2.
            if(CurPageIndex >= PageCount) CurPageIndex = PageCount;
            RefreshList();
        });
        // 分类按钮
        foreach(var pair in typeToggles)
        {
            // Copied into a local so each toggle's handler keeps its own category.
            RankingType type = pair.key;
            pair.value.onValueChanged.AddListener((a) =>
            {
                // Only the event for a toggle turning on acts. A toggle switching off does nothing
                // and causes no second refresh.
                if(a)
                {
                    CurSelectRankingType = type;
                    // Passing true picks a new default metric, because the old one may be hidden
                    // for the new category.
                    RefreshView(true);
                    RefreshList();
                }
            });
        }
        foreach(var pair in tagToggles)
        {
            RankingTag tag = pair.key;
            pair.value.onValueChanged.AddListener((a) =>
            {
                if(a)
                {
                    CurSelectRankingTag = tag;
                    // Passing false keeps the chosen tag but still re-gathers and re-sorts the
                    // data, and resets to page 0.
                    RefreshView(false);
                    RefreshList();
                }
            });
        }

        // 排序按钮
        AscendingOrderToggle.onValueChanged.AddListener((a) =>
        {
            if(a)
            {
                // Changing the direction rebuilds and re-sorts the list from scratch, so the view
                // goes back to the first page.
                IsAscendingOrder = true;
                RefreshView(false);
                RefreshList();
            }
        });
        DescendingOrderToggle.onValueChanged.AddListener((a) =>
        {
            if(a)
            {
                IsAscendingOrder = false;
                RefreshView(false);
                RefreshList();
            }
        });
        // If this changes the toggle's state, its handler runs at once and sets IsAscendingOrder
        // to false before any data is shown.
        DescendingOrderToggle.isOn = true;
        // The type is set directly as well, so it is Unit even if the toggle below is already on
        // and fires no event.
        CurSelectRankingType = RankingType.Unit;
        // Turning the Unit toggle on runs its handler, which calls RefreshView(true) and selects
        // the first metric allowed for Unit.
        typeToggles.First(a => a.key == RankingType.Unit).value.isOn = true;
    }
    protected override void OnOpenInternal()
    {
        base.OnOpenInternal();
        // Each time the panel opens, the metric resets and the data is fetched again, so rankings
        // reflect the current game state.
        RefreshView(true);
        RefreshList();
    }
    protected override void OnCloseInternal()
    {
        base.OnCloseInternal();
        // The callback is optional; a null OnClose is skipped.
        Request.OnClose?.Invoke();
    }
    protected override void OnUpdateInternal()
    {
        base.OnUpdateInternal();
        // Recomputed every frame, so the buttons follow page changes made anywhere. Next is
        // disabled on page PageCount, the last index.
        prevPageBtn.interactable = CurPageIndex > 0;
        nextPageBtn.interactable = CurPageIndex < PageCount;
    }

    // isResetTag: 是否将筛选设为默认
    public void RefreshView(bool isResetTag)
    {
        // Records, for every tag in tagToggles, whether it applies to the current category. This
        // both hides toggles and gates the sort below.
        Dictionary<RankingTag, bool> ableSelections = new Dictionary<RankingTag, bool>();
        foreach(var pair in tagToggles)
        {
            RankingTag tag = pair.key;
            Toggle toggle = pair.value;
            // Any tag missing from the switch stays false, so it is hidden and never chosen as a
            // default.
            bool on = false;
            switch(tag)
            {
                case RankingTag.FightPower:
                case RankingTag.AttackPower:
                case RankingTag.DefentPower:
                case RankingTag.Lifetime:
                    // The combined Unit category offers only the combat and lifetime metrics that
                    // humans, beasts and derivants share. Strength, Charm and Wisdom are for Human
                    // only.
                    on = CurSelectRankingType == RankingType.Human || CurSelectRankingType == RankingType.Beast || CurSelectRankingType == RankingType.Derivant || CurSelectRankingType == RankingType.Unit;
                    break;
                case RankingTag.Strength:
                case RankingTag.Charm:
                case RankingTag.Wisdom:
                    on = CurSelectRankingType == RankingType.Human;
                    break;
                case RankingTag.TotalFightPower:
                case RankingTag.PerFightPower:
                case RankingTag.Population:
                case RankingTag.PerLifetime:
                case RankingTag.TechValue:
                case RankingTag.PriceIndex:
                case RankingTag.SocietyWealth:
                case RankingTag.SocietyPerWealth:
                    on = CurSelectRankingType == RankingType.Society;
                    break;
                case RankingTag.FamilyWealth:
                case RankingTag.FamilyPerWealth:
                case RankingTag.FamilyPopulation:
                    on = CurSelectRankingType == RankingType.Family;
                    break;
            }
            // The toggle's parent object is toggled, so the toggle and whatever sits beside it
            // under that parent hide together.
            toggle.transform.parent.gameObject.SetActive(on);
            ableSelections[tag] = on;
        }
        if(isResetTag)
        {
            // First throws if no tag is allowed for the category. Each category needs at least one
            // matching tag in tagToggles.
            KeyValuePair<RankingTag,bool> pair = ableSelections.First(a => a.Value == true);
            CurSelectRankingTag = pair.Key;
            // Without notify, the tag handler does not run, so RefreshView and RefreshList are not
            // called again from inside this call.
            tagToggles.First(a => a.key == CurSelectRankingTag).value.SetIsOnWithoutNotify(true);
        }

        // New lists are created instead of cleared, so the two categories not selected end up
        // empty. That lets the code below tell them apart by count.
        UnitBases = new List<UnitBase>();
        Societies = new List<Society>();
        Families = new List<Family>();

        // 重新获取原始数据
        switch(CurSelectRankingType)
        {
            case RankingType.Human:
                // Units are taken only from the level's main world.
                foreach(Human unitBase in UnitControl.I.GetAllHumans(new List<Config_World> { Config_Level.I.mainWorld }))
                {
                    UnitBases.Add(unitBase);
                }
                break;
            case RankingType.Beast:
                foreach(Beast unitBase in UnitControl.I.GetAllBeasts(new List<Config_World> { Config_Level.I.mainWorld }))
                {
                    UnitBases.Add(unitBase);
                }
                break;
            case RankingType.Derivant:
                foreach(Derivant unitBase in UnitControl.I.GetAllDerivants(new List<Config_World> { Config_Level.I.mainWorld }))
                {
                    UnitBases.Add(unitBase);
                }
                break;
            case RankingType.Society:
                // Only societies and families with isAlive set are ranked.
                foreach(Society society in SocietyControl.GetSocieties(a => a.isAlive))
                {
                    Societies.Add(society);
                }
                break;
            case RankingType.Family:
                foreach(Family family in SocietyControl.GetFamilies(a => a.isAlive))
                {
                    Families.Add(family);
                }
                break;
            case RankingType.Unit:
                // The combined category appends humans, then beasts, then derivants. Since OrderBy
                // is stable, units with equal values keep that order.
                foreach(Human unitBase in UnitControl.I.GetAllHumans(new List<Config_World> { Config_Level.I.mainWorld }))
                {
                    UnitBases.Add(unitBase);
                }
                foreach(Beast unitBase in UnitControl.I.GetAllBeasts(new List<Config_World> { Config_Level.I.mainWorld }))
                {
                    UnitBases.Add(unitBase);
                }
                foreach(Derivant unitBase in UnitControl.I.GetAllDerivants(new List<Config_World> { Config_Level.I.mainWorld }))
                {
                    UnitBases.Add(unitBase);
                }
                break;
        }
        // 排序
        if(ableSelections.ContainsKey(CurSelectRankingTag))
        {
            // Each case reorders only the list that belongs to its metric. A tag from another
            // category would sort an empty list and change nothing.
            switch(CurSelectRankingTag)
            {
                case RankingTag.FightPower:
                    // OrderBy and OrderByDescending are stable and ToList materialises the result.
                    // For ties, the earlier gathered unit ranks higher in either direction.
                    UnitBases = (IsAscendingOrder ? UnitBases.OrderBy(a => a.unitLinker.BattlePower) : UnitBases.OrderByDescending(a => a.unitLinker.BattlePower)).ToList();
                    break;
                case RankingTag.AttackPower:
                    UnitBases = (IsAscendingOrder ? UnitBases.OrderBy(a => a.unitLinker.GetDamage().finial) : UnitBases.OrderByDescending(a => a.unitLinker.GetDamage().finial)).ToList();
                    break;
                case RankingTag.DefentPower:
                    UnitBases = (IsAscendingOrder ? UnitBases.OrderBy(a => a.unitLinker.GetArmor().finial) : UnitBases.OrderByDescending(a => a.unitLinker.GetArmor().finial)).ToList();
                    break;
                case RankingTag.Strength:
                    UnitBases = (IsAscendingOrder ? UnitBases.OrderBy(a => a.unitLinker.attributeHandler.Strength) : UnitBases.OrderByDescending(a => a.unitLinker.attributeHandler.Strength)).ToList();
                    break;
                case RankingTag.Charm:
                    UnitBases = (IsAscendingOrder ? UnitBases.OrderBy(a => a.unitLinker.attributeHandler.Charm) : UnitBases.OrderByDescending(a => a.unitLinker.attributeHandler.Charm)).ToList();
                    break;
                case RankingTag.Wisdom:
                    UnitBases = (IsAscendingOrder ? UnitBases.OrderBy(a => a.unitLinker.attributeHandler.Wisdom) : UnitBases.OrderByDescending(a => a.unitLinker.attributeHandler.Wisdom)).ToList();
                    break;
                case RankingTag.Lifetime:
                    UnitBases = (IsAscendingOrder ? UnitBases.OrderBy(a => a.unitLinker.attributeHandler.Lifetime) : UnitBases.OrderByDescending(a => a.unitLinker.attributeHandler.Lifetime)).ToList();
                    break;
                case RankingTag.TotalFightPower:
                    Societies = (IsAscendingOrder ? Societies.OrderBy(a => a.totalBattlePower) : Societies.OrderByDescending(a => a.totalBattlePower)).ToList();
                    break;
                case RankingTag.PerFightPower:
                    Societies = (IsAscendingOrder ? Societies.OrderBy(a => a.battlePowerPerHuman) : Societies.OrderByDescending(a => a.battlePowerPerHuman)).ToList();
                    break;
                case RankingTag.Population:
                    Societies = (IsAscendingOrder ? Societies.OrderBy(a => a.humans.Count) : Societies.OrderByDescending(a => a.humans.Count)).ToList();
                    break;
                case RankingTag.PerLifetime:
                    Societies = (IsAscendingOrder ? Societies.OrderBy(a => a.lifeTimePerHuman) : Societies.OrderByDescending(a => a.lifeTimePerHuman)).ToList();
                    break;
                case RankingTag.SocietyWealth:
                    Societies = (IsAscendingOrder ? Societies.OrderBy(a => a.totalWealth) : Societies.OrderByDescending(a => a.totalWealth)).ToList();
                    break;
                case RankingTag.SocietyPerWealth:
                    Societies = (IsAscendingOrder ? Societies.OrderBy(a => a.wealthPerHuman) : Societies.OrderByDescending(a => a.wealthPerHuman)).ToList();
                    break;
                case RankingTag.PriceIndex:
                    Societies = (IsAscendingOrder ? Societies.OrderBy(a => a.priceIndex) : Societies.OrderByDescending(a => a.priceIndex)).ToList();
                    break;
                case RankingTag.TechValue:
                    Societies = (IsAscendingOrder ? Societies.OrderBy(a => a.techValue) : Societies.OrderByDescending(a => a.techValue)).ToList();
                    break;
                case RankingTag.FamilyWealth:
                    Families = (IsAscendingOrder ? Families.OrderBy(a => a.wealth) : Families.OrderByDescending(a => a.wealth)).ToList();
                    break;
                case RankingTag.FamilyPerWealth:
                    Families = (IsAscendingOrder ? Families.OrderBy(a => a.wealthPerHuman) : Families.OrderByDescending(a => a.wealthPerHuman)).ToList();
                    break;
                case RankingTag.FamilyPopulation:
                    Families = (IsAscendingOrder ? Families.OrderBy(a => a.UnitCount) : Families.OrderByDescending(a => a.UnitCount)).ToList();
                    break;
            }
        }

        //根据实际数据更新页数
        CurPageIndex = 0;
        // The count comes from the first non-empty list, which is the only one filled for the
        // category.
        int maxCount = 0;
        if(UnitBases.Count > 0) 
        {
            maxCount = UnitBases.Count;
        }
        else if(Societies.Count > 0)
        {
            maxCount = Societies.Count;
        }
        else if(Families.Count > 0) 
        {
            maxCount= Families.Count;
        }
        if(maxCount > 0)
        {
            // Yields the last zero-based page index. With 10 slots and 25 entries, 25 % 10 = 5, so
            // PageCount is 25 / 10 = 2 (pages 0–2). With 20 entries the remainder is 0, so
            // PageCount is 20 / 10 − 1 = 1, avoiding an empty third page.
            PageCount = (maxCount % PageShowCount == 0) ? (maxCount / PageShowCount - 1) : (maxCount / PageShowCount); 
        }
        else
        {
            // With no data, PageCount stays 0, so the label reads 1/1 and both page buttons end up
            // disabled.
            PageCount = 0;
        }
    }
    /// <summary>
    /// Renders the current page from whichever list RefreshView filled. It reads
    /// CurSelectRankingTag to choose which value to show, so it must run after RefreshView has set
    /// the lists, order and page count.
    /// </summary>
    public void RefreshList()
    {
        // Both numbers shift to 1-based. Page index 0 with PageCount 2 shows 1/3.
        pageText.text = $"{CurPageIndex + 1}/{PageCount + 1}";

        if(UnitBases.Count > 0)
        {
            List<int> curRankings = new List<int>();
            List<UnitBase> curDatasInPage = new List<UnitBase>();
            // 确定数据
            for(int i = CurPageIndex * PageShowCount; i < CurPageIndex *PageShowCount + PageShowCount; i++)
            {
                // Entries are clipped to the list size, so the last page can hold fewer items than
                // there are slots.
                if(i < UnitBases.Count)
                {
                    // The absolute index is kept so ranks continue across pages. With 10 slots,
                    // page 2 covers indices 20–29 and shows ranks 21–30.
                    curRankings.Add(i);
                    curDatasInPage.Add(UnitBases[i]);
                }
            }
            //更新UI
            for(int i = 0; i < PageShowCount; i++)
            {
                UIPart_Text3 item = rankingItems[i];
                // Every slot is hidden first, so slots beyond the page's data stay hidden after a
                // shorter page.
                item.gameObject.SetActive(false);
                if(i < curDatasInPage.Count)
                {
                    item.gameObject.SetActive(true);
                    var objc = curDatasInPage[i];
                    string ranking = (curRankings[i] + 1).ToString();
                    string name = objc.DisplayName;
                    string value = "";
                    switch(CurSelectRankingTag)
                    {
                        case RankingTag.FightPower:
                            // The "0.#" format shows at most one decimal place, so 12.34 displays
                            // as 12.3 and 12.0 as 12.
                            value = objc.unitLinker.BattlePower.ToString("0.#");
                            break;
                        case RankingTag.AttackPower:
                            value = objc.unitLinker.GetDamage().finial.ToString("0.#");
                            break;
                        case RankingTag.DefentPower:
                            value = objc.unitLinker.GetArmor().finial.ToString("0.#");
                            break;
                        case RankingTag.Strength:
                            int key = objc.unitLinker.attributeHandler.Strength;
                            // An int formatted with "0.#" prints as a plain whole number.
                            value = key.ToString("0.#");
                            break;
                        case RankingTag.Charm:
                            int key2 = objc.unitLinker.attributeHandler.Charm;
                            value = key2.ToString("0.#");
                            break;
                        case RankingTag.Wisdom:
                            int key3 = objc.unitLinker.attributeHandler.Wisdom;
                            value = key3.ToString("0.#");
                            break;
                        case RankingTag.Lifetime:
                            int key4 = objc.unitLinker.attributeHandler.Lifetime;
                            value = key4.ToString("0.#");
                            break;
                    }
                    // Any tag not handled above leaves the value text empty.
                    item.UpdateValue(ranking, name,value);

                    // Assigning the handler, rather than adding one, replaces the slot's previous
                    // handler, so reused slots do not pile up callbacks across refreshes.
                    item.EventTrigger.OnPointerClick = (a) => { UIManager.Instance.GetView<UI_LevelHud>().StartRead(objc); };
                    // Passes a function that builds the Detail from the row's object, so the title
                    // and description come from whatever that row now shows.
                    item.EventTrigger.SetDetail(() => new Detail
                    {
                        title = objc.DisplayName,
                        description = objc.Description.Text
                    }, null, DetailDirection.Down, _space: 2, _offset: new Vector2(x: 8, y: 0));
                }
            }
        }
        else if(Societies.Count > 0)
        {
            // Same paging and slot logic as the unit branch, applied to societies.
            List<int> curRankings = new List<int>();
            List<Society> curDatasInPage = new List<Society>();
            // 确定数据
            for(int i = CurPageIndex * PageShowCount; i < CurPageIndex *PageShowCount + PageShowCount; i++)
            {
                if(i < Societies.Count)
                {
                    curRankings.Add(i);
                    curDatasInPage.Add(Societies[i]);
                }
            }
            // 更新UI
            for(int i = 0 ; i < PageShowCount;i++)
            {
                UIPart_Text3 item = rankingItems[i];
                item.gameObject.SetActive(false);
                if(i < curDatasInPage.Count)
                {
                    item.gameObject.SetActive(true);
                    var society = curDatasInPage[i];
                    string ranking = (curRankings[i] + 1).ToString();
                    string name = society.DisplayName;
                    string value = "";
                    switch(CurSelectRankingTag)
                    {
                        case RankingTag.TotalFightPower:
                            value = society.totalBattlePower.ToString("0.#");
                            break;
                        case RankingTag.PerFightPower:
                            value = society.battlePowerPerHuman.ToString("0.#");
                            break;
                        case RankingTag.Population:
                            int key = society.humans.Count;
                            // Population is a count, formatted with no decimals.
                            value = key.ToString("0");
                            break;
                        case RankingTag.PerLifetime:
                            value = society.lifeTimePerHuman.ToString("0.#");
                            break;
                        case RankingTag.PriceIndex:
                            value = society.priceIndex.ToString("0.#");
                            break;
                        case RankingTag.TechValue:
                            // The tech value is rounded to a whole number for display.
                            value = society.techValue.ToString("0");
                            break;
                        case RankingTag.SocietyPerWealth:
                            // Wealth values use their own Format extension, not the "0.#" pattern.
                            value = society.wealthPerHuman.Format();
                            break;
                        case RankingTag.SocietyWealth:
                            value = society.totalWealth.Format();
                            break;
                    }
                    item.UpdateValue(ranking, name,value);

                    item.EventTrigger.OnPointerClick = (a) => { UIManager.Instance.GetView<UI_LevelHud>().StartRead(society); };
                    item.EventTrigger.SetDetail(() => new Detail
                    {
                        title = society.DisplayName,
                        description = society.Description.Text
                    }, null, DetailDirection.Down, _space: 2, _offset: new Vector2(x: 8, y: 0));
                }
            }
        }
        else if(Families.Count > 0)
        {
            // Same paging and slot logic, applied to families.
            List<int> curRankings = new List<int>();
            List<Family> curDatasInPage = new List<Family>();
            // 确定数据
            for(int i = CurPageIndex * PageShowCount; i < CurPageIndex * PageShowCount + PageShowCount; i++)
            {
                if(i < Families.Count)
                {
                    curRankings.Add(i);
                    curDatasInPage.Add(Families[i]);
                }
            }
            // 更新UI
            for(int i = 0; i < PageShowCount;i++)
            {
                UIPart_Text3 item = rankingItems[i];
                item.gameObject.SetActive(false);
                if(i < curDatasInPage.Count)
                {
                    item.gameObject.SetActive(true);
                    var family = curDatasInPage[i];
                    string ranking = (curRankings[i] + 1).ToString();
                    string name = family.DisplayName;
                    string value = "";
                    switch(CurSelectRankingTag)
                    {
                        case RankingTag.FamilyWealth:
                            value = family.wealth.ToString("0.#");
                            break;
                        case RankingTag.FamilyPerWealth:
                            value = family.wealthPerHuman.ToString("0.#");
                            break;
                        case RankingTag.FamilyPopulation:
                            int key = family.UnitCount;
                            // The member count is shown in the default integer format.
                            value = key.ToString();
                            break;
                    }
                    item.UpdateValue(ranking, name,value);

                    item.EventTrigger.OnPointerClick = (a) => { UIManager.Instance.GetView<UI_LevelHud>().StartRead(family); };
                    item.EventTrigger.SetDetail(() => new Detail
                    {
                        title = family.DisplayName,
                        description = family.Description.Text
                    }, null, DetailDirection.Down, _space: 2, _offset: new Vector2(x: 8, y: 0));
                }
            }
        }
        else
        {
            // With all three lists empty, no row is shown, whatever page index is set.
            for(int i = 0; i < PageShowCount;i++)
            {
                UIPart_Text3 item = rankingItems[i];
                item.gameObject.SetActive(false);
            }
        }
    }
}
