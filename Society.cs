/*
 * Runs one simulated society: its setup, its periodic and daily updates, its dissolution, and the
 * checks other systems ask it about. Create builds the tickers, style, resource markets and tech
 * nodes, and Init fills in derived state. CycleUpdate then runs every societyUpdateCycleHour: it
 * updates families, territory, faith and relations, and for settled societies also research,
 * planning and building work. OnDayUpdate ages the society, logs deaths and applies temple
 * failures. Break, reached through CheckBreak, detaches families, areas, buildings and grids, then
 * returns the view to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using ActionMark = System.ValueTuple<string, System.Action>;
using SAction = System.Action<System.Single>;
using BAction = System.Action<System.Boolean>;

public partial class Society : IReadable, IAbilityEffector
{
    public int id;
    public MapGrid centerGrid;
    public int age;

    public Ticker buildTicker;
    
    /// <summary>
    /// Settled societies expose their occupied grids and unsettled ones their temporary grids; the
    /// set itself is returned, not a copy.
    /// </summary>
    public HashSet<MapGrid> ViewGrids => isSettleDown ? occupyGrids : tempGrids;
    public event Action onViewGridChange;
    /// <summary>
    /// Resolves to the main world while alive and to the dead world after Break clears isAlive;
    /// WorldID is that world's position in the worlds table.
    /// </summary>
    public Config_World World => isAlive ? Config_Level.I.mainWorld : Config_Level.I.deadWorld;
    public int WorldID => ConfigTables.I.worlds.IndexOf(World);

    public Config_Faith currentFaith;

    public Ticker priceUpdateTicker;
    
    //选择科技相关参数
    public Ticker selectTechNodeTicker;
    public Ticker refreshTechNodeTicker;
    public TechNode curResearchTechNode;
    /// <summary>
    /// isCanSelectTechNode turns true when the selection countdown fires and false once every node
    /// is active; a curSelectTechNodeInterval of 0 means no countdown is running, and
    /// isFirstSelectTechNode chooses between the first and the later intervals.
    /// </summary>
    public bool isCanSelectTechNode;
    public int curSelectTechNodeIndex;
    public float curSelectTechNodeInterval;
    public bool isFirstSelectTechNode;
    
    
    public Config_CityStateName cityStateName;

    /// <summary>
    /// A custom name stored in Level's dictionary under this society wins; otherwise the name set
    /// by RefreshNames is used.
    /// </summary>
    public string DisplayName
    {
        get
        {
            if (Level.I.customNameDict.TryGetValue(this, out var customName))
            {
                return customName;
            }

            return displayName;
        }
    }

    public ResourceMarketData[] resourceMarkets;

    public Ticker roadEdgeCreateTicker;

    public bool isAlive;
    public bool isSettleDown;
    public bool cantSettleDown;
    public bool isWar;
    public SocietyView societyView;
    public bool isHighlight;
    public bool isSelected;

    public LocalizeText Description
    {
        get
        {
            // Each line puts its number straight into the text and leaves a placeholder that is
            // then replaced by a localized label; for example, age 12 gives "{0}(12)" with {0}
            // filled by the age label. Combat power is shown to one decimal, so 3.46 appears as
            // 3.5.
            LocalizeText text = new LocalizeText() {content = "" };
            text.content += "{0}"+$"({age})\n";
            text.AddSubText("0", Config_LocalizedText.I.ageText.Text);
            text.content += "{2}"+$"({humans.Count})\n";
            text.AddSubText("2", Config_LocalizedText.I.uiTotalPopulation.Text);
            text.content += "{3}"+$"({occupyGrids.Count})\n";
            text.AddSubText("3", Config_LocalizedText.I.uiTerritories.Text);
            text.content += "{4}" + $"({battlePowerPerHuman:0.0})\n";
            text.AddSubText("4", Config_LocalizedText.I.uiCombatPower.Text);
            text.content += "{5}({6})\n";
            text.AddSubText("5", Config_LocalizedText.I.uiFaith.Text);
            // When the society has no faith, the faith slot gets a null sub-text.
            text.AddSubText("6", currentFaith?.DisplayName);
            return text;
        }
    }

    /// <summary>
    /// Takes the last city whose IsAlmostBuildComplete is true, or null if none is. CityGrids then
    /// falls back to a fresh empty set and CityLevel falls back to 0.
    /// </summary>
    public CityData CompleteCityData => cityDatas.LastOrDefault(a => a.IsAlmostBuildComplete);
    public HashSet<MapGrid> CityGrids => CompleteCityData?.mapGrids ?? new HashSet<MapGrid>();

    public float lastTaskHourTime;
    public int issueTaskRefreshTimes;
    public bool isCanIssueTask;
    public int beastAttackCount;

    public int CityLevel => CompleteCityData?.level ?? 0;

    public Config_SocietyStyle societyStyle;

    /// <summary>
    /// A missing faith counts as empty, and both the Olympion and pagan checks return false for it.
    /// </summary>
    public bool IsEmptyFaith => currentFaith == null || currentFaith.isEmpty;
    public bool IsOlympion => currentFaith != null && currentFaith.IsOlympion;
    public bool IsPaganism => currentFaith != null && currentFaith.IsPaganism;

    int buildQueueBuildCountWall;
    int buildQueueBuildCountResidence;
    int buildQueueBuildCountPublic;
    int buildQueueNeedCountWall;
    int buildQueueNeedCountResidence;
    int buildQueueNeedCountPublic;

    public float techValue;
    public float lifeTimePerHuman;
    public float totalBattlePower;
    public float battlePowerPerHuman;
    public float totalWealth;
    public float wealthPerHuman;
    public float totalFood;
    public float foodPerHuman;
    public float priceIndex;
    public float middleWealth;
    public string displayName;

    /// <summary>
    /// Averages the grid centers of the completed city, or of the view grids if there is no city
    /// yet, then snaps to the view grid nearest that average. Grids at (0,0) and (4,0) average to
    /// (2,0), and the view grid closest to (2,0) supplies the position. The result lies on the XZ
    /// plane with y = 0.
    /// </summary>
    public Vector3 ViewPos
    {
        get
        {
            HashSet<MapGrid> grids;
            if (CompleteCityData != null)
            {
                grids = CompleteCityData.mapGrids;
            }
            else
            {
                grids = ViewGrids;
            }

            if (grids.Count == 0)
            {
                return Vector3.zero;
            }
            
            Vector2 centerPos = Vector2.zero;
            foreach (MapGrid grid in grids)
            {
                centerPos += (Vector2)grid.CenterPointPos;
            }
            centerPos /= grids.Count;

            // Snapping keeps the point on a real grid even when the average falls between or
            // outside the grids, as it can for scattered or ring-shaped territory.
            var closetPos =
                ViewGrids.MinOf(a => ((Vector2)a.CenterPointPos - centerPos).sqrMagnitude).Item1.CenterPointViewPos;
            return new Vector3(closetPos.x, 0, closetPos.y);
        }
    }

    #region 科技相关设置
    /// <summary>
    /// Both checks are just the negation of CheckResources and CheckBuildings applied to the node
    /// config's requirements.
    /// </summary>
    public bool IsResearchResourcesNotEnough(TechNode _node) => !CheckResources(_node.config.needResources);
    public bool IsResearchBuildingNotReady(TechNode _node) => !CheckBuildings(_node.config.needBuilding);
    #endregion

    /// <summary>
    /// Adults are grouped by the localized text of their occupation, so two occupations with the
    /// same display text share one entry.
    /// </summary>
    public Dictionary<string, int> Occupations =>
        adults.GroupBy(a => a.occupationHandler.DisplayName.Text).ToDictionary(a => a.Key, a => a.Count());

    private const int MAX_TEMP_HUMANS_COUNT = 50;

    private int m_tempHumanCount0;
    private int m_tempHumanCount1;
    
    /// <summary>
    /// Sets up state that later calls read by index, such as resourceMarkets in CanTradeWith and
    /// techNodes in CheckSociety, so it runs for a new society before Init. All five tickers start
    /// with the same cycle length.
    /// </summary>
    public void Create()
    {
        buildTicker = new Ticker(Config_Level.I.societyUpdateCycleHour);
        priceUpdateTicker = new Ticker(Config_Level.I.societyUpdateCycleHour);
        selectTechNodeTicker = new Ticker(Config_Level.I.societyUpdateCycleHour);
        refreshTechNodeTicker = new Ticker(Config_Level.I.societyUpdateCycleHour);
        roadEdgeCreateTicker = new Ticker(Config_Level.I.societyUpdateCycleHour);
        
        isAlive = true;
        societyView = ObjectPoolManager.Instance.Get<SocietyView>(Config_Level.I.societyViewPrefab,true)
            .OnEnable(a => a.Setup(this))
            .OnDisable(a => a.Release()).StartUpImmediately().Obj;

        // A style is allowed only if no living society already uses it. If every style is taken,
        // all styles become candidates, so duplicate styles are possible.
        List<Config_SocietyStyle> allowedStyles = new List<Config_SocietyStyle>();
        foreach (var srtyle in ConfigTables.I.societyStyles)
        {
            if (!Level.I.societyControl.societies.Exists(a => a.isAlive && a.societyStyle == srtyle))
            {
                allowedStyles.Add(srtyle);
            }
        }

        if (allowedStyles.Count <= 0)
        {
            allowedStyles.AddRange(ConfigTables.I.societyStyles);
        }
        
        societyStyle = allowedStyles.Random(Level.I.levelRandom);
        
        // The array is sized by the highest resource index rather than by the number of resources.
        // With indices 0, 1 and 4, it has length 5 and slots 2 and 3 stay null.
        resourceMarkets = new ResourceMarketData[ConfigTables.I.resources.Max(a => a.index) + 1];
        foreach (Config_Resource resource in ConfigTables.I.resources)
        {
            resourceMarkets[resource.index] = new ResourceMarketData(resource);
        }

        // Each change on this society's linker is passed on to the level linker with this society
        // as its argument.
        societyLinker.OnSocietyChange += () => Level.I.LevelLinker.OnSocietyChange?.Invoke(this);

        List<Config_TechNode> nodeDatas = ConfigTables.I.techNodes;
        for (int i = 0; i < nodeDatas.Count; i++)
        {
            TechNode techNode = new TechNode(this);
            techNode.config = nodeDatas[i];
            techNode.Init();
            techNodes.Add(techNode);
        }
        
        // Runs only after every node has been created and added, so it works on the full techNodes
        // list.
        SetTechNodeInOut();
    }
    
    /// <summary>
    /// The steps run in a fixed order: refs, then prices, territory, faith and finally the display
    /// name.
    /// </summary>
    public void Init()
    {
        UpdateRefs();   
        UpdatePrices();
        RefreshSocietyArea(false);
        UpdateFaith();
        RefreshNames();
    }

    public void RefreshNames()
    {
        if (cityStateName == null)
        {
            // Without a city-state name, the numeric id becomes the display name.
            displayName = id.ToString();
        }
        else
        {
            displayName = cityStateName.DisplayName.Text;
        }
    }

    public void CheckBreak()
    {
        // The isAlive guard stops a repeat Break, since Break clears isAlive first. The society
        // breaks as soon as its family count drops to the configured threshold.
        if (isAlive && families.Count <= Config_Level.I.societyBreakFamilyCount)
        {
            Break();
        }
    }

    public void Break()
    {
        // Clearing isAlive first switches World to the dead world before any detach step runs.
        isAlive = false;
        LocalizeText logDisbandText = Config_LocalizedText.I.logDisband.Text;
        // The log uses DisplayName while the society still holds its families and name.
        logDisbandText.AddSubText("0", DisplayName);
        LogEvent(logDisbandText,false);
        // Each loop walks a ToList snapshot because the remove and cancel calls change the
        // collection being read.
        foreach (Family family in families.ToList())
        {
            RemoveFamily(family);
        }
        
        foreach (SocietyPlanningArea planningArea in planningAreas.ToList())
        {
            RemovePlanningArea(planningArea);
        }

        foreach (Building preBuilding in presetBuildings.ToList())
        {
            preBuilding.CancelWildOwner();
        }

        CancelRoads();
        // Releases territory by clearing the owner on each occupied grid.
        foreach (MapGrid grid in occupyGrids)
        {
            grid.society = null;
        }
        
        UpdateRefs();
        UpdateUIRefs();
        // The society leaves the control list and fires OnDead before its pooled view is released.
        SocietyControl.RemoveSociety(this);
        
        societyLinker.OnDead?.Invoke();
        ObjectPoolManager.Instance.Release<SocietyView>(societyView, true);
        
        string tip = Config_LocalizedText.I.societyBreakTip.Text.Text;
        // The tip text is formatted with this society object as argument {0}.
        UIManager.Instance.GetView<UI_LevelHud>().ShowTip(string.Format(tip,this));

    }

    /// <summary>
    /// Rebuilds state that is not loaded from save: the name, the pooled view for living societies
    /// only, and the wall position hash.
    /// </summary>
    public void OnAfterDeserialize()
    {
        RefreshNames();
        
        if (isAlive)
        {
            societyView = ObjectPoolManager.Instance.Get<SocietyView>(Config_Level.I.societyViewPrefab,true)
                .OnEnable(a => a.Setup(this))
                .OnDisable(a => a.Release()).StartUpImmediately().Obj;
        }

        RefreshWallPosHash();
    }
    
    /// <summary>
    /// Order matters: families and territory change first, so refs and faith are computed from the
    /// new members and grids. Building, planning and research stages run only once the society has
    /// settled.
    /// </summary>
    public void CycleUpdate()
    {
        RecruitFamilies();
        ExpelFamilies();
        RefreshSocietyArea(false);
        UpdateRefs();
        UpdateFaith();

        
        
        if (isSettleDown)
        {
            UpdateTechNode();
            PlanPublicBuildings();
            UpdatePlanningAreas(false);
            TryPlanCityArea();
            TryBuildCityWalls(false);
            PlanRoads();
        }
        
        // The break check runs mid-cycle, and the rest of the method continues on the same call
        // even after Break.
        CheckBreak();
        
        List<Society> allSociety = SocietyControl.I.societies;
        for (int i = 0 ; i < allSociety.Count; i++)
        {
            Society society = allSociety[i];
            if (society != this)
            {
                var cfg = GetIntimacyConfigToSociety(society);
                // Mood drifts by the hourly rate times the cycle length; a rate of 0.5 per hour
                // with a 4-hour cycle changes mood by 2 per call.
                ModifyMood(society, cfg.societyMoodChangeEachHour * Config_Level.I.societyUpdateCycleHour);
            }
        }
        
        UpdateWar();
        DistributeEquipment();
        // TickOnce with priceUpdateHour spaces out price updates independently of the cycle
        // length.
        priceUpdateTicker.TickOnce(Config_Level.I.priceUpdateHour, () => UpdatePrices());
        UpdateOccupations();
        UpdateUIRefs();
        
        
        
        if (isSettleDown)
        {
            CheckTaskIssue();
            CheckSocietyState();

            // Research is re-picked right away when there is no current node or it can no longer
            // be researched, and again each time the refresh interval passes.
            if (curResearchTechNode == null || !IsNodeCanResearch(curResearchTechNode))
            {
                SetAutoResearchTechNode();
            }
            refreshTechNodeTicker.Tick(Config_Level.I.techNodeRefreshInterval,() => {  SetAutoResearchTechNode(); });
            
            if (isCanSelectTechNode)
            {
                //若文明已解锁所有科技 关闭选择科技
                if (techNodes.All(a => a.isActive))
                {
                    isCanSelectTechNode = false;
                }
            }
            
            // The selection countdown exists only for Olympion societies outside sandbox mode
            // before game over, and only while some node is still inactive. It also waits while a
            // selection is pending, because isCanSelectTechNode must be false.
            if (!isCanSelectTechNode && !Level.I.IsSandBox && IsOlympion && !Level.I.IsGameOver)
            {
                if (techNodes.Any(a => !a.isActive))
                {
                    //只有在当前没有正在执行的选择倒计时 才进行判断
                    if (curSelectTechNodeInterval == 0)
                    {
                        //判断是否第一次计时
                        if (!isFirstSelectTechNode)
                        {
                            isFirstSelectTechNode = true;
                            curSelectTechNodeInterval = Config_Level.I.firstTechNodeInterval;
                        }
                        else
                        {
                            curSelectTechNodeInterval = GetTechNodeSelectInterval();
                        }
                    }
                    else
                    {
                        selectTechNodeTicker.Tick(curSelectTechNodeInterval,() =>
                        {
                            isCanSelectTechNode = true;
                            curSelectTechNodeIndex += 1;
                            Level.I.techTreeSociety = this;
                            curSelectTechNodeInterval = GetTechNodeSelectInterval();
                        });
                    }

                }
            }
        }
    }

    public void OnDayUpdate()
    {
        // Increments age once per day and empties guardUnits, so guard assignments last one day.
        age++;
        guardUnits.Clear();

        LocalizeText total = new LocalizeText() {content = "{0}\n {1}\n {2}\n {3}\n {4}"};
        int totalDeadHumanCount = deadHumanDict.Sum(a => a.Value);
        int naturalHumanCount = deadHumanDict.GetValueOrDefault(DamageSourceType.Natural);
        int hungryDeadHumanCount = deadHumanDict.GetValueOrDefault(DamageSourceType.Hungry);
        int fightDeadHumanCount = deadHumanDict.GetValueOrDefault(DamageSourceType.Fight);
        total.AddSubText("0", Config_LocalizedText.I.logSocietyDeadHumanTitle.Text);
        LocalizeText text = Config_LocalizedText.I.logSocietyDeadHumanNatural.Text;
        text.AddSubText("0",naturalHumanCount.ToString());
        total.AddSubText("1", text);
        LocalizeText text1 = Config_LocalizedText.I.logSocietyDeadHumanHungry.Text;
        text1.AddSubText("0",hungryDeadHumanCount.ToString());
        total.AddSubText("2", text1);
        LocalizeText text2 = Config_LocalizedText.I.logSocietyDeadHumanFight.Text;
        text2.AddSubText("0",fightDeadHumanCount.ToString());
        total.AddSubText("3", text2);
        LocalizeText text3 = Config_LocalizedText.I.logSocietyDeadHumanOther.Text;
        // "Other" deaths are the total minus the three named causes; 10 deaths with 3 natural, 2
        // hungry and 1 fight leave 4 other.
        text3.AddSubText("0",(totalDeadHumanCount-naturalHumanCount-hungryDeadHumanCount-fightDeadHumanCount).ToString());
        total.AddSubText("4",text3);
        LogEvent(total,true);
        // The counts are cleared after logging, so each day's report starts from zero; temples are
        // then checked once per day.
        deadHumanDict.Clear();
        UpdateTemplesStatus();
    }

    public void SetHighlightStatus(bool _isHighlight)
    {
        // The view-change event fires only on a real change, so setting the same value again
        // triggers no redraw.
        if (isHighlight == _isHighlight)
        {
            return;
        }
        isHighlight = _isHighlight;
        onViewGridChange?.Invoke();
    }

    public void SetSelectedStatus(bool _isSelected)
    {
        if (isSelected == _isSelected)
        {
            return;
        }
        isSelected = _isSelected;
        onViewGridChange?.Invoke();
    }

    public void OnAddBuilding(Building _building)
    {
        presetBuildings.Add(_building);
        if (_building.config.IsWall)
        {
            // Walls are also keyed by pivot position, and OnRemoveBuilding removes them by the
            // same key, so the pivot must not change while the wall is registered.
            wallBuildings.Add(_building.PivotPos, _building);
        }
    }

    public void OnRemoveBuilding(Building _building)
    {
        presetBuildings.Remove(_building);
        if (_building.config.IsWall)
        {
            wallBuildings.Remove(_building.PivotPos);
        }
    }

    #region 社会选择条件筛选方法
    /// <summary>
    /// Builds the society's own flags, then requires every flag in the selector to be among them; a
    /// selector asking for IsOlympion and IsSettleDown passes only if both are set.
    /// </summary>
    public bool SelectSociety(SocietySelector _selector)
    {
        //判断派系类型
        if (_selector.societyFlag != SocietyFlag.None)
        {
            SocietyFlag selfFlag = SocietyFlag.None;

            // A society with no faith, or an empty one, counts as neither pagan nor Olympion. Any
            // other faith sets HaveFaith and exactly one of the two.
            if (currentFaith == null || currentFaith.isEmpty) //未信仰其他宗教
            {
                selfFlag |= SocietyFlag.IsNotPaganism;
                selfFlag |= SocietyFlag.IsNotOlympion;
            }
            else
            {
                selfFlag |= SocietyFlag.HaveFaith;
                if (currentFaith.isPaganism) //异教
                {
                    selfFlag |= SocietyFlag.IsPaganism;
                    selfFlag |= SocietyFlag.IsNotOlympion;
                }
                else //是奥林匹亚
                {
                    selfFlag |= SocietyFlag.IsOlympion;
                    selfFlag |= SocietyFlag.IsNotPaganism;
                }
            }

            if (isSettleDown)
                selfFlag |= SocietyFlag.IsSettleDown;
            
            if (IsWar)
            {
                selfFlag |= SocietyFlag.IsWar;
            }
            else
            {
                selfFlag |= SocietyFlag.IsNotWar;
            }
                
            // Subset test: masking self flags with the requested flags must give back the
            // requested flags unchanged.
            if ((_selector.societyFlag & selfFlag) != _selector.societyFlag)
                return false;
        }
        
        //判断信仰
        if (_selector.faith != null && currentFaith != _selector.faith)
        {
            return false;
        }
        
        //判断非该信仰
        if (_selector.notFaith != null && currentFaith == _selector.notFaith)
        {
            return false;
        }
            
            
        //判断或文明状态条件
        bool isJudge = _selector.societyStateOr.Count == 0;
        foreach (Config_SocietyState orState in _selector.societyStateOr)
        {
            if (societyStates.Contains(orState))
            {
                isJudge = true;
            }
        }

        if (!isJudge)
            return false;
        
        //判断非该文明状态条件
        bool haveNotState = false;
        foreach (Config_SocietyState notState in _selector.notSocietyStateAnd)
        {
            if (societyStates.Contains(notState))
            {
                haveNotState = true;
            }
        }
        if (haveNotState)
            return false;
        return true;
    }
    #endregion
    
    #region 文明条件检查
    /// <summary>
    /// The selector is checked first; then every unit, grid and tech request must hold. A request
    /// whose basic type has both the Human and Building flags is tested against humans and against
    /// buildings separately, and both must pass.
    /// </summary>
    public bool CheckSociety(SocietyChecker _checker)
    {
        //判断文明符合条件
        if (!SelectSociety(_checker.societySelector))
            return false;
            
        foreach (SerializableData<UnitChecker, CompareType, int> data in _checker.unitRequests)
        {
            if (data.value1.unitSelector.basicType.HasFlag(UnitBasicType.Human))
            {
                // Counts matching humans and compares that count with the request's number using
                // the request's comparison type.
                if (!humans.Where(a => a.unitLinker.CheckUnit(data.value1)).Count().CompareTo(data.value2, data.value3))
                {
                    return false;
                }
            }

            if (data.value1.unitSelector.basicType.HasFlag(UnitBasicType.Building))
            {
                if (!occupyBuildings.Where(a => a.unitLinker.CheckUnit(data.value1)).Count().CompareTo(data.value2, data.value3))
                {
                    return false;
                }
            }
        }

        foreach (SerializableData<GridChecker, CompareType, int> data in _checker.gridRequests)
        {
            // HasFlag counts a grid only if its biome type contains all bits of the requested
            // biome flag.
            if (!occupyGrids.Where(a => a.mainGridData.biomeType.HasFlag(data.value1.biomeFlag)).Count().CompareTo(data.value2, data.value3))
            {
                return false;
            }
        }

        foreach (Config_TechNode data in _checker.techNodeRequests)
        {
            // Each required tech is looked up by config in techNodes and must be active.
            if (!techNodes.Find(a => data == a.config).isActive)
            {
                return false;
            }
        }
        
        return true;
    }
    #endregion
    
    public float GetFaithValue(Config_Faith _faith)
    {
        int count = faithCountDict[_faith];
        // Weighted value is factor × followers, raised by 10% for the current non-empty faith. A
        // factor of 2 with 10 followers gives 20, or 22 if it is the current faith, so a
        // challenger needs more than 10% extra weight to replace it.
        return _faith.faithFactor * count * (_faith == currentFaith && !_faith.isEmpty ? 1.1f : 1f);
    }

    #region 交易相关
    /// <summary>
    /// Trade needs a settled partner other than itself, and both the mood and the intimacy config
    /// must include the Trade flag.
    /// </summary>
    public bool CanTradeWith(Society _society)
    {
        if (_society == this)
            return false;
        
        if (!_society.isSettleDown)
            return false;

        if (!GetMoodConfigToSociety(_society).societySocialBehaviorSpecialFunc.HasFlag(SocietySocialBehaviorSpecialFunc.Trade))
            return false;
        if (!GetIntimacyConfigToSociety(_society).societySocialBehaviorSpecialFunc.HasFlag(SocietySocialBehaviorSpecialFunc.Trade))
            return false;

        // Only resources whose price ratio, buyer over seller, is at least tradePriceRatio count.
        // With a threshold of 1.2, buyer 1.5 over seller 1.0 gives 1.5 and qualifies, adding
        // seller quantity × tradeMaxRatio, e.g. 100 × 0.1 = 10. The sum must exceed tradeMinCount.
        if (ConfigTables.I.resources.Sum(_resource => {
                var sellerResource = resourceMarkets[_resource.index];
                var buyerResource = _society.resourceMarkets[_resource.index];
                var ratio = buyerResource.priceRatio / sellerResource.priceRatio;
                if (ratio >= Config_Level.I.tradePriceRatio) return sellerResource.existingQuantity * Config_Level.I.tradeMaxRatio;
                return 0f;
            }) <= Config_Level.I.tradeMinCount)
        {
            return false;
        }

        // Same resource filter, but summing the partner's quantities, so both sides must hold
        // enough of the qualifying goods.
        if (ConfigTables.I.resources.Sum(_resource => {
                var sellerResource = resourceMarkets[_resource.index];
                var buyerResource = _society.resourceMarkets[_resource.index];
                var ratio = buyerResource.priceRatio / sellerResource.priceRatio;
                if (ratio >= Config_Level.I.tradePriceRatio) return buyerResource.existingQuantity * Config_Level.I.tradeMaxRatio;
                return 0f;
            }) <= Config_Level.I.tradeMinCount)
        {
            return false;
        }

        return true;
    }
    #endregion
    
    #region 文明的寺庙状况刷新
    public void UpdateTemplesStatus()
    {
        // The query is lazy, so it is evaluated again inside each faith's loop.
        IEnumerable<Building> missingTemples =
            occupyBuildingDatas.Where(a => a.Key.functionalBuildingType == SerializableFunctionalBuildingType.Temple)
                .SelectMany(a => a.Value);
        foreach (KeyValuePair<Config_Faith, Dictionary<MapGrid, float>> gridTurbulecetData in gridTurbulencetDict)
        {
            // Each faith's turbulence over all grids, divided by templeFailtureEachHuman and
            // truncated, limits how many temples fail. A total of 25 with 10 per human allows 2.
            int maxMissingTempleCount =
                (int)(gridTurbulecetData.Value.Sum(a => a.Value) / Config_Level.I.templeFailtureEachHuman);
            // Candidates are the field or plain temple, or buildings listed in that faith's
            // constant turbulence data; the ones with the largest effect radius are buffed first.
            foreach (Building building in missingTemples.Where(a =>a.config == Config_Level.I.fieldTemple|| a.config == Config_Level.I.plainTemple || gridTurbulecetData.Key.constantlyTurbulenceUnitData.Any(b => b.unitType == SerializableUnitType.Building && b.unitPresetId == a.config.index))
                         .OrderByDescending(a => a.AffectRadious).Take(maxMissingTempleCount))
            {
                building.unitLinker.buffHandler.AttachBuff(new Buff(Config_Level.I.templeFailureBuff, 0f), 1);
            }

            // Each faith's turbulence is cleared after use, so it builds up again from zero until
            // the next daily check.
            gridTurbulecetData.Value.Clear();
        }
    }
    #endregion
    
    public void UpdateFaith()
    {
        // Recounts followers per faith from the humans and drops those without one, then picks the
        // faith with the highest weighted value. The incumbent bonus in GetFaithValue applies
        // here.
        faithCountDict = humans.GroupBy(a => a.attributeHandler.currentFaith).Where(a => a.Key != null)
            .ToDictionary(a => a.Key, a => a.Count());
        Config_Faith maxFaith = faithCountDict.MaxOf(a => GetFaithValue(a.Key)).Item1.Key;

        if (currentFaith != maxFaith)
        {
            // A change is logged only between two real faiths; gaining a first faith or losing the
            // last one is not logged.
            if (currentFaith != null && maxFaith != null)
            {
                LocalizeText text = Config_LocalizedText.I.logFaithChange.Text;
                text.AddSubText("OldFaith",currentFaith.DisplayName);
                text.AddSubText("NewFaith",maxFaith.DisplayName);
                LogEvent(text, false);
            }
            currentFaith = maxFaith;
            societyLinker.OnSocietyChange?.Invoke();

            // Switching to an Olympion faith makes this the tech tree society and completes the
            // faith guide. Any other faith falls back to automatic research.
            if (currentFaith != null && currentFaith.IsOlympion)
            {
                Level.I.techTreeSociety = this;
                Level.I.CompleteGuide(GuideType.ChangeSocietyFaith);
                if (isSettleDown)
                {
                    ResetTaskCounter();
                }
            }
            else
            {
                SetAutoResearchTechNode();
            }
        }
    }

    public void UpdateBuildBuildings()
    {
        // Combines family wild houses, buildings in planning areas and preset buildings; Union
        // removes duplicates, so a building in more than one source appears once.
        buildBuildings = families.Select(a => a.wildHouse).Where(a => a != null)
            .Union(planningAreas.SelectMany(a => a.buildingAreas).Select(a => a.building).Where(a => a != null))
            .Union(presetBuildings).ToList();
    }
}
