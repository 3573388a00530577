/*
 * Runs a human unit's working hours as one state of a state machine. OnEnter resets targets and
 * tickers. OnUpdate then rests, idles in the guard area, or calls Work on each update. Work first
 * finishes an unbuilt workplace, then tries the occupation's work behaviors in order; the first
 * one that does not return Fail handles that update, and if all of them fail the unit moves toward
 * giving up its occupation. Targets found on one update are kept in fields and rechecked on later
 * updates, so one job spans many updates. Tickers pace searches and actions, and
 * Serialize/Deserialize save and restore this state, with units stored by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Work state for a single human. The target fields hold work in progress between updates, and the
/// event listeners registered in the constructor clear or use that data when the unit's occupation
/// changes, when it kills something, or when it leaves the main world.
/// </summary>
public class HumanCycleBehavior_Work: IState
{
    /// <summary>
    /// Owning behavior handler; every unit query in this class goes through handler.holder and its
    /// unitLinker.
    /// </summary>
    public HumanBehaviorHandler handler;
    /// <summary>
    /// Set only in OnEnter when health is at or below the can't-work threshold, and cleared in
    /// OnExit, so a unit that starts the shift too hurt rests for the whole shift.
    /// </summary>
    public bool isResting;
    /// <summary>
    /// Paces the build animations: construction of the own workplace and of target buildings or map
    /// points all share this one ticker.
    /// </summary>
    public Ticker actionTicker;
    /// <summary>
    /// Search tickers, one per work behavior at the same index as in the occupation's workBehaviors
    /// list. Work adds tickers when there are fewer than behaviors and never removes any.
    /// </summary>
    public List<Ticker> workBehaviorTickers = new List<Ticker>();
    /// <summary>
    /// Counts toward cancelling the occupation while nothing gets done; OnWork clears it, so only
    /// an unbroken run of idle updates leads to the cancellation.
    /// </summary>
    public Ticker giveUpOccupationTicker;
    /// <summary>
    /// Delays choosing a new stroll spot inside the workplace during PerformCraft.
    /// </summary>
    public Ticker newStrollPosTicker;
    /// <summary>
    /// While the unit belongs to a society but has an empty occupation, this fires every
    /// giveUpSocietyHour and raises the handler's giveUpSocietyOfWork counter.
    /// </summary>
    public Ticker giveUpSocietyTicker;
    /// <summary>
    /// Interior cell the unit walks to during PerformCraft; null means no spot is chosen yet.
    /// </summary>
    public Vector2Int? strollPos;
    /// <summary>
    /// Which of the two patrol corners is the current goal; Patrol flips it between 0 and 1.
    /// </summary>
    public int patrolIndex;
    public ResourceNode resourceNodeTarget;
    public Building buildingTarget;
    /// <summary>
    /// Map cell waiting for road or plain construction. ClearData does not reset it; it is dropped
    /// only when it can no longer be built or reached.
    /// </summary>
    public MapPoint pointTarget;
    public Beast beastTarget;
    public UnitBase unitTarget;
    public Config_Resource resourceTarget;
    /// <summary>
    /// Pending land path request for a trade trip. The ExitMainWorld listener cancels it, and Trade
    /// clears it once its result is known.
    /// </summary>
    public LandPathResult landPathResult;
    /// <summary>
    /// Society picked as the trade partner when the path request was registered; it is read back
    /// once the path succeeds.
    /// </summary>
    public Society tradeSociety;
    public Vector2Int? leadCollectivePrayPos;
    /// <summary>
    /// Creates the tickers from the unit's cycle hour and registers event listeners that stay for
    /// the unit's lifetime.
    /// </summary>
    public HumanCycleBehavior_Work(HumanBehaviorHandler _human)
    {
        this.handler = _human;
        actionTicker = new Ticker(handler.holder.unitLinker.GetCycleHour());
        newStrollPosTicker = new Ticker(handler.holder.unitLinker.GetCycleHour());
        giveUpOccupationTicker = new Ticker(handler.holder.unitLinker.GetCycleHour());
        giveUpSocietyTicker = new Ticker(handler.holder.unitLinker.GetCycleHour());
        // A new occupation makes all old targets meaningless, so they are dropped at once rather
        // than rechecked later.
        handler.holder.unitLinker.AddListener(UnitEventType.OccupationChange, () => ClearData());
        // When this unit kills something, the loot goes to its society or family: the configured
        // resources for a resource node, or the recipe results for a beast. Any other kind of
        // target yields nothing here.
        handler.holder.unitLinker.AddListener<UnitBase>(UnitEventType.Kill, (_target) =>
        {
            if (_target is ResourceNode resourceNode)
            {
                LootResources(resourceNode.config.resources, handler.holder.unitLinker.GetCenterViewPos());
            }
            else if (_target is Beast beast)
            {
                LootResources(beast.config.recipe.results, handler.holder.unitLinker.GetCenterViewPos());
            }
        });
        // Cancels a pending trade path when the unit leaves the main world, so a result computed
        // for the old world is never used.
        handler.holder.unitLinker.AddListener(UnitEventType.ExitMainWorld, () =>
        {
            if (landPathResult != null)
            {
                landPathResult.Cancel();
                landPathResult = null;
            }
        });
        
    }

    void IState.OnEnter()
    {
        // Lower scores mean worse health here. A score equal to the threshold already counts as
        // too hurt to work.
        if (handler.holder.AttributeHandler.HealthConfig.score <= Config_Level.I.cantWorkHealth.score)
        {
            isResting = true;
        }
        // Starts each shift with fresh action and search timers, so no progress carries over from
        // an earlier shift.
        actionTicker.Clear();
        ClearFindTicker();
        ClearData();
        // Picks the starting patrol corner at random, so units on the same workplace do not all
        // head the same way.
        patrolIndex = Level.I.levelRandom.Range(0, 2);
    }

    /// <summary>
    /// Drops the current targets. pointTarget, resourceTarget, tradeSociety and landPathResult are
    /// left as they are.
    /// </summary>
    public void ClearData()
    {
        strollPos = null;
        resourceNodeTarget = null;
        buildingTarget = null;
        beastTarget = null;
        unitTarget = null;
        leadCollectivePrayPos = null;
    }

    /// <summary>
    /// Ends the rest flag with the shift, so the next OnEnter decides resting again from the
    /// current health.
    /// </summary>
    void IState.OnExit()
    {
        isResting = false;
    }

    void IState.OnUpdate()
    {
        // Resting comes first: a resting unit does not react to stopWorkCounter and never calls
        // Work.
        if (isResting)
        {
            handler.restUnitBehavior.Rest();
            return;
        }
        // A positive stopWorkCounter makes the unit wander in its guard area instead of working,
        // and none of the give-up timers advance.
        if (handler.holder.unitLinker.stopWorkCounter > 0)
        {
            handler.holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Guard);
            return;
        }
        Work();
    }

    /// <summary>
    /// Chooses the work for this update. Steps: status log, society give-up counting, workplace
    /// ownership check, construction of an unfinished workplace, then the ordered work behaviors.
    /// Any of these steps may end the update early.
    /// </summary>
    public void Work()
    {
        // The status line is logged only for the unit the player is currently inspecting.
        if (PlayerControl.I.CurrentReadable == handler.holder)
        {
            handler.holder.unitLinker.animalHandler?.LogStatus(Config_LocalizedText.I.logWorkStatus.Text);
        }
        OccupationHandler occupation = handler.holder.unitLinker.occupationHandler;
        Building workHouse = occupation.workHouse;
        // Having a society but no occupation counts toward leaving the society. Any other case
        // resets both the timer and the counter, so only uninterrupted hours without an occupation
        // add up.
        if (handler.holder.unitLinker.GetSociety() != null && occupation.CurrentOccupation.IsEmpty)
        {
            giveUpSocietyTicker.Tick(Config_Level.I.giveUpSocietyHour, () =>
            {
                handler.holder.unitLinker.humanBehaviorHandler.giveUpSocietyOfWork++;
            });
        }
        else
        {
            giveUpSocietyTicker.Clear();
            handler.holder.unitLinker.humanBehaviorHandler.giveUpSocietyOfWork = 0;
        }
        // A building-bound occupation with no workplace, or with one owned by a different society
        // (including the unit having none), cannot be worked, so the unit heads toward giving up.
        if (occupation.CurrentOccupation.isNeedBuilding && (workHouse == null || workHouse.SocietyOwner != handler.holder.unitLinker.GetSociety()))
        {
            TryGiveUp();
            return;
        }
        
        // An unfinished workplace takes priority over every work behavior. The unit walks to the
        // door and, once there, triggers a build animation each time actionTicker fires for
        // longActionDuration. The return keeps the behaviors from running until the building is
        // complete.
        if (workHouse != null && !workHouse.isBuildComplete)
        {
            if (handler.holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(workHouse.DoorPos), Vector2Int.zero) == ExecuteStatus.Succuss)
            {
                if (PlayerControl.I.CurrentReadable == handler.holder)
                {
                    LocalizeText text = new LocalizeText();
                    text.content = "{0}{1}";
                    text.AddSubText("0", Config_LocalizedText.I.logBuild.Text);
                    text.AddSubText("1", workHouse.unitLinker.GetFullName());
                    handler.holder.unitLinker.animalHandler?.LogStatus(text);
                }
                // The build amount passed to the animation event scales with the unit's work
                // speed.
                actionTicker.Tick(Config_Level.I.longActionDuration, () =>
                {
                    handler.holder.unitLinker.unitViewHandler.FaceTo(workHouse.unitLinker.GetViewPos());
                    handler.holder.unitLinker.unitViewHandler.TriggerAnimEvent(AnimEventType.Build, InvokeAction.CreateBuildBuildingAction(workHouse, handler.holder.unitLinker.GetWorkSpeed()));
                });
            }
            return;
        }
        List<WorkBehavior> workBehaviors = occupation.CurrentOccupation.workBehaviors;
        // Keeps one ticker per behavior so each index has its own search timer. Example: three
        // behaviors and one ticker adds two new tickers.
        while (workBehaviors.Count > workBehaviorTickers.Count)
        {
            workBehaviorTickers.Add(new Ticker(handler.holder.unitLinker.GetCycleHour()));
        }
        // Behaviors are tried in list order, and the first result other than Fail (Running or
        // Success) ends the update. Earlier behaviors therefore take priority, and later ones run
        // only when the earlier ones report Fail.
        for (int i = 0; i < workBehaviors.Count; i++)
        {
            WorkBehavior workBehavior = workBehaviors[i];
            if (WorkBehavior(workBehavior, workBehaviorTickers[i]) != ExecuteStatus.Fail)
            {
                return;
            }
        }
        // Every behavior failed, so the unit returns to its workplace or wanders while the give-up
        // ticker advances.
        TryGiveUp();
    }

    /// <summary>
    /// Runs one update of a single work behavior. It returns Fail when there is nothing to do,
    /// which lets Work try the next behavior, and Running or Success when this behavior is in
    /// charge of the update. Target fields set here persist across updates.
    /// </summary>
    private ExecuteStatus WorkBehavior(WorkBehavior _workBehavior, Ticker _workBehaviorTicker)
    {
        // Converts the behavior range from world units to grid cells, with at least one cell.
        // Example: maxBehaviorDistance 50 and gridSize 16 give 3, and a range of 10 gives 0, which
        // is raised to 1.
        int maxWorkGridDistance = Mathf.Max(handler.maxBehaviorDistance / Config_Level.I.gridSize, 1);
        Building workHouse = handler.holder.unitLinker.occupationHandler.workHouse;
        Society society = handler.holder.unitLinker.GetSociety();
        Family family = handler.holder.unitLinker.GetFamily();

        // A building stays a valid target only while it is unfinished, owned by the unit's current
        // society, and reachable.
        bool CanBuildBuilding(Building _building)
        {
            return !_building.isBuildComplete && _building.SocietyOwner == handler.holder.unitLinker.GetSociety() && !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(_building);
        }

        // A cell stays valid while it still needs a road or plain built and the unit can reach it.
        bool CanBuildCell(MapPoint _cell)
        {
            return (_cell.NeedBuildRoad || _cell.NeedBuildPlain) && !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(new MoveTarget(_cell.pos));
        }

        // Scans the global list and takes the first reachable plain point within
        // maxBehaviorDistance, not the nearest one. The range check uses cross distance on
        // positions, not the grid radius.
        bool TryGetNeedBuildPlainPoint()
        {
            foreach (MapPoint point in Map.I.needBuildPlainPoints)
            {
                if ((point.pos - handler.holder.PivotPos).CrossDistance() < handler.maxBehaviorDistance && !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(new MoveTarget(point.pos)))
                {
                    pointTarget = point;
                    return true;
                }
            }
            return false;
        }

        // Takes the first unfinished, reachable building in the society's list within
        // maxBehaviorDistance. society is non-null here only because TryGetNeedBuildTarget checks
        // it first.
        bool TryGetNeedBuildBuilding()
        {
            foreach (Building building in society.needBuildBuildings)
            {
                if (!building.isBuildComplete && (building.PivotPos - handler.holder.PivotPos).CrossDistance() < handler.maxBehaviorDistance && !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(building))
                {
                    buildingTarget = building;
                    return true;
                }
            }
            return false;
        }

        // Grid-radius search for the nearest cell needing construction, limited to grids the
        // society may build on and to reachable cells.
        bool TryGetNearestNeedBuildPoint()
        {
            pointTarget = Map.I.GetNearestNeedBuildPoint(handler.holder.PivotPos, maxWorkGridDistance,
                (grid) => society.buildableGrids.Contains(grid),
                (point) => !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(new MoveTarget(point.pos)));
            return pointTarget != null;
        }

        // Priority order is plain points, then society buildings, then the nearest buildable cell.
        // Each helper writes its own field, so a hit leaves either buildingTarget or pointTarget
        // set.
        bool TryGetNeedBuildTarget()
        {
            if (handler.holder.unitLinker.GetSociety() == null)
            {
                return false;
            }
            if (TryGetNeedBuildPlainPoint())
            {
                return true;
            }
            if (TryGetNeedBuildBuilding())
            {
                return true;
            }
            if (TryGetNearestNeedBuildPoint())
            {
                return true;
            }
            return false;
        }

        switch (_workBehavior.behaviorType)
        {
            case OccupationBehaviorType.StayInWorkHouse:
                // The unit counts as working even while still walking to the workplace. Only an
                // unreachable workplace returns Fail.
                switch (MoveToWorkHouse())
                {
                    case ExecuteStatus.Succuss:
                        OnWork();
                        return ExecuteStatus.Succuss;
                    case ExecuteStatus.Fail:
                        return ExecuteStatus.Fail;
                    default:
                        OnWork();
                        return ExecuteStatus.Running;
                }

            // Always Running, so no behavior listed after Wander is ever reached.
            case OccupationBehaviorType.Wander:
                handler.holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Guard);
                OnWork();
                return ExecuteStatus.Running;

            case OccupationBehaviorType.CollectResource:
                // A node that is no longer alive is dropped so that a new one can be searched for
                // on the same update.
                if (resourceNodeTarget != null && resourceNodeTarget.unitHandler.LifeStatus != LifeStatus.Alive)
                {
                    resourceNodeTarget = null;
                }
                if (resourceNodeTarget == null)
                {
                    // Searches are rate-limited by this behavior's own ticker. A hit clears every
                    // search ticker, so the next search after this target waits a full duration
                    // again.
                    _workBehaviorTicker.Tick(Config_Level.I.longActionDuration, () =>
                    {
                        resourceNodeTarget = Map.I.GetNearestResourceNode(handler.holder.PivotPos, maxWorkGridDistance,
                        (node) => node.config.resourceNodeType == _workBehavior.resourceNodeType && _workBehavior.bodySizeType.HasFlag(node.config.bodySizeType) && !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(node));
                        if (resourceNodeTarget != null)
                        {
                            ClearFindTicker();
                        }
                    });
                }
                if (resourceNodeTarget != null)
                {
                    // Hands the node to the social handler as an attack. The last callback drops
                    // the target, which triggers a new search later. Loot comes from the Kill
                    // listener, not from here.
                    handler.holder.unitLinker.socialBehaviorHandler.HandleSocial(resourceNodeTarget, Config_Level.I.attackBehavior, null, () => resourceNodeTarget = null);
                    OnWork();
                    return ExecuteStatus.Running;
                }
                else
                {
                    return ExecuteStatus.Fail;
                }

            case OccupationBehaviorType.BuildBuilding:
                // Invalid targets are replaced right away without waiting for the ticker. This can
                // set a new pointTarget while buildingTarget is being replaced, and the reverse.
                if (buildingTarget != null && !CanBuildBuilding(buildingTarget))
                {
                    buildingTarget = null;
                    TryGetNeedBuildTarget();
                }
                if (pointTarget != null && !CanBuildCell(pointTarget))
                {
                    pointTarget = null;
                    TryGetNeedBuildTarget();
                }
                // Only when no target at all is left does the throttled search run, using the
                // shorter duration.
                if (buildingTarget == null && pointTarget == null)
                {
                    _workBehaviorTicker.Tick(Config_Level.I.shortActionDuration, () =>
                    {
                        if(TryGetNeedBuildTarget())
                        {
                            ClearFindTicker();
                        }
                    });
                }
                if (buildingTarget == null && pointTarget == null)
                {
                    return ExecuteStatus.Fail;
                }
                // A building and a point can both be set at once. Both are then walked to and both
                // can trigger build animations in the same update, sharing actionTicker.
                if (buildingTarget != null)
                {
                    switch (handler.holder.unitLinker.moveBehaviorHandler.MoveTo(buildingTarget, Vector2Int.zero))
                    {
                        case ExecuteStatus.Succuss:
                        {
                            // Builds only after arriving (MoveTo Succuss). The result is looked up
                            // again when the ticker fires, so the building acted on is the current
                            // buildingTarget.
                            actionTicker.Tick(Config_Level.I.normalActionDuration, () =>
                            {
                                handler.holder.unitLinker.unitViewHandler.FaceTo(buildingTarget.unitLinker.GetViewPos());
                                handler.holder.unitLinker.unitViewHandler.TriggerAnimEvent(AnimEventType.Build, InvokeAction.CreateBuildBuildingAction(buildingTarget, handler.holder.unitLinker.GetWorkSpeed()));
                            });
                            break;
                        }
                        case ExecuteStatus.Fail:
                            buildingTarget = null;
                            break;
                    }
                }
                if (pointTarget != null)
                {
                    // Point targets count as reached within a one-cell offset instead of exactly
                    // on the cell.
                    switch (handler.holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(pointTarget.pos), Vector2Int.one))
                    {
                        case ExecuteStatus.Succuss:
                        {
                            actionTicker.Tick(Config_Level.I.normalActionDuration, () =>
                            {
                                // One QuickBuild covers the target cell and each of its eight
                                // neighbours that still needs building and is reachable. Example:
                                // if three neighbours qualify, four cells are passed to the build
                                // action.
                                List<MapPoint> points = new List<MapPoint>();
                                points.Add(pointTarget);
                                int bonus = 8;
                                for (int i = 0; i < bonus; i++)
                                {
                                    Vector2Int dir = Map.EIGHT_DIRS[i];
                                    MapPoint point = Map.I.GetMapPoint(dir + pointTarget.pos);
                                    if (point != null && CanBuildCell(point))
                                    {
                                        points.Add(point);
                                    }
                                }
                                handler.holder.unitLinker.unitViewHandler.TriggerAnimEvent(AnimEventType.QuickBuild, InvokeAction.CreateBuildPointAction(points, handler.holder.unitLinker.GetWorkSpeed()));
                            });
                            break;
                        }
                        case ExecuteStatus.Fail:
                            pointTarget = null;
                            break;
                    }
                }
                // Returns Running even when a move has just failed and cleared its target; the
                // next update then looks for a new one.
                OnWork();
                return ExecuteStatus.Running;

            case OccupationBehaviorType.Hunt:
                // Same flow as CollectResource: drop a dead target, search on the ticker, then
                // attack through the social handler.
                if (beastTarget != null && beastTarget.unitHandler.LifeStatus != LifeStatus.Alive)
                {
                    beastTarget = null;
                }
                if (beastTarget == null)
                {
                    _workBehaviorTicker.Tick(Config_Level.I.longActionDuration, () =>
                    {
                        // Only beasts whose config marks them as hunt targets, and that are
                        // reachable, are considered.
                        beastTarget = Map.I.GetNearestBeast(handler.holder.PivotPos, maxWorkGridDistance,
                        (beast) => beast.config.isHuntTarget && !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(beast));
                        if (beastTarget != null)
                        {
                            ClearFindTicker();
                        }
                    });
                }
                if (beastTarget != null)
                {
                    OnWork();
                    handler.holder.unitLinker.socialBehaviorHandler.HandleSocial(beastTarget, Config_Level.I.attackBehavior, null, () => beastTarget = null);
                    return ExecuteStatus.Running;
                }
                else
                {
                    return ExecuteStatus.Fail;
                }

            case OccupationBehaviorType.Craft:
                {
                    // Walk into the workplace first. Crafting starts only on arrival, and the
                    // craft handler's own status becomes the result.
                    ExecuteStatus r = MoveToWorkHouse();
                    if (r == ExecuteStatus.Succuss)
                    {
                        // The craft progress for this update is work speed times cycle hour. The
                        // unit counts as working only if the craft did not fail.
                        r = workHouse.craftHandler.Craft(handler.holder.unitLinker.GetWorkSpeed() * handler.holder.unitLinker.GetCycleHour(), false);
                        if (r != ExecuteStatus.Fail)
                        {
                            OnWork();
                        }
                    }
                    return r;
                }

            case OccupationBehaviorType.PerformCraft:
            {
                // Walks to the door until the unit is inside. This case never returns Fail, so
                // behaviors listed after it are not reached.
                if (!workHouse.IsInside(handler.holder.CenterPos))
                {
                    handler.holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(workHouse.DoorPos), Vector2Int.zero);
                }
                else
                {
                    OnWork();
                    if (!strollPos.HasValue)
                    {
                        // After longActionDuration a random interior cell is chosen. The upper
                        // corner is offset by one, which suggests an exclusive upper bound in
                        // Range.
                        newStrollPosTicker.Tick(Config_Level.I.longActionDuration, () => strollPos = Level.I.levelRandom.Range(workHouse.LeftBottomInsidePos, workHouse.RightTopInsidePos + Vector2Int.one));
                    }
                    if (strollPos.HasValue && handler.holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(strollPos.Value), Vector2Int.zero) == ExecuteStatus.Succuss)
                    {
                        // Once the stroll spot is reached, picks the recipe with the highest cost
                        // effectiveness among those the society can currently afford. It is null
                        // when none is affordable.
                        Config_Recipe recipe = workHouse.UnlockRecipes.OrderByDescending((a) => a.GetCostEffectiveness(society)).FirstOrDefault((a) => society.CheckResources(a.materials));
                        // Performs up to BuildingCraftCount crafts of that recipe. Resources are
                        // checked again before each one, so the loop stops producing once
                        // materials run out. Example: count 3 with materials for 2 produces 2.
                        for (int i = 0; i < workHouse.unitLinker.BuildingCraftCount; i++)
                        {
                            if (recipe != null && society.CheckResources(recipe.materials))
                            {
                                society.CostResources(recipe.materials, null);
                                handler.holder.unitLinker.unitViewHandler.TriggerAnimEvent(_workBehavior.performAnimEvent, InvokeAction.CreateGetResourcesAction(society, handler.holder, recipe.results));
                            }
                        }
                        // Clearing the spot starts a new stroll-and-perform cycle.
                        strollPos = null;
                    }
                }
                return ExecuteStatus.Running;
            }

            case OccupationBehaviorType.CraftShip:
                {
                    ExecuteStatus r = MoveToWorkHouse();
                    if (r == ExecuteStatus.Succuss)
                    {
                        r = workHouse.craftHandler.CraftShip(handler.holder.unitLinker.GetWorkSpeed() * handler.holder.unitLinker.GetCycleHour(), false);
                        if (r != ExecuteStatus.Fail)
                        {
                            OnWork();
                        }
                    }
                    return r;
                }

            case OccupationBehaviorType.Guard:
                // Guard targets are units of any kind. Dead ones are replaced by another random
                // pick.
                if (unitTarget != null && unitTarget.LifeStatus != LifeStatus.Alive)
                {
                    unitTarget = null;
                }
                if (unitTarget == null)
                {
                    _workBehaviorTicker.Tick(Config_Level.I.longActionDuration, () =>
                    {
                        // Candidates come from the society's guard list. They must lie within
                        // maxBehaviorDistance (inclusive, unlike the other range checks), stand in
                        // a guard grid, and not be on the move blacklist.
                        unitTarget = Level.I.RandomSelect(handler.holder.PivotPos, society.guardUnits.Where((a) =>
                            a != null
                            && (handler.holder.PivotPos - a.PivotPos).CrossDistance() <= handler.maxBehaviorDistance
                            && society.guardGrids.Contains(Map.I.GetMapGridWithPosWithoutCheck(a.PivotPos))
                            && !handler.holder.unitLinker.moveBehaviorHandler.blacklist.Contains(a)
                        ));
                        if (unitTarget != null)
                        {
                            ClearFindTicker();
                        }
                    });
                }
                if (unitTarget != null)
                {
                    OnWork();
                    handler.holder.unitLinker.socialBehaviorHandler.HandleSocial(unitTarget, Config_Level.I.attackBehavior, null, () => unitTarget = null);
                    return ExecuteStatus.Running;
                }
                else
                {
                    return ExecuteStatus.Fail;
                }

            case OccupationBehaviorType.Patrol:
            {
                // Always Running. The unit shuttles between the outside bottom-left corner and the
                // outside bottom-right corner of the workplace.
                ExecuteStatus result = ExecuteStatus.Running;
                switch (patrolIndex)
                {
                    case 0:
                    {
                        result = handler.holder.unitLinker.moveBehaviorHandler.MoveToNearest(new MoveTarget(workHouse.LeftBottomOutsidePos));
                        break;
                    }
                    case 1:
                    {
                        result = handler.holder.unitLinker.moveBehaviorHandler.MoveToNearest(new MoveTarget(new Vector2Int(workHouse.RightTopOutsidePos.x, workHouse.LeftBottomOutsidePos.y)));
                        break;
                    }
                }
                // Reaching a corner or failing to reach it both switch to the other corner, so an
                // unreachable corner does not stall the patrol.
                if (result == ExecuteStatus.Succuss || result == ExecuteStatus.Fail)
                {
                    patrolIndex = (patrolIndex + 1) % 2;
                }
                OnWork();
                return ExecuteStatus.Running;
            }

            case OccupationBehaviorType.Treat:
                // Treatment needs a patient who is alive. A dead target is dropped and a new
                // search follows.
                if (unitTarget != null && unitTarget.LifeStatus != LifeStatus.Alive)
                {
                    unitTarget = null;
                }
                if (unitTarget == null)
                {
                    _workBehaviorTicker.Tick(Config_Level.I.longActionDuration, () =>
                    {
                        // The predicate both filters and sets unitTarget and resourceTarget
                        // itself; GetNearestHuman's return value is not used. Patients must be in
                        // the same society, reachable, and either at or below treat health or
                        // carrying a treatable buff.
                        Map.I.GetNearestHuman(handler.holder.PivotPos, maxWorkGridDistance,
                        (_unit) =>
                        {
                            if (_unit.LifeStatus == LifeStatus.Alive && (_unit.AttributeHandler.HealthConfig.score <= Config_Level.I.treatHealth.score || _unit.buffHandler.buffs.Any((a) => a.config.canBeTreat)) && _unit.unitLinker.GetSociety() == society && !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(_unit))
                            {
                                foreach (Config_Resource resource in ConfigTables.I.treatMedicantResources)
                                {
                                    // For each medicine kind in order, the chance to pick it is a
                                    // curve of how many the patient's family holds. The first
                                    // successful roll fixes the patient and the medicine, so a
                                    // family with no stock may never be chosen.
                                    float intention = Config_Level.I.useMedicantIntention.Evaluate(_unit.Family.CheckResourcesCount(new List<SerializableKeyValue<Config_Resource, int>>() { new SerializableKeyValue<Config_Resource, int>(resource, 1) }));
                                    if (Level.I.levelRandom.Random(intention))
                                    {
                                        unitTarget = _unit;
                                        resourceTarget = resource;
                                        ClearFindTicker();
                                        return true;
                                    }
                                }
                            }
                            return false;
                        });
                    });
                }
                if (unitTarget != null)
                {
                    OnWork();
                    // When the treat interaction succeeds, one unit of the chosen medicine is
                    // taken from the patient's family and applied. Treatment is skipped if the
                    // stock ran out in the meantime. The target is cleared either way.
                    handler.holder.unitLinker.socialBehaviorHandler.HandleSocial(unitTarget, Config_Level.I.treatBehavior, () =>
                    {
                        List<SerializableKeyValue<Config_Resource, int>> costResources = new List<SerializableKeyValue<Config_Resource, int>>() { new SerializableKeyValue<Config_Resource, int>(resourceTarget, 1) };
                        if (unitTarget.Family.CheckResources(costResources))
                        {
                            unitTarget.Family.CostResources(costResources);
                            unitTarget.unitLinker.BeTreat(resourceTarget);
                        }
                        unitTarget = null;
                    }, () => unitTarget = null);
                    return ExecuteStatus.Running;
                }
                else
                {
                    return ExecuteStatus.Fail;
                }

            case OccupationBehaviorType.EmergencyTreat:
                // Mirrors Treat but only for dying units. Any other state, including recovered,
                // drops the target.
                if (unitTarget != null && unitTarget.LifeStatus != LifeStatus.Dying)
                {
                    unitTarget = null;
                }
                if (unitTarget == null)
                {
                    _workBehaviorTicker.Tick(Config_Level.I.longActionDuration, () =>
                    {
                        Map.I.GetNearestHuman(handler.holder.PivotPos, maxWorkGridDistance, (_unit) =>
                        {
                            if (_unit.LifeStatus == LifeStatus.Dying && _unit.unitLinker.GetSociety() == society && !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(_unit))
                            {
                                foreach (Config_Resource resource in ConfigTables.I.emergencyMedicantResources)
                                {
                                    // Uses the aid kit intention curve and the emergency medicine
                                    // list instead of the treat ones.
                                    float intention = Config_Level.I.useAidKitIntention.Evaluate(_unit.Family.CheckResourcesCount(new List<SerializableKeyValue<Config_Resource, int>>() { new SerializableKeyValue<Config_Resource, int>(resource, 1) }));
                                    if (Level.I.levelRandom.Random(intention))
                                    {
                                        unitTarget = _unit;
                                        resourceTarget = resource;
                                        ClearFindTicker();
                                        return true;
                                    }
                                }
                            }
                            return false;
                        });
                    });
                }
                if (unitTarget != null)
                {
                    OnWork();
                    // Uses the first-aid interaction and applies emergency treatment after paying
                    // one item from the patient's family.
                    handler.holder.unitLinker.socialBehaviorHandler.HandleSocial(unitTarget, Config_Level.I.firstAidBehavior, () =>
                    {
                        List<SerializableKeyValue<Config_Resource, int>> costResources = new List<SerializableKeyValue<Config_Resource, int>>() { new SerializableKeyValue<Config_Resource, int>(resourceTarget, 1) };
                        if (unitTarget.Family.CheckResources(costResources))
                        {
                            unitTarget.Family.CostResources(costResources);
                            unitTarget.unitLinker.BeEmergencyTreat(resourceTarget);
                        }
                        unitTarget = null;
                    }, () => unitTarget = null);
                    return ExecuteStatus.Running;
                }
                else
                {
                    return ExecuteStatus.Fail;
                }

            case OccupationBehaviorType.Redemption:
            {
                // Redemption needs a faith set on the workplace, and a workplace at all, since it
                // is read directly.
                Config_Faith faith = workHouse.attributeHandler.currentFaith;
                if (faith == null)
                {
                    return ExecuteStatus.Fail;
                }
                // The target is dropped when it dies or when the society can no longer pay one
                // unit of the chosen resource.
                if (unitTarget != null && (unitTarget.LifeStatus != LifeStatus.Alive || !society.CheckResources(new List<SerializableKeyValue<Config_Resource, int>>() { new SerializableKeyValue<Config_Resource, int>(resourceTarget, 1) })))
                {
                    unitTarget = null;
                }
                if (unitTarget == null)
                {
                    _workBehaviorTicker.Tick(Config_Level.I.longActionDuration, () =>
                    {
                        // The first redemption resource the society holds at least one of is
                        // chosen. Only then is a recipient searched for: another living member of
                        // the same society, reachable, at or below the happiness limit, and able
                        // to perform the pray behavior.
                        resourceTarget = _workBehavior.redemptionResources.FirstOrDefault((a) => society.CheckResources(new List<SerializableKeyValue<Config_Resource, int>>() { new SerializableKeyValue<Config_Resource, int>(a, 1) }));
                        if (resourceTarget != null)
                        {
                            unitTarget = Map.I.GetNearestHuman(handler.holder.PivotPos, maxWorkGridDistance, (_unit) => _unit.LifeStatus == LifeStatus.Alive
                                && _unit != handler.holder && _unit.unitLinker.GetSociety() == society
                                && _unit.AttributeHandler.HappinessConfig.score <= _workBehavior.redemptionMaxHappiness.score && _unit.unitLinker.CanPersonalBehavior(Config_Level.I.prayBehavior)
                                 && !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(_unit));
                            if (unitTarget != null)
                            {
                                ClearFindTicker();
                            }
                        }
                    });
                }
                if (unitTarget != null)
                {
                    OnWork();
                    // On success the society pays one unit without checking again here, and the
                    // recipient is redeemed with the faith, the resource and the workplace name.
                    handler.holder.unitLinker.socialBehaviorHandler.HandleSocial(unitTarget, Config_Level.I.redemptionBehavior, () =>
                    {
                        List<SerializableKeyValue<Config_Resource, int>> costResources = new List<SerializableKeyValue<Config_Resource, int>>() { new SerializableKeyValue<Config_Resource, int>(resourceTarget, 1) };
                        society.CostResources(costResources);
                        unitTarget.unitLinker.BeRedemption(faith, resourceTarget, workHouse.config.DisplayName);
                        unitTarget = null;
                    }, () => unitTarget = null);
                    return ExecuteStatus.Running;
                }
                else
                {
                    return ExecuteStatus.Fail;
                }
            }

            case OccupationBehaviorType.AnimalTrain:
                // Only living beasts marked as train targets are looked for.
                if (beastTarget != null && beastTarget.unitHandler.LifeStatus != LifeStatus.Alive)
                {
                    beastTarget = null;
                }
                if (beastTarget == null)
                {
                    _workBehaviorTicker.Tick(Config_Level.I.longActionDuration, () =>
                    {
                        beastTarget = Map.I.GetNearestBeast(handler.holder.PivotPos, maxWorkGridDistance,
                        (beast) => beast.unitHandler.LifeStatus == LifeStatus.Alive && beast.config.isTrainTarget && !handler.holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(beast));
                        if (beastTarget != null)
                        {
                            ClearFindTicker();
                        }
                    });
                }
                if (beastTarget != null)
                {
                    OnWork();
                    handler.holder.unitLinker.socialBehaviorHandler.HandleSocial(beastTarget, Config_Level.I.animalTrainBehavior, () =>
                    {
                        // Each successful interaction rolls with probability trainProb times work
                        // speed. Example: 0.2 at speed 1.5 gives 0.3. On success the beast leaves
                        // into the empty world and the society gains one of its resource. On
                        // failure the target is kept for another try.
                        if (Level.I.levelRandom.Random(beastTarget.config.trainProb * handler.holder.unitLinker.GetWorkSpeed()))
                        {
                            beastTarget.unitLinker.EnterEmptyWorld();
                            society.GetResources(new List<SerializableKeyValue<Config_Resource, int>>() { new SerializableKeyValue<Config_Resource, int>(beastTarget.config.resource, 1) });
                            beastTarget = null;
                        }
                    }, () => beastTarget = null);
                    return ExecuteStatus.Running;
                }
                else
                {
                    return ExecuteStatus.Fail;
                }

            case OccupationBehaviorType.Trade:
            {
                // Trade is possible only for a settled society and while the unit stands inside
                // one of its guard grids.
                if (!society.isSettleDown || !society.guardGrids.Contains(Map.I.GetMapGridWithPos(handler.holder.PivotPos)))
                {
                    return ExecuteStatus.Fail;
                }
                TradeBehaviorHandler tradeBehaviorHandler = handler.holder.unitLinker.tradeBehaviorHandler;
                // While a trade is under way or cooling down, the unit wanders and holds the
                // behavior slot with Running.
                if (tradeBehaviorHandler.stage != TradeStage.None || !tradeBehaviorHandler.IsTradeCoolDown)
                {
                    handler.holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Guard);
                    return ExecuteStatus.Running;
                }
                if (landPathResult == null)
                {
                    // Registers a path request to a random ground-layer grid of a random trade
                    // partner. The mood change is applied as soon as the request is made, whatever
                    // the path result turns out to be.
                    tradeSociety = SocietyControl.I.societies.Where((a) => society.CanTradeWith(a)).Random(Level.I.levelRandom);
                    if (tradeSociety != null)
                    {
                        MapGrid mapGrid = tradeSociety.occupyGrids.Where((a) => a.CenterLandGroup.layer == TilemapLayer.Ground).Random(Level.I.levelRandom);
                        if (mapGrid != null)
                        {
                            // Searches for a standable ground cell near the grid centre, bounded
                            // by the given search limit.
                            Vector2Int pos = Map.I.FindNearestStandablePos(TilemapLayer.Ground, mapGrid.CenterPointPos, Vector2Int.one, 1000);
                            landPathResult = Map.I.RegisterPathRequest(handler.holder.PivotPos, pos, handler.holder);
                            society.ModifyMood(tradeSociety, Config_Level.I.tradeMoodModifyValue);
                        }
                    }
                }
                // A finished path hands the trip to the trade handler in the Ready stage, with
                // source and target set, and logs the event. A failed path is dropped and returns
                // Fail.
                if (landPathResult != null && landPathResult.result != PathResultType.Waiting)
                {
                    if (landPathResult.result == PathResultType.Success)
                    {
                        tradeBehaviorHandler.stage = TradeStage.Ready;
                        tradeBehaviorHandler.sourceSociety = society;
                        tradeBehaviorHandler.sourcePos = handler.holder.PivotPos;
                        tradeBehaviorHandler.targetSociety = tradeSociety;
                        tradeBehaviorHandler.targetPos = landPathResult.ePoint;
                        landPathResult = null;
                        LocalizeText text = Config_LocalizedText.I.logTradeWithSociety.Text;
                        text.AddSubText("Name", handler.holder.DisplayName);
                        text.AddSubText("Occupation", handler.holder.unitLinker.occupationHandler.DisplayName);
                        text.AddSubText("TargetSociety", tradeSociety.DisplayName);
                        society.LogEvent(text);
                        return ExecuteStatus.Running;
                    }
                    else
                    {
                        landPathResult = null;
                        return ExecuteStatus.Fail;
                    }
                }
                // A pending path, or no partner found, also ends up here, so later behaviors or
                // the give-up logic run while waiting.
                return ExecuteStatus.Fail;
            }

            case OccupationBehaviorType.Meditation:
            {
                ExecuteStatus r = MoveToWorkHouse();
                if (r == ExecuteStatus.Succuss)
                {
                    // Cultivation is applied only inside the workplace, at twice the cycle hour
                    // per update.
                    handler.holder.unitLinker.humanBehaviorHandler.Cultivation(handler.holder.unitLinker.GetCycleHour() * 2f);
                    OnWork();
                }
                return r;
            }
        }
        // Behavior types with no case here count as failed.
        return ExecuteStatus.Fail;
    }

    /// <summary>
    /// Static check of whether a unit would find enough work for a behavior. Search-based types
    /// need at least requestCount candidates within the radius. Types with no case, including
    /// StayInWorkHouse, Wander and Guard, always pass. _workBehavior is read directly, so callers
    /// must pass it.
    /// </summary>
    public static bool CanWork(Human _human, Building _workHouse = null, WorkBehavior _workBehavior = null)
    {
        // Radius in grids equal to half the distance covered in a work shift. Example: hour speed
        // 10 and 8 work hours give 40, and with gridSize 10 that is 4 grids.
        int maxWorkGridDistance = Mathf.CeilToInt(Mathf.FloorToInt(_human.unitLinker.GetHourSpeed() * _human.humanBehaviorHandler.workHour / 2) / Config_Level.I.gridSize);
        Society society = _human.unitLinker.GetSociety();
        // Candidates needed before the work is considered available.
        int requestCount = 5;
        switch (_workBehavior.behaviorType)
        {
            case OccupationBehaviorType.CollectResource:
            {
                int count = 0;
                // The callback returns true once enough matches are found, so the scan can stop
                // early. The same filter as the CollectResource search is used.
                Map.I.ActionOnNearestResourceNodes(_human.CenterPos, maxWorkGridDistance, (node) =>
                {
                    if (node.config.resourceNodeType == _workBehavior.resourceNodeType && _workBehavior.bodySizeType.HasFlag(node.config.bodySizeType) && !_human.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(node))
                    {
                        count += 1;
                        if (count >= requestCount)
                        {
                            return true;
                        }
                    }
                    return false;
                });
                return count >= requestCount;
            }

            case OccupationBehaviorType.Hunt:
            {
                int count = 0;
                Map.I.ActionOnNearestBeasts(_human.CenterPos, maxWorkGridDistance, (beast) =>
                {
                    if (beast.config.isHuntTarget && !_human.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(beast))
                    {
                        count += 1;
                        if (count >= requestCount)
                        {
                            return true;
                        }
                    }
                    return false;
                });
                return count >= requestCount;
            }

            case OccupationBehaviorType.Craft:
            {
                int count = 0;
                List<Config_Recipe> list = _workHouse.UnlockRecipes;
                for (int i = 0; i < list.Count; i++)
                {
                    Config_Recipe recipe = list[i];
                    if (recipe.GetCostEffectiveness(society) > 0)
                    {
                        // Adds how many batches the society can afford of each recipe with
                        // positive cost effectiveness. Example: 2 batches of one recipe and 3 of
                        // another reach 5 and pass.
                        count += society.CheckResourcesCount(recipe.materials);
                        if (count >= requestCount)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            case OccupationBehaviorType.AnimalTrain:
            {
                int count = 0;
                Map.I.ActionOnNearestBeasts(_human.CenterPos, maxWorkGridDistance, (beast) =>
                {
                    if (beast.unitHandler.LifeStatus == LifeStatus.Alive && beast.config.isTrainTarget && !_human.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(beast))
                    {
                        count += 1;
                        if (count >= requestCount)
                        {
                            return true;
                        }
                    }
                    return false;
                });
                return count >= requestCount;
            }

            // Trade is available as soon as any society can be traded with. Distance and standing
            // position are not checked here.
            case OccupationBehaviorType.Trade:
            {
                List<Society> list = SocietyControl.I.societies;
                for (int i = 0; i < list.Count; i++)
                {
                    Society s = list[i];
                    if (society.CanTradeWith(s))
                    {
                        return true;
                    }
                }
                return false;
            } 

            default: return true;
        }
    }
    
    /// <summary>
    /// Marks this update as work, which feeds the work handler and resets the occupation give-up
    /// timer.
    /// </summary>
    public void OnWork()
    {
        handler.holder.unitLinker.workHandler.EffectWork(false);
        giveUpOccupationTicker.Clear();
    }

    /// <summary>
    /// Resets the search timer of every behavior, not only the one that found a target.
    /// </summary>
    private void ClearFindTicker()
    {
        workBehaviorTickers.ForEach((a) => a.Clear());
    }

    /// <summary>
    /// Idles at the workplace, or wanders if there is none or it cannot be reached. With a real
    /// occupation, each call also advances the timer that eventually cancels it.
    /// </summary>
    private void TryGiveUp()
    {
        if (handler.holder.unitLinker.occupationHandler.workHouse == null || MoveToWorkHouse() == ExecuteStatus.Fail)
        {
            handler.holder.unitLinker.moveBehaviorHandler.Wander(AreaType.Guard);
        }
        if (handler.holder.unitLinker.occupationHandler.CurrentOccupation.IsEmpty)
        {
            return;
        }
        // Cancels the occupation after giveUpOccupationHour of consecutive calls without any
        // OnWork in between.
        giveUpOccupationTicker.Tick(Config_Level.I.giveUpOccupationHour, () => handler.holder.unitLinker.occupationHandler?.CancelOccupation(true));
    }

    /// <summary>
    /// Succuss means the unit is at its workplace. On arriving at the door it is put into the
    /// building's unit container when the building has one. The workplace must not be null.
    /// </summary>
    private ExecuteStatus MoveToWorkHouse()
    {
        Building workHouse = handler.holder.unitLinker.occupationHandler.workHouse;
        if (workHouse.IsReached(handler.holder))
        {
            return ExecuteStatus.Succuss;
        }
        switch (handler.holder.unitLinker.moveBehaviorHandler.MoveTo(new MoveTarget(workHouse.DoorPos), Vector2Int.zero))
        {
            case ExecuteStatus.Succuss:
            {
                // Entering the container happens on the arrival update; on later updates IsReached
                // returns Succuss at once.
                workHouse.unitLinker.unitContainerHandler?.Enter(handler.holder);
                return ExecuteStatus.Succuss;
            }
            case ExecuteStatus.Fail:
                return ExecuteStatus.Fail;
            default:
                return ExecuteStatus.Running;
        }
    }

    /// <summary>
    /// Save format. The member numbers define the wire layout, units and societies are stored as
    /// integer ids, the resource as a string, and positions as nullable position data.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)]
        public bool isResting;
        [ProtoBuf.ProtoMember(2)]
        public Ticker actionTicker;
        [ProtoBuf.ProtoMember(3)]
        public Ticker giveUpOccupationTicker;
        [ProtoBuf.ProtoMember(4)]
        public Ticker newStrollPosTicker;
        [ProtoBuf.ProtoMember(5)]
        public Ticker giveUpSocietyTicker;
        [ProtoBuf.ProtoMember(6)]
        public List<Ticker> workBehaviorTickers = new List<Ticker>();
        [ProtoBuf.ProtoMember(7)]
        public Vector2IntExtend.Data strollPos;
        [ProtoBuf.ProtoMember(8)]
        public int patrolIndex;
        [ProtoBuf.ProtoMember(9)]
        public int resourceNodeTarget;
        [ProtoBuf.ProtoMember(10)]
        public int buildingTarget;
        [ProtoBuf.ProtoMember(11)]
        public Vector2IntExtend.Data pointTarget;
        [ProtoBuf.ProtoMember(12)]
        public int beastTarget;
        [ProtoBuf.ProtoMember(13)]
        public int unitTarget;
        [ProtoBuf.ProtoMember(14)]
        public string resourceTarget;
        [ProtoBuf.ProtoMember(15)]
        public LandPathResult.Data landPathResult;
        [ProtoBuf.ProtoMember(16)]
        public int tradeSociety;        
        [ProtoBuf.ProtoMember(17)]
        public Vector2IntExtend.Data leadCollectivePrayPos;
    }


    /// <summary>
    /// Object references are turned into ids, with 0 when absent; positions become null when unset.
    /// The tickers are written into the data object directly, without conversion.
    /// </summary>
    public Data Serialize()
    {
        Data data = new Data()
        {
            isResting = isResting,
            actionTicker = actionTicker,
            giveUpOccupationTicker = giveUpOccupationTicker,
            newStrollPosTicker = newStrollPosTicker,
            giveUpSocietyTicker = giveUpSocietyTicker,
            workBehaviorTickers = workBehaviorTickers,
            strollPos = strollPos.HasValue ? strollPos.Value.Serialize() : null,
            patrolIndex = patrolIndex,
            resourceNodeTarget = resourceNodeTarget?.unitHandler?.id ?? 0,
            buildingTarget = buildingTarget?.unitHandler?.id ?? 0,
            pointTarget = pointTarget != null ? pointTarget.pos.Serialize() : null,
            beastTarget = beastTarget?.unitHandler?.id ?? 0,
            unitTarget = unitTarget?.ID ?? 0,
            resourceTarget = resourceTarget?.Serialize(),
            landPathResult = landPathResult?.Serialize(),
            tradeSociety = tradeSociety?.id ?? 0,
            leadCollectivePrayPos = leadCollectivePrayPos.HasValue ? leadCollectivePrayPos.Value.Serialize() : null
        };
        return data;
    }

    /// <summary>
    /// Restores fields from data. Units are looked up by id through UnitControl and cast, and the
    /// point through the map. The event listeners from the constructor are not registered again
    /// here.
    /// </summary>
    public void Deserialize(Data data)
    {
        isResting = data.isResting;
        actionTicker = data.actionTicker;
        giveUpOccupationTicker = data.giveUpOccupationTicker;
        newStrollPosTicker = data.newStrollPosTicker;
        giveUpSocietyTicker = data.giveUpSocietyTicker;
        // The restored list replaces the current one. Work adds tickers if the occupation now has
        // more behaviors than saved tickers.
        workBehaviorTickers = data.workBehaviorTickers;
        strollPos = data.strollPos != null ? data.strollPos.Deserialize() : null;
        patrolIndex = data.patrolIndex;
        resourceNodeTarget = UnitControl.I.IdToUnit(data.resourceNodeTarget) as ResourceNode;
        buildingTarget = UnitControl.I.IdToUnit(data.buildingTarget) as Building;
        // The saved point is resolved to the current map cell at that position.
        pointTarget = data.pointTarget != null ? Map.I.GetMapPoint(data.pointTarget.Deserialize()) : null;
        beastTarget = UnitControl.I.IdToUnit(data.beastTarget) as Beast;
        unitTarget = UnitControl.I.IdToUnit(data.unitTarget);
        resourceTarget = ConfigExtend.Deserialize<Config_Resource>(data.resourceTarget);
        landPathResult = LandPathResult.Deserialize(data.landPathResult);
        tradeSociety = SocietyControl.IdToSociety(data.tradeSociety);
        leadCollectivePrayPos = data.leadCollectivePrayPos != null ? data.leadCollectivePrayPos.Deserialize() : null;
    }

    /// <summary>
    /// Each amount is adjusted by the unit's getResource modifier, then the whole batch goes to the
    /// society, or to the family if the unit has no society. Nothing is credited when both are
    /// missing.
    /// </summary>
    private void LootResources(List<SerializableKeyValue<Config_Resource, int>> _resources, Vector3 _pos)
    {
        // Builds a new list instead of changing the config list. Example: an entry of 3 wood
        // becomes whatever Modify returns for 3.
        List<SerializableKeyValue<Config_Resource, int>> resources = _resources.Select((a) => new SerializableKeyValue<Config_Resource, int>(a.key, handler.holder.unitLinker.getResource.Modify(a.value))).ToList();
        if (handler.holder.Society != null)
        {
            handler.holder.Society.GetResources(resources, _pos);
        }
        else
        {
            handler.holder.unitLinker.GetFamily()?.GetResources(resources, _pos);
        }
    }

    
}
