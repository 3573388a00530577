using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Sirenix.OdinInspector;
using UnityEngine;


public class Family : IReadable, IAbilityEffector
{
    public int                       id;
    public List<UnitBase>            parents           = new List<UnitBase>();
    public List<UnitBase>            children          = new List<UnitBase>();
    public Society                   society;
    public int                       money;
    public Dictionary<Config_Resource, int> resourceDict = new Dictionary<Config_Resource, int>();
    public Ticker                    forgetGiveUpSocietyTicker;
    public List<Society>             giveUpSocietyHistories = new List<Society>();
    public BuildingArea              buildingArea;
    public Building                  wildHouse;
    public float                     wealth;
    public float                     wealthPerHuman;
    public Config_Wealth             wealthConfig;
    public int                       age;
    public string                    displayName;
    public bool                      isAlive   = true;
    public bool                      isSelected;
    public EventLogs eventLogs = new EventLogs();

    public float GetWealth => society == null
            ? 0
            : (money + resourceDict.Sum(a => society.resourceMarkets[a.Key.index].SellPrice * a.Value) + (House == null ? 0 : House.Property.Value)) / society.priceIndex;

    public int UnitCount => parents.Count + children.Count;

    public Building House => buildingArea != null ? buildingArea.building : wildHouse;

    public string DisplayName => Level.I.customNameDict.TryGetValue(this, out string customName) ? customName : displayName;

    public UnitBase FamilyHead => GetUnits().FirstOrDefault();

    #region 统计

    public LocalizeText Description
    {
        get
        {
            var description = new LocalizeText() { content = "" };
            description.content += "{0}" + $"({GetUnits().Count})\n";
            description.AddSubText("0", Config_LocalizedText.I.uiTotalPopulation.Text);
            var houseName = House == null ? Config_LocalizedText.I.none.Text.Text : House.DisplayName;
            description.content += "{1}(" + $"{houseName}" + ")\n";
            description.AddSubText("1", Config_LocalizedText.I.uiHousing.Text);
            description.content += "{2}" + $"({money})\n";
            description.AddSubText("2", Config_LocalizedText.I.uiMoney.Text);
            description.content += "{3}" + $"({wealthConfig.DisplayName})\n";
            description.AddSubText("3", Config_LocalizedText.I.uiWealth.Text);
            return description;
        }
    }

    #endregion

    public void Init(List<UnitBase> _parent, List<UnitBase> _children)
    {
        OnCreateFamily(_parent, _children);
        forgetGiveUpSocietyTicker = new Ticker(Config_Level.I.familyUpdateCycleHour);
        UpdateWealth();
        RefreshName();
    }

    public void AfterDeserialize()
    {
        RefreshName();
    }

    public void RefreshName()
    {
        displayName = $"{FamilyHead?.unitLinker?.GetLastName()}{Config_LocalizedText.I.uiFamily.Text}";
    }

    #region Query

    public List<UnitBase> GetUnits()
    {
        var allUnits = new List<UnitBase>();
        allUnits.AddRange(parents);
        allUnits.AddRange(children);
        return allUnits;
    }


    public bool IsParent(UnitBase _unit)
    {
        return parents.Contains(_unit);
    }

    public bool IsChild(UnitBase _unit)
    {
        return children.Contains(_unit);
    }

    public string GetUnitRole(UnitBase _unit)
    {
        if (IsParent(_unit))
        {
            return Config_LocalizedText.I.uiParent.Text.Text ?? "";
        }

        if (IsChild(_unit))
        {
            return Config_LocalizedText.I.uiChild.Text.Text ?? "";
        }

        return Config_LocalizedText.I.uiError.Text.Text;
    }

    #endregion

    #region Update

    public void CycleUpdate()
    {
        forgetGiveUpSocietyTicker.Tick(Config_Level.I.forgetGiveUpSocietyHour, () => giveUpSocietyHistories.Clear());
        UpdateBuildingArea(false);
        UpdateWealth();
    }

    public void OnDayUpdate()
    {
        age++;
    }

