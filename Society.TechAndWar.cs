/*
 * Rebuilds a society's cached views of itself and runs its periodic decisions. Those decisions
 * cover tech research, war, equipment buying and which families join or leave. UpdateRefs refills
 * the member, occupation, building and cap collections and the per-human statistics, and most
 * other methods here read those collections, so they see the state of the last UpdateRefs call.
 * Tech nodes form a prerequisite graph wired by SetTechNodeInOut. Research time enters through
 * UpdateTechNode or the bulk AddTechProgress and is applied by the per-node AddTechProgress, which
 * activates a finished node and picks the next target. Random choices draw on Level.I.levelRandom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 社會
/// </summary>
public partial class Society : IReadable, IAbilityEffector
{
    /// <summary>
    /// Refills every cache in dependency order: humans, then adults from humans, then occupation
    /// groups from adults. Buildings come before their grouping and the build queue counts, and
    /// humans come before the per-human averages. Per-human values divide by at least 1, so a
    /// society with no humans gets zero averages instead of a division by zero.
    /// </summary>
    public void UpdateRefs()
    {
        // Only units that are Human are kept; other unit kinds in a family are skipped.
        this.humans.Clear();
        foreach (Family family in this.families)
        {
            List<UnitBase> units = family.GetUnits();
            for (int i = 0; i < units.Count; i++)
            {
                Human human = units[i] as Human;
                if (human != null)
                {
                    this.humans.Add(human);
                }
            }
        }
        this.adults.Clear();
        for (int j = 0; j < this.humans.Count; j++)
        {
            if (this.humans[j].unitLinker.IsGrowUp())
            {
                this.adults.Add(this.humans[j]);
            }
        }
        // Groups adults by current occupation. An occupation with no adult gets no key, so
        // ContainsKey in the UI list code means the occupation has at least one holder.
        this.occupationDatas.Clear();
        for (int k = 0; k < this.adults.Count; k++)
        {
            Config_Occupation currentOccupation = this.adults[k].occupationHandler.CurrentOccupation;
            List<Human> list;
            if (!this.occupationDatas.TryGetValue(currentOccupation, out list))
            {
                list = new List<Human>();
                this.occupationDatas[currentOccupation] = list;
            }
            list.Add(this.adults[k]);
        }
        // UpdateBuildBuildings refills buildBuildings before it is copied. occupyBuildings ends up
        // holding the society's own buildings followed by the neutral buildings on each occupied
        // grid.
        this.UpdateBuildBuildings();
        this.occupyBuildings.Clear();
        for (int i = 0; i < this.buildBuildings.Count; i++)
        {
            this.occupyBuildings.Add(this.buildBuildings[i]);
        }
        foreach (MapGrid grid in this.occupyGrids)
        {
            List<Building> gridNeutralBuildings = grid.mainGridData.neutralBuildings;
            for (int j = 0; j < gridNeutralBuildings.Count; j++)
            {
                this.occupyBuildings.Add(gridNeutralBuildings[j]);
            }
        }
        // Buckets occupied buildings by config, giving per-config lists and, through ContainsKey,
        // whether the society has any building of that config.
        this.occupyBuildingDatas.Clear();
        for (int k = 0; k < this.occupyBuildings.Count; k++)
        {
            Config_Building config_Building = this.occupyBuildings[k].config;
            List<Building> sameConfigBuildings;
            if (!this.occupyBuildingDatas.TryGetValue(config_Building, out sameConfigBuildings))
            {
                sameConfigBuildings = new List<Building>();
                this.occupyBuildingDatas[config_Building] = sameConfigBuildings;
            }
            sameConfigBuildings.Add(this.occupyBuildings[k]);
        }
        // The build queue holds every occupied building that is not yet complete, including
        // neutral ones on occupied grids.
        this.needBuildBuildings.Clear();
        for (int i = 0; i < this.occupyBuildings.Count; i++)
        {
            Building building = this.occupyBuildings[i];
            if (!building.isBuildComplete)
            {
                needBuildBuildings.Add(building);
            }
        }
        // Works from the lists filled just above, so it must stay after them.
        this.RecomputeBuildQueueCategoryCountsFromLists();
        // A cap is stored for every configured occupation and building, zero caps included, so
        // both dictionaries have a key for each config.
        this.maxOccupationDict.Clear();
        for (int j = 0; j < ConfigTables.I.occupations.Count; j++)
        {
            Config_Occupation occupation = ConfigTables.I.occupations[j];
            this.maxOccupationDict[occupation] = this.GetMaxOccupationCount(occupation);
        }
        this.maxBuildingDict.Clear();
        for (int k = 0; k < ConfigTables.I.buildings.Count; k++)
        {
            Config_Building buildingConfig = ConfigTables.I.buildings[k];
            this.maxBuildingDict[buildingConfig] = this.GetMaxBuildingCount(buildingConfig);
        }
        // techValue is the summed currentProgress of all tech nodes, active or not.
        this.techValue = 0f;
        foreach (TechNode techNode in this.techNodes)
        {
            this.techValue += techNode.currentProgress;
        }
        // Divisor for the per-human averages; 0 humans gives 1, so the averages become 0.
        int count = Mathf.Max(1, this.humans.Count);
        float num = 0f;
        for (int k = 0; k < this.humans.Count; k++)
        {
            num += this.humans[k].attributeHandler.Lifetime;
        }
        this.lifeTimePerHuman = num / (float)count;
        this.totalBattlePower = 0f;
        for (int k = 0; k < this.humans.Count; k++)
        {
            this.totalBattlePower += this.humans[k].unitLinker.BattlePower;
        }
        this.battlePowerPerHuman = this.totalBattlePower / (float)count;
        this.totalWealth = 0f;
        foreach (ResourceMarketData resourceMarketData in this.resourceMarkets)
        {
            // Stock valued at base price, e.g. 20 units at base price 5 add 100.
            this.totalWealth += resourceMarketData.existingQuantity * resourceMarketData.resource.basePrice;
        }
        foreach (Building occupiedBuilding in this.occupyBuildings)
        {
            // Each occupied building adds its build cost at base prices, scaled by
            // buildingPriceRatio. For example, 3 of a resource priced 4 plus 2 of one priced 10
            // gives 32, and a ratio of 0.5 makes that 16.
            this.totalWealth += occupiedBuilding.config.buildResources.Sum((SerializableKeyValue<Config_Resource, int> a) => a.key.basePrice * a.value) * Config_Level.I.buildingPriceRatio;
        }
        this.wealthPerHuman = this.totalWealth / (float)count;
        // Same valuation as totalWealth but at current market sell prices, looked up through
        // resource index into resourceMarkets.
        float totalSellValue = 0f;
        foreach (ResourceMarketData resourceMarketData in this.resourceMarkets)
        {
            totalSellValue += resourceMarketData.existingQuantity * (float)resourceMarketData.SellPrice;
        }
        foreach (Building occupiedBuilding in this.occupyBuildings)
        {
            totalSellValue += occupiedBuilding.config.buildResources.Sum((SerializableKeyValue<Config_Resource, int> a) => this.resourceMarkets[a.key.index].SellPrice * a.value) * Config_Level.I.buildingPriceRatio;
        }
        this.totalFood = 0f;
        foreach (ResourceMarketData resourceMarketData in this.resourceMarkets)
        {
            if (resourceMarketData.resource.isFood)
            {
                // foodNutrition acts as a percentage: 50 units with nutrition 20 add 10 food.
                this.totalFood += resourceMarketData.existingQuantity * resourceMarketData.resource.foodNutrition / 100f;
            }
        }
        this.foodPerHuman = this.totalFood / (float)count;
        // Ratio of the sell-price valuation to the base-price valuation; 1 means markets sell at
        // base price.
        this.priceIndex = totalSellValue / this.totalWealth;
        this.middleWealth = this.GetMiddleWealth();
    }

    /// <summary>
    /// Returns the family wealthPerHuman at which the running member count first reaches half of
    /// all members, a median weighted by UnitCount. Take families with wealth 1, 5 and 9 and counts
    /// 2, 1 and 4. The total is 7 and half is 3.5; the running counts 2, 3, 7 first reach 3.5 at
    /// the family with wealth 9.
    /// </summary>
    public float GetMiddleWealth()
    {
        if (families.Count == 0) return 0;
        var sortedFamilies = families.OrderBy(f => f.wealthPerHuman).ToList();
        float totalUnitCount = sortedFamilies.Sum(f => f.UnitCount);
        float accumulatedCount = 0;

        foreach (var family in sortedFamilies)
        {
            accumulatedCount += family.UnitCount;
            if (accumulatedCount >= totalUnitCount / 2)
            {
                return family.wealthPerHuman;
            }
        }

        // Fallback if the loop never returns: the wealthiest family's value.
        return sortedFamilies.Last().wealthPerHuman;
    }

    /// <summary>
    /// Building configs for the UI in config order, skipping hidden ones. A config the society
    /// already has is always listed; any other config is listed only if its cap is positive and
    /// CheckResourceShow accepts its build resource types.
    /// </summary>
    private List<Config_Building> GetUIBuildingDatas()
    {
        List<Config_Building> list = new List<Config_Building>();
        foreach (Config_Building config in ConfigTables.I.buildings.OrderBy(a => a.order).ToList())
        {
            if (config.isHideInUI)
            {
                continue;
            }
            bool flag = this.occupyBuildingDatas.ContainsKey(config);
            // GetValueOrDefault yields 0 for a config with no stored cap, which hides it unless
            // owned.
            int maxOccupationCount = this.maxBuildingDict.GetValueOrDefault(config);
            if (!flag)
            {
                if (maxOccupationCount <= 0)
                {
                    continue;
                }
                List<Config_Resource> buildResourceTypes = config.GetBuildResources(this).Select(a => a.key).ToList();
                if (!this.CheckResourceShow(buildResourceTypes))
                {
                    continue;
                }
            }
            list.Add(config);
        }
        return list;
    }

    /// <summary>
    /// Same rule as the building list, applied to occupations and their resourceCosts, but with no
    /// hidden flag to skip.
    /// </summary>
    private List<Config_Occupation> GetUIOccupationDatas()
    {
        List<Config_Occupation> list = new List<Config_Occupation>();
        foreach (Config_Occupation config in ConfigTables.I.occupations.OrderBy(a => a.order).ToList())
        {
            bool flag = this.occupationDatas.ContainsKey(config);
            int maxOccupationCount = this.maxOccupationDict.GetValueOrDefault(config);
            if (!flag)
            {
                if (maxOccupationCount <= 0)
                {
                    continue;
                }
                List<Config_Resource> costResourceTypes = config.resourceCosts.Select(a => a.key).ToList();
                if (!this.CheckResourceShow(costResourceTypes))
                {
                    continue;
                }
            }
            list.Add(config);
        }
        return list;
    }

    /// <summary>
    /// Reads dictionaries filled by UpdateRefs, so it should run after that.
    /// </summary>
    public void UpdateUIRefs()
    {
        uiBuildings = GetUIBuildingDatas();
        uiOccupations = GetUIOccupationDatas();
    }

    public bool IsNodeCanResearch(TechNode _node)
    {
        // Researchable means not yet active, every prerequisite active, not banned by the level,
        // and the needed resources and building present.
        return !_node.isActive && IsTechNodeCanActive(_node) && CheckResources(_node.config.needResources) && CheckBuildings(_node.config.needBuilding);
    }

    /// <summary>
    /// 獲取科技點可研究概率
    /// </summary>
    public Dictionary<TechNode, float> GetTechNodeResearchProb()
    {
        // Visits grid positions x by x, then y by y, and keeps inactive nodes whose prerequisites
        // are all active, without the ban, resource or building checks. Each kept node's share is
        // its weight over the total weight, e.g. weights 1 and 3 give 0.25 and 0.75.
        int xMax = this.techNodes.Max(a => a.config.pos.x);
        int yMax = this.techNodes.Max(a => a.config.pos.y);
        List<TechNode> list = new List<TechNode>();
        for (int i = 0; i <= xMax; i++)
        {
            for (int j = 0; j <= yMax; j++)
            {
                Vector2Int pos = new Vector2Int(i, j);
                TechNode techNode = techNodes.Find(a => a.config.pos == pos);
                if (techNode == null) continue;
                if (techNode.isActive) continue;
                bool flag = true;
                // Unlike IsTechNodeCanActive this loop does not stop early, but the outcome is the
                // same.
                for (int k = 0; k < techNode.inNodes.Count; k++)
                {
                    if (!techNode.inNodes[k].isActive)
                    {
                        flag = false;
                    }
                }
                if (flag)
                {
                    list.Add(techNode);
                }
            }
        }
        float totalWeight = 0;
        foreach (TechNode techNode in list)
        {
            int weight = techNode.weight;
            totalWeight += weight;
        }
        var result = new Dictionary<TechNode, float>();
        foreach (TechNode techNode in list)
        {
            int weight = techNode.weight;
            result.Add(techNode, weight / totalWeight);
        }
        return result;
    }

    public List<TechNode> GetCanResearchNodes()
    {
        // Returns researchable nodes ordered by x, then by y. Positions with no node are skipped,
        // and Find returns the first node at a position, so each position yields at most one node.
        int xMax = this.techNodes.Max(a => a.config.pos.x);
        int yMax = this.techNodes.Max(a => a.config.pos.y);
        List<TechNode> list = new List<TechNode>();
        for (int i = 0; i <= xMax; i++)
        {
            for (int j = 0; j <= yMax; j++)
            {
                Vector2Int pos = new Vector2Int(i, j);
                TechNode techNode = techNodes.Find(a => a.config.pos == pos);
                if (techNode == null) continue;
                if (!IsNodeCanResearch(techNode)) continue;
                list.Add(techNode);
            }
        }
        return list;
    }

    /// <summary>
    /// 獲取研究科技點
    /// </summary>
    public TechNode GetAutoResearchTechNode()
    {
        List<TechNode> canResearchNodes = GetCanResearchNodes();
        if (canResearchNodes.Count > 0)
        {
            // With a pagan faith, the first entry of the level's pagan priority list that is
            // currently researchable wins, in list order, before any random pick.
            if (this.currentFaith != null && this.currentFaith.IsPaganism && Level.I.processNodeData.paganPriorityTechNodes != null)
            {
                foreach (Config_TechNode needNode in Level.I.processNodeData.paganPriorityTechNodes)
                {
                    TechNode priorityNode = canResearchNodes.Find(a => a.config == needNode);
                    if (priorityNode != null)
                    {
                        return priorityNode;
                    }
                }
            }
            // Otherwise a random pick weighted by config.weight, not by the per-node weight raised
            // in SelectResearchTechNode.
            return canResearchNodes.Choose(a => a.config.weight, Level.I.levelRandom);
        }
        // Null when nothing is researchable; the bulk AddTechProgress stops on this.
        return null;
    }

    public float GetTechNodeSelectInterval()
    {
        // Averages CostTime over inactive nodes whose prerequisites are all active, then scales by
        // techNodeSelectHourMultiply; costs 10 and 30 with a multiplier of 2 give 40.
        float costTime = 0;
        int num = 0;
        foreach (TechNode techNode in this.techNodes)
        {
            if (!techNode.isActive && IsTechNodeCanActive(techNode))
            {
                costTime += techNode.config.CostTime;
                num += 1;
            }
        }
        return costTime / (float)num * Config_Level.I.techNodeSelectHourMultiply;
    }

    public bool IsTechNodeCanActive(TechNode _node)
    {
        // Stops at the first inactive prerequisite; a node with no prerequisites passes unless its
        // config is banned.
        bool flag = true;
        foreach (TechNode inNode in _node.inNodes)
        {
            if (!inNode.isActive)
            {
                flag = false;
                break;
            }
        }
        return flag && !Config_Level.I.banTechNodes.Contains(_node.config);
    }

    public void SetTechNodeInOut()
    {
        // Resolves each configured out node to the TechNode holding that config.
        foreach (TechNode techNode in this.techNodes)
        {
            foreach (Config_TechNode outNode in techNode.config.outNodes)
            {
                techNode.outNodes.Add(this.techNodes.Find(a => a.config == outNode));
            }
        }
        // In nodes are derived as the reverse links: a node's in nodes are every node that lists
        // it as an out node.
        foreach (TechNode techNode in this.techNodes)
        {
            foreach (TechNode dist in this.techNodes)
            {
                if (dist.outNodes.Contains(techNode))
                {
                    techNode.inNodes.Add(dist);
                }
            }
        }
        // Reorders links by row relative to the node's own y. In nodes run from the farthest row
        // to the nearest on each side: at y 5, in nodes at 8, 6, 5, 3 and 1 become 8, 6, 5, 1, 3.
        // Out nodes run nearest first on each side: the same rows become 6, 8, 5, 3, 1.
        foreach (TechNode techNode in this.techNodes)
        {
            int y = techNode.config.pos.y;
            List<TechNode> sortedInNodes = new List<TechNode>();
            List<TechNode> higherYInNodes = new List<TechNode>();
            List<TechNode> lowerYInNodes = new List<TechNode>();
            TechNode sameRowInNode = null;
            foreach (TechNode inNode in techNode.inNodes)
            {
                if (inNode.config.pos.y > y)
                {
                    higherYInNodes.Add(inNode);
                }
                if (inNode.config.pos.y < y)
                {
                    lowerYInNodes.Add(inNode);
                }
                if (inNode.config.pos.y == y)
                {
                    // A single slot holds the same-row link; when several share the row, the last
                    // one seen is the one placed.
                    sameRowInNode = inNode;
                }
            }
            sortedInNodes.AddRange(from a in higherYInNodes
                          orderby a.config.pos.y descending
                          select a);
            if (sameRowInNode != null)
            {
                sortedInNodes.Add(sameRowInNode);
            }
            sortedInNodes.AddRange(from a in lowerYInNodes
                          orderby a.config.pos.y
                          select a);
            techNode.inNodes = sortedInNodes;
            List<TechNode> sortedOutNodes = new List<TechNode>();
            List<TechNode> higherYOutNodes = new List<TechNode>();
            List<TechNode> lowerYOutNodes = new List<TechNode>();
            TechNode sameRowOutNode = null;
            foreach (TechNode outNode in techNode.outNodes)
            {
                if (outNode.config.pos.y > y)
                {
                    higherYOutNodes.Add(outNode);
                }
                if (outNode.config.pos.y < y)
                {
                    lowerYOutNodes.Add(outNode);
                }
                if (outNode.config.pos.y == y)
                {
                    sameRowOutNode = outNode;
                }
            }
            sortedOutNodes.AddRange(from a in higherYOutNodes
                           orderby a.config.pos.y
                           select a);
            if (sameRowOutNode != null)
            {
                sortedOutNodes.Add(sameRowOutNode);
            }
            sortedOutNodes.AddRange(from a in lowerYOutNodes
                           orderby a.config.pos.y descending
                           select a);
            techNode.outNodes = sortedOutNodes;
        }
    }

    /// <summary>
    /// 更新科技點
    /// </summary>
    public void UpdateTechNode()
    {
        if (this.curResearchTechNode != null)
        {
            // Speed is the society's own research speed plus its around speed, plus the around
            // speed of each related society whose intimacy config toward this society carries the
            // Alliance flag.
            ValueModifier valueModifier = this.societyLinker.techResearchSpeed + this.societyLinker.techResearchAroundSpeed;
            foreach (Society key in this.relationshipDict.Keys)
            {
                SocietySocialBehaviorSpecialFunc societySocialBehaviorSpecialFunc = key.GetIntimacyConfigToSociety(this).societySocialBehaviorSpecialFunc;
                if (societySocialBehaviorSpecialFunc.HasFlag(SocietySocialBehaviorSpecialFunc.Alliance))
                {
                    valueModifier += key.societyLinker.techResearchAroundSpeed;
                }
            }
            // The speed modifier is applied to one society update cycle measured in hours.
            this.AddTechProgress(this.curResearchTechNode, valueModifier.Modify((float)Config_Level.I.societyUpdateCycleHour));
        }
    }

    /// <summary>
    /// 累加科技點進度
    /// </summary>
    public void AddTechProgress(TechNode _techNode, float _value)
    {
        // Time given to a node that is not researchable is dropped.
        if (!IsNodeCanResearch(_techNode))
        {
            return;
        }
        _techNode.currentProgress += _value;
        // Progress past CostTime stays on the node; on completion the next target is picked at
        // once.
        if (_techNode.currentProgress >= _techNode.config.CostTime)
        {
            _techNode.Active(false);
            SetAutoResearchTechNode();
        }
    }

    public void SetAutoResearchTechNode()
    {
        // Can set null when nothing is researchable.
        this.curResearchTechNode = GetAutoResearchTechNode();
    }

    /// <summary>
    /// 累加科技點進度
    /// </summary>
    public float AddTechProgress(float _value)
    {
        // Spends the value in chunks no larger than techNodeRefreshInterval or the current node's
        // remaining cost, so one large value can finish several nodes. For example, with interval
        // 5, remaining cost 3 and value 20, the first chunk is 3, which completes the node and
        // leaves 17 for the next pick. The return value is non-zero only when no node is
        // researchable.
        while (_value > 0)
        {
            // Also re-picks when the current target stopped being researchable, e.g. it was
            // activated elsewhere.
            if (this.curResearchTechNode == null || !IsNodeCanResearch(this.curResearchTechNode))
            {
                this.SetAutoResearchTechNode();
            }
            if (this.curResearchTechNode == null) break;
            float max = Mathf.Min(Config_Level.I.techNodeRefreshInterval, curResearchTechNode.config.CostTime - curResearchTechNode.currentProgress);
            if (_value > max)
            {
                AddTechProgress(curResearchTechNode, max);
                _value -= max;
                // A full chunk that did not finish the node still re-picks, so the target can
                // change every interval.
                SetAutoResearchTechNode();
            }
            else
            {
                AddTechProgress(curResearchTechNode, _value);
                _value = 0f;
            }
        }
        return _value;
    }

    public void SelectResearchTechNode(TechNode _node, int _index, List<TechNode> _list)
    {
        // Active nodes stop the walk, so prerequisites behind an active node are not boosted.
        if (_node.isActive == true)
        {
            return;
        }
        // Index 0 only occurs at the top-level call, i.e. the node actually chosen.
        if (_index == 0)
        {
            Level.I.CompleteGuide(GuideType.ChooseTechNode);
        }
        // _list records visited nodes so a prerequisite shared by several paths is boosted once.
        if (!_list.Contains(_node))
        {
            _list.Add(_node);
            // Indexes past the end of techNodeWeight are still recorded but get no boost.
            if (_index < Config_Level.I.techNodeWeight.Count)
            {
                int value = Config_Level.I.techNodeWeight[_index];
                _node.weight += value;
                float max = Config_Level.I.techNodeSelectMaxRatio * _node.config.CostTime;
                // Adds max × value / first weight to progress, capped at max =
                // techNodeSelectMaxRatio × CostTime and never lowering existing progress. Take
                // ratio 0.2, cost 100, weights [10, 5], index 1 and progress 0: max is 20, the
                // addition is 10, and progress becomes 10.
                _node.currentProgress = Mathf.Max(_node.currentProgress, Mathf.Min(max, _node.currentProgress + max * value / Config_Level.I.techNodeWeight.First()));
            }
        }
        // Prerequisites are walked in y order, and _index rises for every sibling as well as
        // depth. With prerequisites A then B, A gets index 1, B gets 2, and A's own prerequisite
        // also gets 2.
        foreach (TechNode techNode in _node.inNodes.OrderBy(a => a.config.pos.y).ToList())
        {
            this.SelectResearchTechNode(techNode, ++_index, _list);
        }
    }

    public bool CanInvade
    {
        get
        {
            List<Human> list = this.GetSoilders(false, WarTask.None);
            List<UnitBase> needDefenseEnemies = this.GetNeedDefenseEnemies();
            // Requires an idle soldier, and either no enemy attacking an ally, or the society is
            // not settled and cantSettleDown is set.
            return list.Count > 0 && (needDefenseEnemies.Count <= 0 || (!this.isSettleDown && cantSettleDown));
        }
    }

    public bool IsWar
    {
        get
        {
            return this.isWar;
        }
        set
        {
            // OnSocietyChange fires only when the value actually changes.
            if (value == this.isWar) return;
            bool originalValue = this.isWar;
            bool newValue = value;
            this.isWar = newValue;
            // 只有當值發生變化時才調用
            if (originalValue != newValue)
                this.societyLinker.OnSocietyChange?.Invoke();
        }
    }

    public List<Human> GetSoilders(bool _onlyCaptain = false)
    {
        // Alive humans in soldier occupations, optionally only captains; it reads occupationDatas,
        // so it reflects the last UpdateRefs.
        return this.occupationDatas.Where(a => a.Key.IsSoldier && (!_onlyCaptain || a.Key.IsCaptain)).SelectMany(a => a.Value.Where(b => b.unitHandler.LifeStatus == LifeStatus.Alive)).ToList();
    }

    public List<Human> GetSoilders(bool _onlyCaptain, WarTask _warTask)
    {
        // Keeps only soldiers whose current war task equals _warTask exactly.
        return GetSoilders(_onlyCaptain).Where(a => a.warBehaviorHandler.Task == _warTask).ToList();
    }

    /// <summary>
    /// needOnCurrentWorld keeps only the soldiers who are in the society's own world; a null
    /// _warTask keeps every task.
    /// </summary>
    public List<Human> GetSoilders(bool needOnCurrentWorld, WarTask? _warTask = null)
    {
        return GetSoilders().Where(a => (!needOnCurrentWorld || a.World == World) && (_warTask == null || a.warBehaviorHandler.Task == _warTask)).ToList();
    }

    public bool IsAlliance(Society _target)
    {
        // Checked from this society's intimacy config toward the target, whereas UpdateTechNode
        // asks each other society for its config toward this one.
        SocietySocialBehaviorSpecialFunc societySocialBehaviorSpecialFunc = GetIntimacyConfigToSociety(_target).societySocialBehaviorSpecialFunc;
        return societySocialBehaviorSpecialFunc.HasFlag(SocietySocialBehaviorSpecialFunc.Alliance);
    }

    public List<UnitBase> GetNeedDefenseEnemies()
    {
        List<Society> alliances = SocietyControl.GetSocieties(a => IsAlliance(a));
        // Collects alive units on allied societies' grids, in this society's world, whose war task
        // is WarAttack and whose commander targets an allied society.
        var list = alliances.SelectMany(a => a.occupyGrids).SelectMany(a => a.GetWorldData(this.World).GetUnits(UnitBasicType.Human | UnitBasicType.Beast | UnitBasicType.Derivant | UnitBasicType.Backup_Animal_0 | UnitBasicType.Backup_Animal_1 | UnitBasicType.Backup_Animal_2)).Where(_unit =>
        {
            WarBehaviorHandler warBehaviorHandler = _unit.unitLinker.warBehaviorHandler;
            if (warBehaviorHandler != null && _unit.LifeStatus == LifeStatus.Alive && warBehaviorHandler.Task == WarTask.WarAttack)
            {
                if (alliances.Contains(warBehaviorHandler.CommanderTargetSociety))
                {
                    return true;
                }
            }
            return false;
        }).ToList();
        return list;
    }

    /// <summary>
    /// 更新戰爭
    /// </summary>
    public void UpdateWar()
    {
        // Defense comes first: if any ally is under attack, every idle soldier switches to defense
        // and no invasion is launched this update.
        List<UnitBase> list = this.GetNeedDefenseEnemies();
        if (list.Count > 0)
        {
            foreach (Human human in this.GetSoilders(false, WarTask.None))
            {
                IEnumerableExtend.Random(list, Level.I.levelRandom);
                human.unitLinker.warBehaviorHandler.SetTask(WarTask.WarDefense, null);
            }
        }
        else
        {
            // The war-world check looks at this society's own world, so in a war world no target
            // qualifies.
            List<Society> targetSocieties = SocietyControl.GetSocieties(a => !Map.I.IsWarWorld(World) && !this.IsAlliance(a) &&  a.WorldID == this.WorldID && a.occupyGrids.Count > 0 && CanWarWith(a));
            if (targetSocieties.Count > 0)
            {
                Society society = IEnumerableExtend.Random(targetSocieties, Level.I.levelRandom);
                // Each sent attacker raises mood toward the target by troopInvadeMoodModifyValue,
                // so the loop ends once mood rises above its negative or CanInvade fails. With
                // mood −30 and a value of 10, sends happen at −30, −20 and −10, three attackers if
                // enough idle soldiers exist.
                while (this.CanInvade && GetMoodToSociety(society) <= -Config_Level.I.troopInvadeMoodModifyValue)
                {
                    // Attackers are drawn from idle soldiers, weighted by age.
                    Human attacker = this.GetSoilders(false, WarTask.None).Choose(a => a.unitHandler.Age, Level.I.levelRandom);
                    attacker.unitLinker.warBehaviorHandler.SetTask(WarTask.WarAttack, society);
                    this.ModifyMood(society, Config_Level.I.troopInvadeMoodModifyValue);
                    LocalizeText localizedText = Config_LocalizedText.I.logInvade.Text;
                    localizedText.AddSubText("Name", attacker.unitLinker.GetFullName());
                    localizedText.AddSubText("Occupation", attacker.unitLinker.occupationHandler.DisplayName);
                    localizedText.AddSubText("TargetSociety", society.DisplayName);
                    this.LogEvent(localizedText, false);
                }
            }
        }
        // At war while allies need defending or any adult holds an occupation marked
        // CanBeWarCapital.
        this.IsWar = (list.Count > 0 || this.adults.Where(a => a.occupationHandler.CurrentOccupation.CanBeWarCapital).Count() > 0);
    }

    /// <summary>
    /// 分配裝備
    /// </summary>
	public void DistributeEquipment()
    {
        // Both queries are deferred LINQ, so the in-stock filter is re-evaluated for each soldier
        // and sees stock used up by earlier purchases.
        IEnumerable<Human> warHumen = adults.Where(a => a.occupationHandler.CurrentOccupation.IsSoldier);
        IEnumerable<ResourceMarketData> resources = ConfigTables.I.equipmentResources.Select(a => resourceMarkets[a.index]).Where(a => a.existingQuantity > 0);
        foreach (Human soilder in warHumen)
        {
            // Soldiers on a war task pass a discount ratio of 0.5 to the family resource checks;
            // idle soldiers pass 0.
            float discountSoldierRatio = soilder.warBehaviorHandler.Task != WarTask.None ? 0.5f : 0f;
            foreach (var resource in resources)
            {
                Buff buff = soilder.unitLinker.buffHandler.buffs.Find(a => a.config.buffFlag == BuffFlag.Equipment);
                // Buys when the soldier has no equipment buff, the offered level is higher, or the
                // level is equal and under 10% of the current buff's duration remains.
                if (buff == null || resource.resource.equipmentBuff.Level > buff.config.Level || (resource.resource.equipmentBuff.Level == buff.config.Level && buff.RemainDurationRatio < 0.1f))
                {
                    var list = new List<SerializableKeyValue<Config_Resource, int>> { new SerializableKeyValue<Config_Resource, int>(resource.resource, 1) };
                    int myCount = soilder.Family.CheckResourcesCount(list, discountSoldierRatio);
                    // The chance to buy comes from the buyEquipmentIntention curve, evaluated on
                    // how many the family can afford.
                    float prob = Config_Level.I.buyEquipmentIntention.Evaluate(new float[] { myCount });
                    if (RandomExtend.Random(Level.I.levelRandom, prob) && soilder.Family.CheckResources(list, discountSoldierRatio))
                    {
                        soilder.buffHandler.AttachBuff(new Buff(resource.resource.equipmentBuff, 0f), 1);
                        soilder.Family.CostResources(list, discountSoldierRatio);
                        LocalizeText buyLog = Config_LocalizedText.I.logBuySth.Text;
                        buyLog.AddSubText("0", resource.resource.DisplayName);
                        soilder.unitLinker.animalHandler.LogEvent(buyLog);
                        // At most one purchase per soldier per call.
                        break;
                    }
                }
            }
        }
    }

    public void RecruitFamilies()
    {
        this.tempFamilyList.Clear();
        this.tempFamilyList.AddRange(this.families);
        // Caps sampling at 30 random member families per candidate; the snapshot in tempFamilyList
        // keeps families that join during this call out of the sample.
        int max = Mathf.Min(30, this.tempFamilyList.Count);
        // Base intimacy handed to GetFamilyIntimacy: the same-species value plus the effect of the
        // highest intimacy level.
        int num = Config_Level.I.humanSameSpeciesIntimacy + (ConfigTables.I.GetIntimacy(ConfigTables.I.intimacyRange.y).intimacyEffectToUnit);
        // Candidates have no society, at least one unit on a guarded grid, a wild house (if any)
        // lying wholly on buildable grids, and no history of giving up this society.
        List<Family> families = SocietyControl.GetFamilies(a => a.society == null && a.GetUnits().Any(_unit => guardGrids.Contains(Map.I.GetMapGridWithPos(_unit.PivotPos))) && (a.wildHouse == null || a.wildHouse.mapGrids.All(_grid => buildableGrids.Contains(_grid))) && !a.giveUpSocietyHistories.Contains(this));
        // Up to 10 random draws, which may repeat a candidate.
        int sum = Mathf.Min(10, families.Count);
        for (int i = 0; i < sum; i++)
        {
            Family family = families.Random(Level.I.levelRandom);
            // A candidate that joined on an earlier draw is skipped.
            if (family.society != null) continue;
            for (int j = 0; j < max; j++)
            {
                Family memberFamily = this.tempFamilyList.Random(Level.I.levelRandom);
                int intimacy = SocietyControl.GetFamilyIntimacy(memberFamily, family, num);
                // One sampled member with enough intimacy is enough for the candidate to join.
                if (intimacy >= Config_Level.I.joinSocietyIntimacy)
                {
                    this.AddFamily(family);
                    break;
                }
            }
        }
    }

    public void ExpelFamilies()
    {
        this.tempFamilyList.Clear();
        this.tempFamilyList.AddRange(this.families);
        // Samples up to 10 member families from a snapshot, so removals during the loop do not
        // change what is sampled.
        int max = Mathf.Min(30, this.tempFamilyList.Count);
        int checkCount = Mathf.Min(10, this.tempFamilyList.Count);
        int sameSpeciesIntimacy = Config_Level.I.humanSameSpeciesIntimacy + (ConfigTables.I.GetIntimacy(ConfigTables.I.intimacyRange.y).intimacyEffectToUnit);
        for (int i = 0; i < checkCount; i++)
        {
            Family family = this.tempFamilyList.Random(Level.I.levelRandom);
            if (family.society != null)
            {
                // Give-up counters of all the family's units raise the bar: leaveSocietyIntimacy
                // 20 and counters summing to 5 mean some sampled partner must exceed 25.
                int sum = family.GetUnits().Sum(a => a.unitLinker.humanBehaviorHandler.giveUpSocietyOfRest + a.unitLinker.humanBehaviorHandler.giveUpSocietyOfWork);
                int needIntimacy = Config_Level.I.leaveSocietyIntimacy + sum;
                bool flag = false;
                for (int j = 0; j < max; j++)
                {
                    Family memberFamily = this.tempFamilyList.Random(Level.I.levelRandom);
                    int intimacy = SocietyControl.GetFamilyIntimacy(memberFamily, family, sameSpeciesIntimacy);
                    // The sampled partner must itself belong to a society and can be the family
                    // being checked.
                    if (memberFamily.society != null && intimacy > needIntimacy)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    // A family that finds no partner above the bar within 30 samples is removed.
                    this.RemoveFamily(family);
                }
            }
        }
        // Runs after removals, which may have emptied or weakened the society.
        this.CheckBreak();
    }

    /// <summary>
    /// 加入族群
    /// </summary>
    public void AddFamily(Family _family)
    {
        // OnJoinSociety runs before the family is listed; member and occupation caches stay stale
        // until the next UpdateRefs.
        _family.OnJoinSociety(this);
        this.families.Add(_family);
    }
}