    private void UpdateWealth()
    {
        if (society == null)
        {
            wealthConfig = ConfigTables.I.wealths.First();
            return;
        }

        wealth = GetWealth;
        wealthPerHuman = wealth / UnitCount;
        foreach (var _wealth in ConfigTables.I.wealths)
        {
            if (wealthPerHuman >= _wealth.range.x && wealthPerHuman < _wealth.range.y)
            {
                wealthConfig = _wealth;
                return;
            }
        }

        wealthConfig = ConfigTables.I.wealths.Last();
    }

    //买下到手花销 + 建筑分布离散度 + 上下班路途远近 + 建筑价格 + 宜居性加成 + 娱乐性加成
    private float GetBuyBuildingAreaIntention(BuildingArea _buildingArea)
    {
        var _money          = money + (buildingArea?.SellPrice ?? 0);
        var allUnits        = GetUnits();
        var workHouseValue  = allUnits.Sum(a =>
                                      {
                                          var workHouse = a.unitLinker.occupationHandler.workHouse;
                                          return workHouse == null ? 0 : ((Vector2)workHouse.CenterPos - _buildingArea.pos).magnitude;
                                      }
                              );
        var housePositionValue = allUnits.Sum(a => ((Vector2)a.CenterPos - _buildingArea.pos).magnitude);
        var buildingAreaPrice  = _buildingArea.familyOwner == this ? _buildingArea.SellPrice : _buildingArea.BuyPrice;
        var intention = Config_Level.I.buildingAreaBuyIntention.Evaluate(new[]
                                                                    {
                                                                            workHouseValue, housePositionValue, (float)buildingAreaPrice / _money,
                                                                            (float)_buildingArea.planningArea.livability,
                                                                            _buildingArea.building?.config?.restHealHealthModifier?.Modify(1) ?? 0
                                                                    }
                                                                );
        return intention;
    }

    private void SellBuildingArea()
    {
        var sellFeedback = buildingArea.SellPrice;
        AddMoney(sellFeedback);
        buildingArea.CancelOwner();
        var log = Config_LocalizedText.I.logSellBuildingArea.Text;
        log.AddSubText("0", sellFeedback.ToString());
        LogEvent(log);
    }

    public void UpdateBuildingArea(bool _isBuildComplete = true)
    {
        if (society != null)
        {
            var (buildingArea, intention) = society.idleResidenceBuildingAreas.MaxOf(_buildingArea => GetBuyBuildingAreaIntention(_buildingArea), true);
            var currentBuildingAreaIntention = this.buildingArea != null ? GetBuyBuildingAreaIntention(this.buildingArea) : 0;
            if (Level.I.levelRandom.Random((intention - currentBuildingAreaIntention)))
            {
                if (this.buildingArea != null)
                {
                    SellBuildingArea();
                }

                var buyFeedback = buildingArea.BuyPrice;
                CostMoney(buyFeedback);
                buildingArea.SetOwner(this);

                var log = Config_LocalizedText.I.logBuyNewBuildingArea.Text;
                log.AddSubText("0", buyFeedback.ToString());
                LogEvent(log);
            }
        }

        //卖掉空地段的意志==（空地段售价÷家庭当前资产）
        if (buildingArea != null)
        {
            var intention = Config_Level.I.buildingAreaSellIntention.Evaluate(new[] { (float)buildingArea.SellPrice / Mathf.Max(1, money) });
            if (Level.I.levelRandom.Random(intention) || !buildingArea.isBuildable)
            {
                SellBuildingArea();
            }
            else if (buildingArea.building == null)
            {
                foreach (var baseHouseBuilding in ConfigTables.I.baseHouseBuildings)
                {
                    var buildResources = baseHouseBuilding.GetBuildResources(society);
                    if (baseHouseBuilding.IsUnlock(society) && CheckResources(buildResources))
                    {
                        float resourcesPrice = GetResourcesPrice(buildResources);
                        var buildNewBuildingIntention = Config_Level.I.houseBuildIntention.Evaluate(new[] { resourcesPrice / Mathf.Max(1, money) });
                        if (Level.I.levelRandom.Random(buildNewBuildingIntention) && buildingArea.CanBuild(baseHouseBuilding))
                        {
                            CostResources(buildResources);
                            var newBuilding = buildingArea.SpawnNewBuilding(baseHouseBuilding);
                            if (_isBuildComplete)
                            {
                                newBuilding.Build(newBuilding.config.buildTimeCost);
                            }

                            var log = Config_LocalizedText.I.logBuildNewHouse.Text;
                            log.AddSubText("0", resourcesPrice.ToString());
                            log.AddSubText("1", newBuilding.unitLinker.GetFullName());
                            LogEvent(log);
                            break;
                        }
                    }
                }
            }
        }
        else if (wildHouse == null)
        {
            var positions = GetUnits().SelectMany(a => Map.I.GetMapGridsWithCount(a.CenterPos, 1));
            foreach (var baseHouseBuilding in ConfigTables.I.baseHouseBuildings)
            {
                var canUseBuilding = Map.I.FindUnassignedBuilding(Config_Level.I.mainWorld, positions, baseHouseBuilding, society);
                if (canUseBuilding != null)
                {
                    canUseBuilding.SetFamilyWildOwner(this);
                    var log = Config_LocalizedText.I.logChangeHouse.Text;
                    log.AddSubText("0", canUseBuilding.unitLinker.GetFullName());
                    LogEvent(log);
                    return;
                }
            }

            foreach (var baseHouseBuilding in ConfigTables.I.baseHouseBuildings)
            {
                var buildResources = baseHouseBuilding.GetBuildResources(society);
                if (baseHouseBuilding.IsUnlock(society) && CheckResources(buildResources))
                {
                    float resourcesPrice = GetResourcesPrice(buildResources);
                    var buildNewBuildingIntention = Config_Level.I.houseBuildIntention.Evaluate(new[] { resourcesPrice / Mathf.Max(1, money) });
                    if (Level.I.levelRandom.Random(buildNewBuildingIntention))
                    {
                        //中央固定点作为新建筑的生成区域
                        var spawnPoint = Map.I.GetNewBuildingPos(positions,
                                                                 baseHouseBuilding,
                                                                 society);
                        if (spawnPoint == null)
                        {
                            break;
                        }

                        CostResources(buildResources);
                        var newBuilding = UnitControl.I.SpawnNewBuilding((Vector2Int)spawnPoint, baseHouseBuilding);
                        if (_isBuildComplete)
                        {
                            newBuilding.Build(newBuilding.config.buildTimeCost);
                        }

                        newBuilding.SetFamilyWildOwner(this);
                        
                        if (society != null)
                        {
                            var log = Config_LocalizedText.I.logBuildNewHouse.Text;
                            log.AddSubText("0", resourcesPrice.ToString());
                            log.AddSubText("1", newBuilding.unitLinker.GetFullName());
                            LogEvent(log);
                        }
                        else
                        {
                            var log = Config_LocalizedText.I.logBuildNewHouseWithoutSociety.Text;
                            log.AddSubText("0", newBuilding.unitLinker.GetFullName());
                            LogEvent(log);
                        }

                        break;
                    }
                }
            }
        }

        //升级自己的房子
        //升级房屋的意志==（升级建筑需要资源的总价格÷家庭当前资产）
        if (House != null && House.isBuildComplete)
        {
            var upgradeConfig = House.config.nextBuilding;
            if (upgradeConfig != null && upgradeConfig.IsUnlock(society))
            {
                var buildResources = upgradeConfig.GetBuildResources(society);
                if (CheckResources(buildResources))
                {
                    float resourcesPrice = GetResourcesPrice(buildResources);
                    var upgradeBuildingIntention = Config_Level.I.houseUpgradeIntention.Evaluate(new[] { resourcesPrice / Mathf.Max(1, money) });
                    if (Level.I.levelRandom.Random(upgradeBuildingIntention))
                    {
                        CostResources(buildResources);
                        House.Upgrade();
                        if (_isBuildComplete)
                        {
                            House.Build(House.config.buildTimeCost);
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Change_Unit

    public void MarryCombine(Family _family)
    {
        if (buildingArea == null && _family.buildingArea != null && _family.society == society)
        {
            _family.buildingArea.SetOwner(this);
        }

        if (buildingArea == null && wildHouse == null && _family.wildHouse != null && _family.society == society)
        {
            _family.wildHouse.SetFamilyWildOwner(this);
        }

        var log = Config_LocalizedText.I.logMarry.Text;
        log.AddSubText("0", FamilyHead.DisplayName);
        log.AddSubText("1", _family.FamilyHead.DisplayName);
        LogEvent(log);

        log = Config_LocalizedText.I.logMarry.Text;
        log.AddSubText("0", _family.FamilyHead.DisplayName);
        log.AddSubText("1", FamilyHead.DisplayName);
        _family.LogEvent(log);

        log = Config_LocalizedText.I.logCombineByFamily.Text;
        log.AddSubText("Family", _family.DisplayName);
        LogEvent(log);

        log = Config_LocalizedText.I.logCombineToFamily.Text;
        log.AddSubText("Family", DisplayName);
        _family.LogEvent(log);
        money += _family.money;
        GetResources(_family.resourceDict.Select(a => new SerializableKeyValue<Config_Resource, int>(a.Key, a.Value)).ToList());
        _family.money = 0;
        _family.resourceDict.Clear();
        var keepSociety = society == _family.society;
        foreach (var unit in _family.parents.Where(a => a.World == Config_Level.I.mainWorld).ToList())
        {
            _family.OnLeaveFamily(unit, true, keepSociety);
            OnJoinFamily(unit, true, keepSociety);
        }

        foreach (var unit in _family.children.Where(a => a.World == Config_Level.I.mainWorld).ToList())
        {
            _family.OnLeaveFamily(unit, false, keepSociety);
            OnJoinFamily(unit, false, keepSociety);
        }
    }


    public void JoinChild(UnitBase _unit)
    {
        var log = Config_LocalizedText.I.logNewChildJoinFamily.Text;
        log.AddSubText("0", _unit.DisplayName);
        LogEvent(log);
        OnJoinFamily(_unit, false, false);
    }

    public List<UnitBase> DivorceLeave(UnitBase _unit)
    {
        var log = Config_LocalizedText.I.logDivorceLeaveFamily.Text;
        log.AddSubText("0", _unit.DisplayName);
        LogEvent(log);

        var childs = children.Where(_child => parents.Where(a => a.World == Config_Level.I.mainWorld)
                                                     .MaxOf(_parent => _child.unitLinker.socialBehaviorHandler.GetRelationship(_parent)?.GetIntimacy() ?? 0, true)
                                                     .Item1 ==
                                              _unit)
                           .ToList();
        OnLeaveFamily(_unit, true, true);
        foreach (var child in childs)
        {
            OnLeaveFamily(child, false, true);
        }

        return childs;
    }

    public void GrowUpLeave(UnitBase _unit)
    {
        var log = Config_LocalizedText.I.logGrowUpLeaveFamily.Text;
        log.AddSubText("0", _unit.DisplayName);
        LogEvent(log);
        OnLeaveFamily(_unit, false, true);
    }

    private void OnCreateFamily(List<UnitBase> _parent, List<UnitBase> _children)
    {
        parents = _parent;
        children = _children;
        foreach (var unitBase in _parent)
        {
            var log = Config_LocalizedText.I.logCreateFamily.Text;
            unitBase.unitLinker.societyHandler.family = this;
            log.AddSubText("0", unitBase.DisplayName);
            LogEvent(log);
        }

        foreach (var unitBase in _children)
        {
            var log = Config_LocalizedText.I.logCreateFamily.Text;
            unitBase.unitLinker.societyHandler.family = this;
            log.AddSubText("0", unitBase.DisplayName);
            LogEvent(log);
        }
    }

    private void OnJoinFamily(UnitBase _unit, bool _isParent, bool _isKeepSociety)
    {
        _unit.unitLinker.societyHandler.family = this;
        if (_isParent)
        {
            parents.Add(_unit);
        }
        else
        {
            children.Add(_unit);
        }

        if (!_isKeepSociety && society != null)
        {
            society.OnUnitJoinSociety(_unit);
        }
        // A unit moved over to keep its society finds none when the move broke it (its emptied old
        // family left the society too few families): it loses its occupation as the members did.
        else if (_isKeepSociety && society == null)
        {
            _unit.unitLinker.occupationHandler?.CancelOccupation();
        }

        var log = Config_LocalizedText.I.logJoinFamily.Text;
        log.AddSubText("0", _unit.DisplayName);
        LogEvent(log);

        if (isSelected)
        {
            _unit.SetSelectedStatus(true);
        }
    }

    private void OnLeaveFamily(UnitBase _unit, bool _isParent, bool _isKeepSociety)
    {
        var log = Config_LocalizedText.I.logLeaveFamily.Text;
        log.AddSubText("0", _unit.DisplayName);
        LogEvent(log);

        if (!_isKeepSociety && society != null)
        {
            society.OnUnitLeaveSociety(_unit);
        }

        _unit.unitLinker.societyHandler.family = null;
        if (_isParent)
        {
            parents.Remove(_unit);
        }
        else
        {
            children.Remove(_unit);
        }

        if (isSelected)
        {
            _unit.SetSelectedStatus(false);
        }

        CheckDead();
    }

    public void OnUnitDead(UnitBase _deadUnit)
    {
        LogEvent(new LocalizeText()
                 {
                         content = "{0}{1}",
                         localizeStrings = new List<SerializableKeyValue<string, string>>
                         {
                                 new SerializableKeyValue<string, string>("0", _deadUnit.DisplayName)
                         },
                         localizeTexts = new List<SerializableKeyValue<string, LocalizeText>>
                         {
                                 new SerializableKeyValue<string, LocalizeText>("1", Config_LocalizedText.I.dead.Text)
                         }
                 }
                );
        foreach (var unit in GetUnits())
        {
            unit.unitLinker.Invoke(UnitEventType.FamilyUnitDead, _deadUnit);
        }

        if (parents.Contains(_deadUnit))
        {
            OnLeaveFamily(_deadUnit, true, false);
        }
        else
        {
            OnLeaveFamily(_deadUnit, false, false);
        }

        CheckDead();
    }

    public void OnUnitExit(UnitBase _exitUnit)
    {
        LogEvent(new LocalizeText()
                 {
                         content = "{0}{1}",
                         localizeStrings = new List<SerializableKeyValue<string, string>>
                         {
                                 new SerializableKeyValue<string, string>("0", _exitUnit.DisplayName)
                         },
                         localizeTexts = new List<SerializableKeyValue<string, LocalizeText>>
                         {
                                 new SerializableKeyValue<string, LocalizeText>("1", Config_LocalizedText.I.missing.Text)
                         }
                 }
                );
        if (parents.Contains(_exitUnit))
        {
            OnLeaveFamily(_exitUnit, true, false);
        }
        else
        {
            OnLeaveFamily(_exitUnit, false, false);
        }

        CheckDead();
    }

    public void CheckDead()
    {
        if (isAlive && GetUnits().Count <= 0)
        {
            if (wildHouse != null)
            {
                wildHouse.CancelWildOwner();
            }

            if (buildingArea != null)
            {
                buildingArea.CancelOwner();
            }

            if (society != null)
            {
                var society = this.society;
                society.RemoveFamily(this);
                society.CheckBreak();
            }

            isAlive = false;
            SocietyControl.RemoveFamily(this);
            LogEvent(Config_LocalizedText.I.societyDeadText.Text);
        }
    }

    #endregion


    #region Society

    public void OnCreateSociety(Society _society)
    {
        var log = Config_LocalizedText.I.logFound.Text;
        log.AddSubText("0", _society.DisplayName);
        LogEvent(log);

        GetUnits().ForEach(a => AbilityControl.I.TriggerEffect(Config_Level.I.createSocietyEffectEntries.Entries, a, null, null, this));
        SellResources();
    }

    public void OnJoinSociety(Society _society)
    {
        var log = Config_LocalizedText.I.logJoin.Text;
        log.AddSubText("0", _society.DisplayName);
        LogEvent(log);

        society = _society;
        foreach (var unit in GetUnits())
        {
            society.OnUnitJoinSociety(unit);
        }

        SellResources();
    }

    public void OnLeaveSociety()
    {
        var log = Config_LocalizedText.I.logLeave.Text;
        log.AddSubText("0", society.DisplayName);
        LogEvent(log);

        foreach (var unit in GetUnits())
        {
            var occupationHandler = unit.unitLinker.occupationHandler;
            if (occupationHandler.workHouse != null && occupationHandler.workHouse.SocietyOwner != null)
            {
                unit.unitLinker.occupationHandler?.CancelOccupation();
            }

            society.OnUnitLeaveSociety(unit);
            var handler = unit.unitLinker.humanBehaviorHandler;
            handler.giveUpSocietyOfRest = handler.giveUpSocietyOfWork = 0;
        }

        if (wildHouse != null)
        {
            wildHouse.CancelWildOwner();
        }

        if (buildingArea != null)
        {
            buildingArea.CancelOwner();
        }

        giveUpSocietyHistories.Add(society);
        society = null;
    }

    #endregion

    #region Resource_Market

    public void GetResources(List<SerializableKeyValue<Config_Resource, int>> _getResources, Vector3? _pos = null)
    {
        foreach (var resource in _getResources)
        {
            resourceDict.Modify(resource.key, resource.value);
            if (_pos != null)
            {
                Level.I.SpawnGetResourceAnim(_pos.Value, resource);
            }
        }

        SellResources();
    }

    public void AddMoney(int _money)
    {
        money += _money;
    }

    public bool CheckMoney(int _cost)
    {
        return money >= _cost;
    }

    public void CostMoney(int _cost)
    {
        money -= _cost;
    }

    public int GetResourcesPrice(List<SerializableKeyValue<Config_Resource, int>> _requestResources)
    {
        var markets = society?.resourceMarkets;
        var price   = 0;
        foreach (var resourcePair in _requestResources)
        {
            var current = resourceDict.GetValueOrDefault(resourcePair.key);
            if (markets != null)
            {
                var resourceMarketData = markets[resourcePair.key.index];
                var quantity           = Mathf.Max(0, resourcePair.value - current);
                price += quantity * resourceMarketData.GetBuyPrice();
            }
        }

        return price;
    }

    public int CheckResourcesCount(List<SerializableKeyValue<Config_Resource, int>> _requestResources, float _discount = 0)
    {
        var markets = society?.resourceMarkets;
        var low     = 0;
        var high    = 100000;
        while (low < high)
        {
            var mid            = (low + high + 1) / 2;
            var totalCost      = 0;
            var allocationFail = false;

            foreach (var resourcePair in _requestResources)
            {
                var configResource           = resourcePair.key;
                var requiredResourceCount    = resourcePair.value;
                var ownedResourceCount      = resourceDict.GetValueOrDefault(configResource);
                var totalRequiredResourceNum = mid * requiredResourceCount;
                if (totalRequiredResourceNum > ownedResourceCount)
                {
                    var missResourceNum        = totalRequiredResourceNum - ownedResourceCount;
                    var societyResourceMarket = markets?[configResource.index];
                    if (societyResourceMarket == null)
                    {
                        allocationFail = true;
                        break;
                    }

                    var societyResourceNum = societyResourceMarket.existingQuantity;
                    if (missResourceNum > societyResourceNum)
                    {
                        allocationFail = true;
                        break;
                    }

                    var resourceBuyPrice = societyResourceMarket.GetBuyPrice(_discount);
                    totalCost += missResourceNum * resourceBuyPrice;
                    if (totalCost > money)
                    {
                        allocationFail = true;
                        break;
                    }
                }
            }

            if (allocationFail)
                high = mid - 1; // 缩小搜索范围
            else
                low = mid; // 缩小搜索范围
        }

        return low; // 返回resource数组中所有值都等于的最大值
    }


    //检查是否拥有足够的资源，如果资产不足，则检查社会内横向资源是否足够，如果足够则返回true
    public bool CheckResources(List<SerializableKeyValue<Config_Resource, int>> _requestResources, float _discount = 0)
    {
        var markets = society?.resourceMarkets;
        var cost    = 0;
        foreach (var resourcePair in _requestResources)
        {
            var current = resourceDict.GetValueOrDefault(resourcePair.key);

            if (markets != null)
            {
                var resourceMarketData = markets[resourcePair.key.index];
                var quantity           = Mathf.Max(0, resourcePair.value - current);
                var buyPrice           = resourceMarketData.GetBuyPrice(_discount);
                var getOut = Mathf.Min(resourceMarketData.existingQuantity,
                                       quantity,
                                       (money - cost) / buyPrice);
                current += getOut;
                cost    += getOut * buyPrice;
            }

            if (current < resourcePair.value)
            {
                return false;
            }
        }

        return true;
    }

    public void CostResources(List<SerializableKeyValue<Config_Resource, int>> _requestResources, float _discount = 0)
    {
        var markets = society?.resourceMarkets;
        foreach (var resourcePair in _requestResources)
        {
            if (markets != null)
            {
                var resourceMarketData = markets[resourcePair.key.index];
                var current            = resourceDict.GetValueOrDefault(resourcePair.key);
                var quantity           = Mathf.Max(0, resourcePair.value - current);
                resourceMarketData.GetOut(quantity);
                money -= resourceMarketData.GetBuyPrice(_discount) * quantity;
                resourceDict.Modify(resourcePair.key, quantity);
            }

            resourceDict.Modify(resourcePair.key, -resourcePair.value);
        }
    }

    public void SellResources()
    {
        var markets = society?.resourceMarkets;
        if (markets != null)
        {
            foreach (var resourcePair in resourceDict)
            {
                var resourceMarketData = markets[resourcePair.Key.index];
                resourceMarketData.PutIn(resourcePair.Value);
                money += resourceMarketData.SellPrice * resourcePair.Value;
            }

            resourceDict.Clear();
        }
    }

    #endregion

    #region IAbilityEffector

    public void LogEvent(LocalizeText _log)
    {
        eventLogs.LogEvent(_log);
    }

    public override string ToString()
    {
        return DisplayName;
    }

#if UNITY_EDITOR
    [ReadOnly, ShowInInspector, PropertyOrder(-1)]
    private string ID => id.ToString();
#endif

    string IAbilityEffector.GetKey()
    {
        return $"Family_{id}";
    }

    #endregion

    #region Serialize

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int                                 id;
        [ProtoMember(2)]
        public BuildingArea.RefData                buildingArea;
        [ProtoMember(3)]
        public int                                 wildHouse;
        [ProtoMember(4)]
        public int                                 society;
        [ProtoMember(5)]
        public List<int>                           parents  = new List<int>();
        [ProtoMember(6)]
        public List<int>                           children = new List<int>();
        [ProtoMember(8)]
        public int                                 money;
        [ProtoMember(9)]
        public List<SerializableKeyValue<string, int>>     resourceDict = new List<SerializableKeyValue<string, int>>();
        [ProtoMember(20)]
        public float                               wealth;
        [ProtoMember(21)]
        public float                               wealthPerHuman;
        [ProtoMember(10)]
        public string                              wealthConfig;
        [ProtoMember(11)]
        public Ticker                              forgetGiveUpSocietyTicker;
        [ProtoMember(12)]
        public List<int>                           giveUpSocietyHistories = new List<int>();
        [ProtoMember(13)]
        public bool                                isAlive;
        [ProtoMember(14)]
        public EventLogs.Data                      eventLogs;
    }

    public Data Serialize()
    {
        var data = new Data
                   {
                           id                       = id,
                           buildingArea             = buildingArea?.SerializeRef(),
                           wildHouse                = wildHouse?.unitHandler?.id ?? 0,
                           society                  = society?.id ?? 0,
                           parents                  = parents.Select(a => a.ID).ToList(),
                           children                 = children.Select(a => a.ID).ToList(),
                           money                    = money,
                           resourceDict             = resourceDict.Select(a => new SerializableKeyValue<string, int>(a.Key?.Serialize(), a.Value)).ToList(),
                           wealth                   = wealth,
                           wealthPerHuman           = wealthPerHuman,
                           wealthConfig             = wealthConfig?.Serialize(),
                           forgetGiveUpSocietyTicker = forgetGiveUpSocietyTicker,
                           giveUpSocietyHistories   = giveUpSocietyHistories.Select(a => a.id).ToList(),
                           isAlive                  = isAlive,
                           eventLogs                = eventLogs.Serialize()
                   };
        return data;
    }

    public void Deserialize(Data data)
    {
        id               = data.id;
        buildingArea     = BuildingArea.DeserializeRef(data.buildingArea);
        wildHouse        = UnitControl.I.IdToUnit(data.wildHouse) as Building;
        society          = SocietyControl.IdToSociety(data.society);
        parents          = data.parents.Select(a => UnitControl.I.IdToUnit(a)).ToList();
        children         = data.children.Select(a => UnitControl.I.IdToUnit(a)).ToList();
        money            = data.money;
        resourceDict     = data.resourceDict.ToDictionary(a => a.key.Deserialize<Config_Resource>(), a => a.value);
        wealth           = data.wealth;
        wealthPerHuman   = data.wealthPerHuman;
        wealthConfig     = data.wealthConfig.Deserialize<Config_Wealth>();
        forgetGiveUpSocietyTicker = data.forgetGiveUpSocietyTicker;
        giveUpSocietyHistories   = data.giveUpSocietyHistories.Select(a => SocietyControl.IdToSociety(a)).ToList();
        isAlive                  = data.isAlive;
        eventLogs.Deserialize(data.eventLogs);
    }

    #endregion

    #region IReadable

    public Config_World World => isAlive ? Config_Level.I.mainWorld : Config_Level.I.deadWorld;

    string IReadable.DisplayName => DisplayName;

    LocalizeText IReadable.Description => Description;

    Config_Gender IReadable.Gender => Config_Level.I.emptyGender;

    LocalizeText IReadable.AgeDescription => new LocalizeText()
                                             {
                                                     content = "{" + 0.ToString() + "}" + $"({age})",
                                                     localizeTexts = new List<SerializableKeyValue<string, LocalizeText>>
                                                     {
                                                             new SerializableKeyValue<string, LocalizeText>("0", Config_LocalizedText.I.ageText.Text)
                                                     }
                                             };

    LocalizeText IReadable.HealthDescription
    {
        get
        {
            var healthDescription = new LocalizeText();
            healthDescription.content = "";
            if (isAlive)
            {
                healthDescription.content = "{0}" + $"({GetUnits().Count})";
                healthDescription.AddSubText("0", Config_LocalizedText.I.uiTotalPopulation.Text);
            }
            else
            {
                healthDescription.content = "{0}";
                healthDescription.AddSubText("0", Config_LocalizedText.I.societyDeadText.Text);
            }

            return healthDescription;
        }
    }

    Sprite IReadable.UIIcon    => Art_Level.I.societyIcon;
    Sprite IReadable.SceneIcon => Art_Level.I.societyIcon;
    Vector3 IReadable.ViewPos  => ViewPos;
    Vector3 IReadable.ViewTopPos => ViewPos;
    Vector3 IReadable.ViewCenterPos              => ViewPos;
    Vector3 IReadable.RendererPos                => Vector3.zero;

    public Vector3 ViewPos => GetUnits().Center(a => a.ViewCenterPos);

    void IReadable.SetSelectedStatus(bool _isSelected)
    {
        isSelected = _isSelected;
        foreach (var unit in GetUnits())
        {
            unit.SetSelectedStatus(_isSelected);
        }
    }

    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail) => new LocalizeText()
                                                                      {
                                                                              content = DisplayName
                                                                      };

    LocalizeText IAbilityEffector.GetLogName() => new LocalizeText()
                                                  {
                                                          content = DisplayName
                                                  };

    #endregion
}
