/*
 * Moves one unit on the map. Behavior-tree calls plan and poll the route, and the per-tick update
 * walks it. MoveTo, MoveToNearest, Wander and FollowTarget return Running, Succuss or Fail each
 * time they are called. They choose between a long-range land-group path with door-to-door
 * transport requests, a short straight-line cell path and an asynchronous grid path request. The
 * chosen path is stored in path with pathStepIndex, and isPathMoving is set. OnLogicUpdate
 * consumes that state: it spends hourSpeed along the path, moves toward a safe point when the unit
 * is stuck in hard-blocked terrain, and applies a decaying push force. The Update hook clears
 * isPathMoving and isSafePointMoving, so walking continues only while some behavior keeps
 * re-requesting it. All of this state round-trips through the ProtoBuf Data class.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;
using System.Linq;

/// <summary>
/// Stages of MoveTo. None and Plan are handled by the same case, which decides whether a long-range
/// land path is needed. Move follows that land path's doors and then does the final approach
/// through MoveToPoint.
/// </summary>
public enum MoveStage 
{
    None, //没有行动
    Plan,
    Move,
    Finish
}

/// <summary>
/// One instance per unit. The constructor registers it on the unit's linker, and the other handler
/// methods reach it through holder.unitLinker.moveBehaviorHandler.
/// </summary>
public class MoveBehaviorHandler : IUnitBehaviorHandler
{
    public UnitBase holder;

    public MoveStage stage;

    //用于大范围寻路
    public LandPathResult landPathResult;
    /// <summary>
    /// Index into landPathResult.doors of the door being handled. For a floor door it is advanced
    /// once when a transport request is issued and once more when that transport succeeds.
    /// </summary>
    public int moveDoorIndex;
    /// <summary>
    /// Active vehicle request between two doors. It is cancelled and cleared by ResetMultiLandPath,
    /// and it is saved as its id, with 0 meaning none.
    /// </summary>
    public TransportRequest transportRequest;
    

    //存储了路径所用的所有节点
    public List<Vector2Int> path = new List<Vector2Int>();
    public Vector2Int searchStartPos;
    /// <summary>
    /// Target cell the current path or search was made for. MoveToPoint compares it with the newly
    /// predicted target cell to decide whether to throw the path away.
    /// </summary>
    public Vector2Int searchTargetPos;
    /// <summary>
    /// True when the path came from the straight-line check or the ignore-graph shortcut rather
    /// than from a finished grid search.
    /// </summary>
    public bool isStraightPath;
    /// <summary>
    /// Pending asynchronous grid search. MoveToPoint polls its result and calls EndPath once the
    /// result is adopted.
    /// </summary>
    public ABPathResult searchingPath;
    public IMoveTarget pathTarget;
    /// <summary>
    /// Set when a failed "nearest" search's partial path is adopted. Running off the end of such a
    /// path then reports Fail instead of replanning.
    /// </summary>
    public bool isSearchFailed;
    /// <summary>
    /// Set by MoveToPoint and cleared by Update every frame. OnLogicUpdate walks the path only
    /// while it is true.
    /// </summary>
    public bool isPathMoving;
    /// <summary>
    /// Index of the next path cell to walk toward. It equals path.Count once the path is finished,
    /// or once it has been abandoned because a step was blocked.
    /// </summary>
    public int pathStepIndex;
    /// <summary>
    /// 移动方向，单位向量，如果没在移动则为0向量，用于预测碰撞
    /// </summary>
    public Vector2 moveDir;


    /// <summary>
    /// Recomputed in Update only while there is neither a safe point nor a path. Execute uses it to
    /// ask for a safe point, and ExecutePriority uses it to raise priority.
    /// </summary>
    public bool isHardBlock; //硬阻挡（角色被完全在 MoveBlock 区域内时）

    /// <summary>
    /// Nearest standable cell found while stuck. OnLogicUpdate clears it when the unit lands
    /// exactly on it.
    /// </summary>
    public Vector2Int? safePoint;
    /// <summary>
    /// Set by Execute and cleared by Update. Movement toward safePoint therefore only happens in
    /// frames where this handler's own behavior ran.
    /// </summary>
    public bool isSafePointMoving;

    /// <summary>
    /// Targets that MoveTo gave up on. CanNotMoveToTarget fails them at once until the set is
    /// cleared, either periodically in Update or when the unit leaves the main world.
    /// </summary>
    public HashSet<IMoveTarget> blacklist = new HashSet<IMoveTarget>();
    public Ticker blacklistClearTicker;

    /// <summary>
    /// Distance covered per logic hour. It is recomputed by GetHourSpeed on spawn and on every
    /// cycle update.
    /// </summary>
    public float hourSpeed;
    /// <summary>
    /// Push velocity accumulated by AddForce. OnLogicUpdate applies it to the position and shrinks
    /// it in steps.
    /// </summary>
    public Vector2 force;
    public Ticker forceReduceTicker;

    /// <summary>
    /// Transport request used only while following a target that is riding a ship trip.
    /// </summary>
    public TransportRequest followTransportRequest;

    //漫游行为所需变量
    public bool isIdle;
    public Ticker wanderTicker;
    public Vector2 wanderDir;
    /// <summary>
    /// Current wander destination. It is cleared when MoveToNearest finishes or fails, so the next
    /// Wander call picks a new one.
    /// </summary>
    public MoveTarget? wanderTarget;
    /// <summary>
    /// Local area grids filled by FillAreaGrids when the society cannot supply a grid set.
    /// </summary>
    public List<MapGrid> areaGrids = new(16);

    /// <summary>
    /// 0 = 不阻止 >0 = 阻止 利用引用计数实现
    /// </summary>
    public byte isStopMovementCounter = 0;
    /// <summary>
    /// 0 = 不阻止 >0 = 阻止 利用引用计数实现
    /// </summary>
    public byte busyCounter = 0;
    /// <summary>
    /// While busy, OnLogicUpdate skips path and safe-point stepping and plays the idle animation,
    /// but still applies force.
    /// </summary>
    public bool IsBusy => busyCounter > 0;

    /// <summary>
    /// Beyond this CrossDistance to the target, floor-layer units plan a land path even when they
    /// share a land group with the target.
    /// </summary>
    const int MAX_STRAIGH_PATH_DISTANCE = 100;
    /// <summary>
    /// If the target has moved more than this CrossDistance from the land path's end point, MoveTo
    /// discards the land path and plans again.
    /// </summary>
    const int REFIND_DISTANCE = 50;

    /// <summary>
    /// Registers the handler on the linker. It hooks spawning, which computes speed, and leaving
    /// the main world, which drops every route, follow request, wander state and force. The wander
    /// ticker starts at a random point between 0 and wanderMoveHour, and the wander direction
    /// starts at a random angle.
    /// </summary>
    public MoveBehaviorHandler(UnitBase _unit)
    {
        holder = _unit;
        holder.unitLinker.moveBehaviorHandler = this;
        blacklistClearTicker = new(holder.unitLinker.GetCycleHour());
        forceReduceTicker = new(Level.LogicHour);

        holder.unitLinker.AddListener<bool>(UnitEventType.SpawnInMainWorld, (_) =>
        {
            GetHourSpeed();
        });
        holder.unitLinker.AddListener(UnitEventType.ExitMainWorld, () =>
        {
            ResetMultiLandPath();
            blacklist.Clear();
            ResetFollowData();
            ResetWanderData();
            force = Vector2.zero;
        });
        wanderTicker = new Ticker(_unit.unitLinker.GetCycleHour());
        wanderTicker.currentValue = RandomExtend.Range(Level.I.levelRandom, 0, holder.unitLinker.unitConfig.wanderMoveHour);
        wanderDir = Quaternion.Euler(0, 0, RandomExtend.Range(Level.I.levelRandom, 0, 360)) * Vector2.right;
    }

    /// <summary>
    /// A position is allowed if the unit ignores the move graph, or if the cell the position rounds
    /// to is not hard-blocked on the unit's move layer. For example, (2.4, 3.6) is checked as cell
    /// (2, 4).
    /// </summary>
    bool CanMove(Vector2 _newPos)
    {
        if (holder.unitLinker.IgnoreMoveGraph())
        {
            return true;
        }
        MapPoint targetPoint = Map.I.GetMapPointWithoutCheck(Vector2Int.RoundToInt(_newPos));
        TilemapLayer moveTilemapLayer = holder.unitLinker.unitConfig.moveTilemapLayer;
        if (!targetPoint.IsMoveHardBlock(moveTilemapLayer))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Per-tick movement. Nothing happens while isStopMovementCounter is above zero. Force is
    /// applied first, then safe-point or path stepping, and the result is written to detailPos.
    /// </summary>
    public void OnLogicUpdate()
    {
        if(isStopMovementCounter > 0)
        {
            return;
        }

        Vector2 worldPos = holder.unitLinker.unitHandler.detailPos;
        // force 推动
        if (force != Vector2.zero)
        {
            Config_Level levelConfig = Config_Level.I;
            // Each forceReduceHour the force loses min(|f|, |f|*ratio + value) of its length, so
            // it reaches exactly zero instead of flipping. For example, with |f| = 1, ratio 0.5
            // and value 0.2 it drops to 0.3, then min(0.3, 0.35) = 0.3 takes it to zero.
            forceReduceTicker.Tick(levelConfig.forceReduceHour, () =>
            {
                force -= force.normalized * Mathf.Min(force.magnitude, force.magnitude * levelConfig.forceReduceRatio + levelConfig.forceReduceValue);
            });
            // Units inside a container are not displaced, but their force still decays. A blocked
            // push cancels the whole force rather than sliding along the wall.
            if (holder.unitLinker.Container == null)
            {
                Vector2 newPos = worldPos + force * levelConfig.RealTimeToLogic;
                if (CanMove(newPos))
                {
                    worldPos = newPos;
                }
                else
                {
                    force = Vector2.zero;
                }
            }

        }

        //移动
        if (holder.unitLinker.unitHandler.lifeStatus == LifeStatus.Alive)
        {
            UnitViewHandler unitViewHandler = holder.unitLinker.unitViewHandler;
            bool isAnimMoving = false;
            if (!IsBusy)
            {
                // Safe-point movement takes precedence over the path. xDiff is measured before the
                // step, so the sprite faces the safe point even on the tick it arrives.
                if (safePoint != null && isSafePointMoving)
                {
                    Vector2 targetPos = (Vector2)safePoint.Value;
                    float xDiff = targetPos.x - worldPos.x;
                    worldPos = Vector2.MoveTowards(worldPos, targetPos, hourSpeed * Level.LogicHour);
                    if (worldPos == targetPos)
                    {
                        // Exact equality is reliable here because Vector2.MoveTowards returns the
                        // target itself once the remaining distance fits in the step.
                        safePoint = null;
                    }

                    if (Mathf.Abs(xDiff) > 0.001f)
                    {
                        unitViewHandler.SetFlipX(xDiff < 0f);
                    }
                    
                    isAnimMoving = true;
                }
                else if (path != null && isPathMoving) //正常寻路
                {
                    int pathCount = path.Count;
                    if (pathStepIndex < pathCount)
                    {
                        // Walking a path takes the unit out of its container.
                        holder.unitLinker.animalHandler.SetContainer(null);
                        float distToGo = hourSpeed * Level.LogicHour;
                        isAnimMoving = false;
                        Vector2 finalPos = worldPos; // 过渡变量，代表循环结束时worldPos应该会是的值，最后赋值给worldPos
                        float lastXDiff = 0f;
                        bool hasMoved = false;
                        // Spends this tick's distance budget across as many cells as it covers.
                        // For example, with a budget of 1.5 from (0,0) along [(1,0),(2,0)], the
                        // unit reaches (1,0) with 0.5 left, then moves half way to (1.5,0) and the
                        // budget hits 0. Cells already reached are skipped at no cost.
                        while (distToGo > 0 && pathStepIndex < pathCount)
                        {
                            Vector2Int targetCell = path[pathStepIndex];
                            Vector2 targetPos = (Vector2)targetCell;
                            float deltaX = targetPos.x - finalPos.x;
                            float deltaY = targetPos.y - finalPos.y;
                            float distSqr = deltaX * deltaX + deltaY * deltaY;

                            if (distSqr < 0.000001f)
                            {
                                pathStepIndex++;
                                continue;
                            }
                            hasMoved = true;
                            lastXDiff = deltaX;

                            Vector2 tempPos;

                            // Comparing squared values means Sqrt runs only for cells actually
                            // entered or partially covered, instead of once per test.
                            if (distToGo * distToGo >= distSqr) // 优化sqrt(拿出来比在条件里算快，不然每个tile都要算一次sqrt)
                            {
                                distToGo -= Mathf.Sqrt(distSqr);
                                pathStepIndex++;
                                tempPos = targetPos;
                            }
                            else
                            {
                                float ratio = distToGo / Mathf.Sqrt(distSqr);
                                tempPos = finalPos + new Vector2(deltaX, deltaY) * ratio;
                                distToGo = 0;
                            }

                            if (CanMove(tempPos))
                            {
                                finalPos = tempPos;
                                isAnimMoving = true;
                            }
                            else // 下一格是阻挡，放弃移动
                            {
                                isAnimMoving = false;
                                // Abandons the rest of the path. MoveToPoint then sees the end of
                                // the path and either fails, for a failed nearest search, or
                                // resets and plans again.
                                pathStepIndex = path.Count; // 释放掉路径（但果冻人很难受）
                                break;
                            }
                        }
                        if (hasMoved)
                        {
                            // Facing follows the x direction of the last segment attempted, with a
                            // 0.001 dead zone, so purely vertical steps keep the current flip.
                            if (lastXDiff > 0.001f)
                            {
                                unitViewHandler.SetFlipX(false);
                            }
                            else if (lastXDiff < -0.001f)
                            {
                                unitViewHandler.SetFlipX(true);
                            }
                        }
                        worldPos = finalPos;
                    }
                }
            }
            unitViewHandler.unitView?.SetDefaultAnim(isAnimMoving ? AnimName.Walk : AnimName.Idle);
        }
        else
        {
            // A unit that is not alive drops its move request, but force displacement above still
            // applies and is written back below.
            isPathMoving = false;
        }

        holder.unitLinker.unitHandler.detailPos = worldPos;
    }

    /// <summary>
    /// Refreshes hour speed once per cycle and re-applies the current detail position through the
    /// linker.
    /// </summary>
    public void OnCycleUpdate()
    {
        GetHourSpeed();
        UnitViewHandler unitViewHandler = holder.unitLinker.unitViewHandler;
        holder.unitLinker.SetDetailPos(holder.unitLinker.unitHandler.detailPos, false);
    }

    /// <summary>
    /// Direction from the unit's pivot cell to the path's final cell, normalized. It is the zero
    /// vector when there is no active path.
    /// </summary>
    void RefreshMoveDir()
    {
        if (path == null || !isPathMoving)
        {
            moveDir = Vector2.zero;
        }
        else
        {
            moveDir = ((Vector2)(path.LastOrDefault() - holder.PivotPos)).normalized;
        }
    }

    /// <summary>
    /// Applies the unit's move-speed modifier to the basic hour speed. The child speed modifier is
    /// added for units that have not grown up.
    /// </summary>
    void GetHourSpeed()
    {
        ValueModifier speedModify = holder.unitLinker.moveSpeed;
        if(!holder.unitLinker.IsGrowUp())
        {
            speedModify += Config_Level.I.childMoveSpeedModifier;
        }
        float basicSpeed = holder.unitLinker.GetBasicHourSpeed();
        hourSpeed = speedModify.Modify(basicSpeed);
    }

    /// <summary>
    /// Per-frame reset before behaviors run. It clears the blacklist every 12 ticks of the
    /// cycle-hour ticker and drops both move flags, so only this frame's behaviors can re-enable
    /// walking.
    /// </summary>
    void IUnitBehaviorHandler.Update()
    {
        blacklistClearTicker.Tick(12, () =>
        {
            blacklist.Clear();
        });

        //今帧的移动要由行为树状态决定，此函数最后再刷新路径状态
        isPathMoving = false;

        RefreshMoveDir();

        //另一个行为所导致的安全点
        isSafePointMoving = false;

        // The hard-block check is skipped while a safe point or path exists. isHardBlock keeps its
        // last value during those frames.
        if (safePoint == null && path == null)
        {
            Vector2 worldPos = holder.unitLinker.GetDetailPos();
            MapPoint targetPoint = Map.I.GetMapPoint(Vector2Int.RoundToInt(worldPos));
            TilemapLayer moveTilemapLayer = holder.unitLinker.unitConfig.moveTilemapLayer;
            isHardBlock = targetPoint.IsMoveHardBlock(moveTilemapLayer);
        }
    }

    /// <summary>
    /// High priority while a safe point is pending or the unit stands in a hard block, so the
    /// escape move is not pre-empted by low-priority needs.
    /// </summary>
    ExecutePriority IUnitBehaviorHandler.ExecutePriority
    {
        get
        {
            if (safePoint != null || isHardBlock)
            {
                return ExecutePriority.High; // 强制安全点不能被因为Hunger等因素失效
            }
            else
            {
                return ExecutePriority.Low;
            }
        }
    }

    /// <summary>
    /// When stuck with no route, searches for the nearest standable position from the current cell,
    /// passing 1000 as the search limit. It then reports Running until the safe point is reached
    /// and cleared. It fails if no position is found.
    /// </summary>
    ExecuteStatus IUnitBehaviorHandler.Execute()
    {
        bool isStuck = safePoint == null && path == null && isHardBlock;
        if(isStuck)
        {
            Vector2 currentPos = holder.unitLinker.GetDetailPos();
            safePoint = Map.I.FindNearestStandablePos(holder.unitLinker.unitConfig.moveTilemapLayer, Vector2Int.RoundToInt(currentPos), Vector2Int.one, 1000, null,holder);
        }

        if (safePoint != null)
        {
            isSafePointMoving = true;
            return ExecuteStatus.Running;
        }
        else
        {
            return ExecuteStatus.Fail;
        }
    }
    /// <summary>
    /// Asks the map for a land-group route between the two cells and restarts door handling at the
    /// first door.
    /// </summary>
    void StartMultiLandPath(Vector2Int _startPos, Vector2Int _targetPos)
    {
        landPathResult = Map.I.RegisterPathRequest(_startPos, _targetPos, holder);
        moveDoorIndex = 0;
    }
    /// <summary>
    /// Cancels and forgets any pending land route, so MoveTo falls through to the final approach or
    /// plans again.
    /// </summary>
    void EndMultiLandPath()
    {
        if (landPathResult != null)
        {
            landPathResult.Cancel();
            landPathResult = null;
        }
    }

    /// <summary>
    /// Starts an asynchronous search on the unit's move graph. _size is the target's reach box, and
    /// _isNearest lets a failed search still return a path toward the closest reachable cell.
    /// </summary>
    void StartPath(Vector2Int _startPos,Vector2Int _targetPos, Vector2Int _size, bool _isNearest)
    {
        searchingPath = Map.I.RegisterPathRequest(holder.unitLinker.unitConfig.moveGraphName, _startPos, _targetPos, _size, _isNearest);
    }
    /// <summary>
    /// Cancels and clears the pending search. MoveToPoint needs searchingPath to be null before it
    /// can start a new one.
    /// </summary>
    void EndPath()
    {
        if (searchingPath != null)
        {
            searchingPath.Cancel();
            searchingPath = null;
        }
    }

    /// <summary>
    /// Only humans, beasts, derivants and ships outside a container can be pushed. Repeated pushes
    /// add up.
    /// </summary>
    public void AddForce(Vector2 _force)
    {
        UnitBasicType unitBasicType = holder.unitLinker.GetUnitBasicType();
        bool isPushable = unitBasicType == UnitBasicType.Human || unitBasicType == UnitBasicType.Beast || unitBasicType == UnitBasicType.Derivant || unitBasicType == UnitBasicType.Ship;
        if (isPushable && holder.unitLinker.Container==null)
        {
            force += _force;
        }
    }

    /// <summary>
    /// Final approach with no extra reach and finish-when-fail enabled, so an unreachable target
    /// still yields a walk to the nearest reachable cell. A Fail clears the path so the next call
    /// starts fresh.
    /// </summary>
    public ExecuteStatus MoveToNearest(IMoveTarget _target)
    {
        ExecuteStatus result = MoveToPoint(_target, Vector2Int.zero, true);
        if (result is ExecuteStatus.Succuss)
        {
            return ExecuteStatus.Succuss;
        }
        else if (result is ExecuteStatus.Fail)
        {
            ResetPath();
            return ExecuteStatus.Fail;
        }
        return ExecuteStatus.Running;
    }

    /// <summary>
    /// A target counts as unreachable if it is blacklisted, if it is a unit in another world, or if
    /// it sits in a container other than the holder's own. Units in the same container, or in none,
    /// pass this check.
    /// </summary>
    public bool CanNotMoveToTarget(IMoveTarget _target)
    {
        if (blacklist.Contains(_target))
        {
            return true;
        }
        UnitBase targetUnit = _target as UnitBase;
        if(targetUnit != null)
        {
            if (targetUnit.World != holder.World)
            {
                return true;
            }

            UnitBase targetContainer = targetUnit.unitLinker.Container;
            if(targetContainer!=null && targetContainer != holder.unitLinker.Container)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Inclusive axis-aligned box test. For example, pos (3.2, 5) against target (3, 5) with reach
    /// (1.01, 1.01) has diff (0.2, 0) and counts as reached.
    /// </summary>
    bool IsReachTarget(Vector2 _pos, Vector2Int _targetPos, Vector2 _nearDistance)
    {
        Vector2 diff = _pos - _targetPos;
        return (Mathf.Abs(diff.x) <= _nearDistance.x && Mathf.Abs(diff.y) <= _nearDistance.y);
    }

    /// <summary>
    /// Tests whether a point lies inside the target's footprint, shrunk by the safe distance. With
    /// block size (1, 1) and safe distance 0.01 the limit is 0.99, so the target's own cell is
    /// blocked but an adjacent cell at diff (1, 0) is not.
    /// </summary>
    bool IsBlock(Vector2 _pos, Vector2Int _targetPos, Vector2Int _targetBlockSize, float _safeDistance)
    {
        Vector2 adjustedSize = (Vector2)_targetBlockSize - new Vector2(_safeDistance, _safeDistance);
        Vector2 diff = _pos - (Vector2)_targetPos;
        return (Mathf.Abs(diff.x) <= adjustedSize.x && Mathf.Abs(diff.y) <= adjustedSize.y);
    }

    /// <summary>
    /// Full reset: returns to planning, drops the short path, the land route and any transport
    /// request.
    /// </summary>
    public void ResetMultiLandPath()
    {
        stage = MoveStage.Plan;
        ResetPath();
        EndMultiLandPath();
        if (transportRequest != null)
        {
            transportRequest.Cancel();
            transportRequest = null;
        }
    }

    /// <summary>
    /// Drops only the short-range path and search state. The land route and transport request are
    /// kept.
    /// </summary>
    public void ResetPath()
    {
        isStraightPath = false;
        pathTarget = null;
        isSearchFailed = false;
        path = null;
        RefreshMoveDir();
        pathStepIndex = 0;
        EndPath();
    }

    /// <summary>
    /// Behavior entry point for reaching a target. It plans a land route when needed, crosses doors
    /// with transport requests, then approaches with MoveToPoint. Giving up on a target blacklists
    /// it.
    /// </summary>
    public ExecuteStatus MoveTo(IMoveTarget _target, Vector2Int _nearDistance = default)
    {
        if (holder.unitLinker.moveBehaviorHandler.CanNotMoveToTarget(_target))
        {
            return ExecuteStatus.Fail;
        }

        // 存储目标位置
        Vector2Int targetPos = _target.CurrentPos;
        // A point target with no reach and no footprint, whose land group lies on another layer,
        // can never be stood on, so it is rejected without planning.
        if (_nearDistance == Vector2Int.zero && _target.BlockSize == Vector2Int.zero && Map.I.multiLandPath.GetLandGroup(targetPos).layer != holder.unitLinker.unitConfig.moveTilemapLayer && !holder.unitLinker.IgnoreMoveGraph())
        {
            blacklist.Add(_target);
            return ExecuteStatus.Fail;
        }

        if (landPathResult != null && (_target.CurrentPos - landPathResult.ePoint).CrossDistance() > REFIND_DISTANCE)
        {
            ResetMultiLandPath();
        }

        switch (stage)
        {
            case MoveStage.None:
            case MoveStage.Plan:
                // While the land route is still Waiting this returns Running. Once it is done, an
                // end point that falls short of ePoint by more than _nearDistance, with no safety
                // margin, means the target is out of reach.
                if (landPathResult != null)
                {
                    if (landPathResult.result != PathResultType.Waiting)
                    {
                        if (!IsReachTarget(landPathResult.path.LastOrDefault(), landPathResult.ePoint, _nearDistance))
                        {
                            ResetMultiLandPath();
                            blacklist.Add(_target);
                            return ExecuteStatus.Fail;
                        }
                        stage = MoveStage.Move;
                    }
                }
                else //不存储路径，直接检查是否可直接寻路到
                {
                    // A land route is needed for graph-bound floor units only, and only when the
                    // target is in another land group or at least MAX_STRAIGH_PATH_DISTANCE away.
                    // Either way Plan returns Running, so Move starts on the next call.
                    if ((Map.I.multiLandPath.GetLandGroup(holder.PivotPos) != Map.I.multiLandPath.GetLandGroup(targetPos) ||
                        (holder.PivotPos - targetPos).CrossDistance() >= MAX_STRAIGH_PATH_DISTANCE) &&
                        holder.unitLinker.unitConfig.moveTilemapLayer == TilemapLayer.Floor && !holder.unitLinker.IgnoreMoveGraph())
                    {
                        StartMultiLandPath(holder.PivotPos, targetPos);
                    }
                    else
                    {
                        stage = MoveStage.Move;
                    }
                }
                return ExecuteStatus.Running;
            case MoveStage.Move:
                if (landPathResult != null)
                {
                    if (moveDoorIndex < landPathResult.doors.Count)
                    {
                        // While a transport request is active, only its outcome matters. Success
                        // skips past the arrival door, and failure tears down the whole route.
                        LandDoor door = landPathResult.doors[moveDoorIndex];
                        if (transportRequest != null)
                        {
                            ExecuteStatus transportResult = HandleTransport(transportRequest);
                            switch (transportResult)
                            {
                                case ExecuteStatus.Succuss:
                                    moveDoorIndex++;
                                    transportRequest = null;
                                    break;
                                case ExecuteStatus.Fail:
                                    ResetMultiLandPath();
                                    return ExecuteStatus.Fail;
                            }
                            return ExecuteStatus.Running;
                        }
                        else if (door.layer == TilemapLayer.Floor)
                        {
                            // 地面门可以继续移动
                            if (moveDoorIndex + 1 >= landPathResult.doors.Count)
                            {
                                // 下一个门不存在,放弃
                                ResetMultiLandPath();
                                return ExecuteStatus.Fail;
                            }
                            else
                            {
                                LandDoor nextDoor = landPathResult.doors[moveDoorIndex+1];
                                if (transportRequest == null)
                                {
                                    // 发起运输请求
                                    transportRequest = TrafficDispatchSystem.I.RequestTransport(holder, door, nextDoor);
                                    // 一旦请求成功建立，就前进到下一个节点，等待载具运送
                                    moveDoorIndex++;
                                }
                            }
                        }
                    }
                    else
                    {
                        // All doors have been handled, so the land route is dropped. The following
                        // call reaches MoveToPoint for the final approach.
                        EndMultiLandPath();
                    }
                    return ExecuteStatus.Running;
                }

                // Final approach without finish-when-fail: a failed search fails the move and
                // blacklists the target.
                ExecuteStatus result = MoveToPoint(_target, _nearDistance, false);
                if (result is ExecuteStatus.Succuss)
                {
                    return ExecuteStatus.Succuss;
                }
                else if (result is ExecuteStatus.Fail)
                {
                    ResetMultiLandPath();
                    blacklist.Add(_target);
                    return ExecuteStatus.Fail;
                }
                return ExecuteStatus.Running;
        }
        // Only reached for a stage not handled by the switch above, such as Finish.
        return ExecuteStatus.Fail;
    }

    /// <summary>
    /// Drives one transport request. While a ship is being found or the trip is running, the unit
    /// walks to the start door's point. Success clears the short path. Timeout or a door change
    /// fails. Any other stage reports Running.
    /// </summary>
    public ExecuteStatus HandleTransport(TransportRequest _request)
    {
        switch (_request.stage)
        {
            case TransportRequestStage.SearchShip:
            case TransportRequestStage.TripRunning:
                MoveTarget moveTarget = new MoveTarget(_request.startDoor.point);
                ExecuteStatus buoyResult = MoveToPoint(moveTarget, Vector2Int.zero, false);
                if (buoyResult is ExecuteStatus.Fail)
                {
                    return ExecuteStatus.Fail;
                }
                break;
            case TransportRequestStage.Succuss:
                ResetPath();
                return ExecuteStatus.Succuss;
            case TransportRequestStage.TimeOut:
            case TransportRequestStage.DoorChange:
                return ExecuteStatus.Fail;
        }
        return ExecuteStatus.Running;
    }

    /// <summary>
    /// Core approach step, called once per decision. It returns Succuss when the unit's cell is
    /// inside the reach box, otherwise it picks or polls a path, marks it for walking and returns
    /// Running, or returns Fail.
    /// </summary>
    ExecuteStatus MoveToPoint(IMoveTarget _target, Vector2Int _nearDistance, bool _isFinishWhenFail)
    {
        float safeDistance = 0.01f; // 避免单位精确定位到边缘上
        Vector2Int targetBlockSize = _target.BlockSize;
        Vector2Int totalNearDistance = _nearDistance + targetBlockSize;
        // The reach box is the requested reach plus the target's footprint plus 0.01. For example,
        // reach (0,0) with block size (1,1) gives (1.01, 1.01).
        Vector2 nearDistance = totalNearDistance + new Vector2(safeDistance, safeDistance);
        Vector2Int targetCurrentPos = _target.CurrentPos;
        
        Vector2Int currentCellPos = Vector2Int.RoundToInt(holder.unitLinker.GetDetailPos());
        Vector2 targetPredictPos = (Vector2)targetCurrentPos;

        float targetSpeed = _target.HourSpeed;
        // A moving target is shifted by moveDir * cycleHour * speed whenever its direction has a
        // non-negative dot with the vector from the unit to the target. For example, a target at
        // (10,0) moving (1,0) at speed 2 with a cycle hour of 3 is predicted at (16,0).
        if (targetSpeed > 0)
        {
            Vector2 moveDir = _target.MoveDir;
            if(Vector2.Dot(moveDir, targetPredictPos-(Vector2)currentCellPos) >= 0)// 必须目标朝向靠近自己才进行预测
            {
                targetPredictPos += moveDir * holder.unitLinker.GetCycleHour() * targetSpeed;
            }
        }
        Vector2Int targetPredictCellPos = Vector2Int.RoundToInt(targetPredictPos);
        // Grid line traversal from the unit's cell toward the predicted cell, stepping one axis at
        // a time. For example, start (0,0) to end (3,1) gives tMaxX = 1/3, tMaxY = 1, tx = 1/6, ty
        // = 0.5, and visits (1,0), (1,1), (2,1), (3,1), with ties stepping y. Hitting the target's
        // footprint or a hard block returns without a path, which makes the caller start a grid
        // search. The stored path is just the first cell that falls inside the reach box.
        void GetStraightPath()
        {
            /* 实现了一个直线寻路算法
                每次都触发检测阻挡和抵达条件
                此算法不考虑MapGrid和地板门
             */

            Vector2Int start = currentCellPos;
            Vector2Int end = targetPredictCellPos;
            int x0 = start.x, y0 = start.y;
            int x1 = end.x, y1 = end.y;

            int dx = x1 - x0;
            int dy = y1 - y0;

            int sx = Math.Sign(dx);
            int sy = Math.Sign(dy);

            float tMaxX = dx != 0 ? Mathf.Abs(1f / (end.x - start.x)) : float.PositiveInfinity;
            float tMaxY = dy != 0 ? Mathf.Abs(1f / (end.y - start.y)) : float.PositiveInfinity;

            float tx = dx != 0 ? tMaxX * (sx > 0 ? (x0 + 0.5f - start.x) : (start.x - (x0 - 0.5f))) : float.PositiveInfinity;
            float ty = dy != 0 ? tMaxY * (sy > 0 ? (y0 + 0.5f - start.y) : (start.y - (y0 - 0.5f))) : float.PositiveInfinity;

            int curX = x0, curY = y0;
            TilemapLayer moveLayer = holder.unitLinker.unitConfig.moveTilemapLayer;
            Vector2Int curVec = new Vector2Int(curX, curY);

            do
            {
                // Cell positions are integers, so the end cell is reached exactly. Leaving the
                // loop there still stores it as the path.
                if (curX == x1 && curY == y1) break;

                if (tx < ty)
                {
                    curX += sx;
                    tx += tMaxX;
                }
                else
                {
                    curY += sy;
                    ty += tMaxY;
                }
                curVec.Set(curX, curY);

                if (IsBlock(curVec, targetPredictCellPos, targetBlockSize, safeDistance))
                    return;

                if (Map.I.IsMoveHardBlock(curVec, moveLayer))
                    return;

            } while (!IsReachTarget(curVec, targetPredictCellPos, nearDistance));

            path = new List<Vector2Int>() { curVec };
            pathTarget = _target;
            isStraightPath = true;
            isSearchFailed = false;
            searchTargetPos = targetPredictCellPos;
        }


        // 到达目标
        if (IsReachTarget(currentCellPos, targetPredictCellPos, nearDistance))
        {
            return ExecuteStatus.Succuss;
        }
        else
        {
            //重新获取路径的条件：1.路径不存储 2. 没有搜寻中的 3. 目标位置与记录的targetPos不同
            Vector2 diff = targetPredictPos - (Vector2)currentCellPos;
            float diffSqr = diff.sqrMagnitude;

            // Replans when the path's recorded target is farther from the new predicted target
            // than the unit itself is. For example, with the unit at (0,0) and the target now at
            // (4,0), the limit is 16: a path made for (9,0), at 25, is dropped, while one made for
            // (2,0), at 4, is kept.
            if (path != null || searchingPath != null)
            {
                if (((Vector2)searchTargetPos - targetPredictPos).sqrMagnitude > diffSqr)
                {
                    ResetPath();
                }
            }
            // 没有路径，执行寻路
            if (path == null)
            {
                // A search still Waiting falls through and reports Running below.
                if (searchingPath != null) // pat寻路
                {
                    if (searchingPath.result == PathResultType.Success)
                    {
                        isSearchFailed = false;
                        isStraightPath = false;
                        path = searchingPath.path;
                        EndPath();
                    }
                    else if(searchingPath.result == PathResultType.Failed)
                    {
                        // With finish-when-fail, the partial path toward the nearest reachable
                        // cell is walked, and reaching its end then reports Fail.
                        if (_isFinishWhenFail) // 无面积变化时必然会找到最近的可移动点坐标，不需要特判
                        {
                            isSearchFailed = true;
                            isStraightPath = false;
                            path = searchingPath.path;
                            EndPath();
                        }
                        else
                        {
                            return ExecuteStatus.Fail;
                        }
                    }
                }
                else
                {
                    // Units that ignore the move graph head straight for the predicted cell as a
                    // one-cell path.
                    if (holder.unitLinker.IgnoreMoveGraph()) // 忽略地图
                    {
                        path = new List<Vector2Int>() { targetPredictCellPos };
                        pathTarget = _target;
                        isStraightPath = true;
                        isSearchFailed = false;
                        searchTargetPos = targetPredictCellPos;
                    }
                    else if ((long)diffSqr < (long)(6*6))
                    {
                        GetStraightPath();
                    }
                    // The straight line was not tried or was blocked, so an asynchronous search
                    // begins with the full reach box as the size.
                    if(path == null)
                    {
                        searchTargetPos = targetPredictCellPos;
                        pathTarget = _target;
                        StartPath(currentCellPos, searchTargetPos, totalNearDistance, _isFinishWhenFail);
                    }
                }
            }

            //有路径，移动
            if (path != null)
            {
                if (pathStepIndex < path.Count)
                {
                    // 弹日志
                    if (PlayerControl.I.CurrentReadable == (IReadable)holder)
                    {
                        UnitBase targetUnit = _target as UnitBase;
                        if (targetUnit != null)
                        {
                            LocalizeText text = Config_LocalizedText.I.logMoveTo.Text;
                            text.AddSubText("0", targetUnit.DisplayName);
                            holder.unitLinker.animalHandler?.LogStatus(text);
                        }
                        else
                        {
                            LocalizeText text = Config_LocalizedText.I.logMoveTo.Text;
                            text.AddSubText("0", new LocalizeText { content = targetPredictPos.ToString() });
                            holder.unitLinker.animalHandler?.LogStatus(text);
                        }
                    }

                    // Walking happens in OnLogicUpdate; this call only marks the path as active
                    // for this frame.
                    isPathMoving = true;
                    RefreshMoveDir();

                }
                else
                {
                    // End of the path without arriving. After a failed nearest search this is
                    // final; otherwise the path is dropped so the next call plans again.
                    if (isSearchFailed)
                    {
                        return ExecuteStatus.Fail;
                    }
                    else
                    {
                        ResetPath();
                    }
                }

                return ExecuteStatus.Running;
            }
            else if(searchingPath != null)
            {
                return ExecuteStatus.Running;
            }
            else if(searchingPath == null)
            {
                return ExecuteStatus.Fail;
            }
        }

        return ExecuteStatus.Fail;
    }

    /// <summary>
    /// Following a target that is aboard its own transport trip's ship joins a transport for the
    /// same trip's doors, requesting again if the trip changed. Otherwise the move runs through the
    /// social handler: it succeeds when both units share a container, uses MoveTo across land
    /// groups and MoveToNearest within one. Targets that are not units are ignored.
    /// </summary>
    public void FollowTarget(MoveTargetWithOffset _target)
    {
        IMoveTarget originTarget = _target.moveTarget;
        UnitBase targetUnit = originTarget as UnitBase;
        if (targetUnit != null)
        {
            TransportRequest targetTransportRequest = targetUnit.unitLinker.moveBehaviorHandler.transportRequest;
            if (targetTransportRequest!=null && targetTransportRequest.trip != null && targetUnit.unitLinker.Container == targetTransportRequest.trip.ship)
            {
                if (followTransportRequest == null || followTransportRequest.trip != targetTransportRequest.trip)
                {
                    ResetFollowData();

                    TransportTrip trip = targetTransportRequest.trip;
                    followTransportRequest = TrafficDispatchSystem.I.RequestTransport(holder, trip.startDoor, trip.targetDoor);
                }
                holder.unitLinker.moveBehaviorHandler.HandleTransport(followTransportRequest);
            }
            else
            {
                Vector2Int followPos = ((IMoveTarget)_target).CurrentPos;
                holder.unitLinker.socialBehaviorHandler.TryHandleSocial(targetUnit,(Action _onComplete, Action _onFailed) =>
                {
                    UnitBase targetContainer = targetUnit.unitLinker.Container;
                    if (targetContainer != null && holder.unitLinker.Container == targetContainer)
                    {
                        return ExecuteStatus.Succuss;
                    }
                    else
                    {
                        if (Map.I.multiLandPath.GetLandGroup(holder.PivotPos) != Map.I.multiLandPath.GetLandGroup(followPos))
                        {
                            return holder.unitLinker.moveBehaviorHandler.MoveTo(_target, Vector2Int.zero);
                        }
                        else
                        {
                            return holder.unitLinker.moveBehaviorHandler.MoveToNearest(_target);
                        }
                    }
                }, null, null);
            }
        }
    }
    /// <summary>
    /// Cancels and forgets the follow transport request.
    /// </summary>
    public void ResetFollowData()
    {
        if (followTransportRequest != null)
        {
            followTransportRequest.Cancel();
            followTransportRequest = null;
        }
    }

    /// <summary>
    /// Wanders using the holder's own society.
    /// </summary>
    public ExecuteStatus Wander(AreaType _areaType)
    {
        return Wander(holder.Society, _areaType);

    }

    /// <summary>
    /// Returns the society's shared grid set for the area type. Occupied falls back to guard grids
    /// while no grids are occupied. The result is null for a null society or any other area type.
    /// </summary>
    public HashSet<MapGrid> GetAreaGridSet(Society _society, AreaType _areaType)
    {
        if (_society == null)
        {
            return null;
        }
        switch (_areaType)
        {
            case AreaType.Guard:
                return _society.guardGrids;
            case AreaType.Buildable:
                return _society.buildableGrids;
            case AreaType.Occupied:
                if(_society.occupyGrids.Count > 0)
                {
                    return _society.occupyGrids;
                }
                else
                {
                    return _society.guardGrids;
                }
        }
        return null;
    }

    /// <summary>
    /// Fills _resultList with grids around the family house's center, for humans with a house, or
    /// around the unit's pivot otherwise. The count passed to the map query is 2 for guard or
    /// buildable and 1 for occupied. Grids whose center land group is on the unit's move layer are
    /// kept; if none match, all grids are used. Holders that are not Human, Beast or Derivant get
    /// an empty list.
    /// </summary>
    public void FillAreaGrids(Society _society, AreaType _areaType, List<MapGrid> _resultList)
    {
        _resultList.Clear();
        int countWithNeighbors = 0;
        switch (_areaType)
        {
            case AreaType.Guard:
            case AreaType.Buildable:
                countWithNeighbors = 2;
                break;
            case AreaType.Occupied:
                countWithNeighbors = 1;
                break;
        }
        HashSet<MapGrid> findings = null;
        switch (holder)
        {
            case Human:
                {
                    Family family = holder.unitLinker.GetFamily();
                    if (family != null && family.House!=null)
                    {
                        findings = Map.I.GetMapGridsWithCount(family.House.CenterPos, countWithNeighbors);
                    }
                    else
                    {
                        findings = Map.I.GetMapGridsWithCount(holder.PivotPos, countWithNeighbors);
                    }
                }
                break;
            case Beast:
            case Derivant:
                findings = Map.I.GetMapGridsWithCount(holder.PivotPos, countWithNeighbors);
                break;
        }

        if (findings == null || findings.Count == 0)
        {
            return;
        }

        TilemapLayer layer = holder.unitLinker.unitConfig.moveTilemapLayer;
        if (_resultList.Capacity < findings.Count)    
        {
            _resultList.Capacity = findings.Count;
        }
        foreach(var a in findings)
        {
            if(a.CenterLandGroup.layer == layer)
            {
                _resultList.Add(a);
            }
        }
        if (_resultList.Count == 0)
        {

            foreach (var a in findings)
            {
                _resultList.Add(a);
            }
        }
    }

    /// <summary>
    /// Wandering alternates idle and moving phases. It uses the society's shared grids when the
    /// society is settled or can settle, and the local areaGrids otherwise. Inside the area the
    /// unit makes short random walks; outside it heads for a random point in the area.
    /// </summary>
    public ExecuteStatus Wander(Society _society,AreaType _areaType)
    {
        // 准备移动目标grid
        HashSet<MapGrid> areaGridSet = null;
        if (_society != null && (_society.isSettleDown || !_society.cantSettleDown))
        {
            areaGridSet = GetAreaGridSet(_society, _areaType);
        }
        else
        {
            FillAreaGrids(_society, _areaType, areaGrids);
        }

        if(PlayerControl.I.CurrentReadable == (IReadable)holder)
        {
            holder.unitLinker.animalHandler?.LogStatus(isIdle? Config_LocalizedText.I.logWait.Text:Config_LocalizedText.I.logMove.Text);
        }
        // The idle phase reports Succuss. It ends after wanderIdleHour, or at once when the unit
        // stands on a soft-blocked cell, and the local grid list is refreshed when it is in use.
        if (isIdle)
        {
            wanderTicker.Tick(holder.unitLinker.unitConfig.wanderIdleHour, () =>
            {
                isIdle = false;
                if (areaGridSet == null)
                {
                    FillAreaGrids(_society, _areaType, areaGrids);
                }
            });
            if (Map.I.IsMoveSoftBlock(holder.PivotPos, holder.unitLinker.unitConfig.moveTilemapLayer, holder))
            {
                if (areaGridSet == null)
                {
                    FillAreaGrids(_society, _areaType, areaGrids);
                }
                isIdle = false;
            }
            return ExecuteStatus.Succuss;
        }
        else
        {
            // After wanderMoveHour the unit goes idle on the next call; until then this call keeps
            // moving.
            wanderTicker.Tick(holder.unitLinker.unitConfig.wanderMoveHour, () =>
            {
                isIdle = true;
            });

            Vector2Int currentPos = holder.PivotPos;
            MapGrid currentGrid = Map.I.GetMapGridWithPos(currentPos);
            bool isAtAreaGrid = false;
            if(areaGridSet != null)
            {
                isAtAreaGrid = areaGridSet.Contains(currentGrid);
            }
            else
            {
                for(int i = 0; i < areaGrids.Count; i++)
                {
                    if(areaGrids[i] == currentGrid)
                    {
                        isAtAreaGrid = true;
                        break;
                    }
                }
            }
            if (isAtAreaGrid)
            {
                // New step: the heading is turned by up to 30 degrees either way, and the length
                // is minDistance times 0.5 to 1.5, where minDistance = max(3, speed). At speed 2
                // that is 1.5 to 4.5 cells. The result is clamped to the map.
                if (wanderTarget == null)
                {
                    // 微小偏移防止走入死胡同，微小值这里主要根据寻路的平滑程度而定
                    wanderDir = Quaternion.Euler(0, 0, RandomExtend.Range(Level.I.levelRandom, -30f, 30f)) * wanderDir;
                    // 随机距离，保证最小靠近距离
                    float minDistance = Mathf.Max(3, holder.unitLinker.GetHourSpeed());
                    float randomDistance = minDistance * RandomExtend.Range(Level.I.levelRandom, 0.5f, 1.5f);
                    Vector2Int targetPos = currentPos+ Vector2Int.RoundToInt(wanderDir.normalized * randomDistance);
                    targetPos.Clamp(Vector2Int.zero, new Vector2Int(Map.I.mapWidth - 1, Map.I.mapHeight - 1));
                    wanderTarget = new(targetPos);
                }
                switch (holder.unitLinker.moveBehaviorHandler.MoveToNearest(wanderTarget.Value))
                {
                    case ExecuteStatus.Succuss:
                        {
                            wanderTarget = null;
                        }
                        break;
                    case ExecuteStatus.Fail:
                        {
                            // A failed step reverses the heading, so the next step tries the
                            // opposite way.
                            wanderDir = -wanderDir;
                            wanderTarget = null;
                        }
                        break;
                }
            }
            else
            {
                if (wanderTarget == null)
                {
                    // 随机拿一个当前区域内的点,不保证是可通行的（但目标是地板格子所以不太会导致寻路失败）
                    MapGrid mapGrid = null;
                    if(areaGridSet != null)
                    {
                        // Picks the index-th element in the hash set's enumeration order, since a
                        // HashSet cannot be indexed.
                        int index = RandomExtend.Range(Level.I.levelRandom, 0, areaGridSet.Count);
                        int i = 0;
                        foreach(var a in areaGridSet)
                        {
                            if(index==i)
                            {
                                mapGrid = a;
                                break;
                            }
                            i++;
                        }
                    }
                    else if (areaGrids.Count > 0)
                    {
                        // Range here is used with an exclusive upper bound as an index; the branch
                        // is taken only when areaGrids holds an entry.
                        mapGrid = areaGrids[RandomExtend.Range(Level.I.levelRandom, 0, areaGrids.Count)];
                    }

                    if (mapGrid == null)
                    {
                        // No area grid is available, so the unit waits without a target.
                        return ExecuteStatus.Running;
                    }
                    wanderTarget = new(mapGrid.GetRandomPointPos());
                    // Aims wanderDir at the chosen point, so random walking inside the area
                    // continues in the same general direction once the unit arrives.
                    wanderDir = (((Vector2)wanderTarget.Value.targetPos) - currentPos).normalized;
                }
                switch (holder.unitLinker.moveBehaviorHandler.MoveToNearest(wanderTarget.Value))
                {
                    case ExecuteStatus.Succuss:
                    case ExecuteStatus.Fail:
                        {
                            wanderTarget = null;
                        }
                        break;
                }
            }
        }

        return ExecuteStatus.Running;
    }

    /// <summary>
    /// Clears local grids, the wander timer and the destination, and picks a fresh random heading.
    /// isIdle keeps its value.
    /// </summary>
    public void ResetWanderData()
    {
        areaGrids.Clear();
        wanderTicker.Clear();
        wanderTarget = null;
        wanderDir = Quaternion.Euler(0, 0, RandomExtend.Range(Level.I.levelRandom, 0, 360)) * Vector2.right;
    }

    #region Serialize
    /// <summary>
    /// Snapshot for saving. The transport request is stored by id, with 0 meaning none. Null
    /// blacklist entries are dropped, and area grids are stored by grid position. The Ticker
    /// objects are placed into the data as they are.
    /// </summary>
    public MoveBehaviorHandler.Data Serialize()
    {
        return new Data()
        {
            stage = stage,
            landPathResult = landPathResult?.Serialize(),
            moveDoorIndex = moveDoorIndex,
            transportRequest = transportRequest==null?0:transportRequest.id,
            searchStartPos = Vector2IntExtend.Serialize(searchStartPos),
            searchTargetPos = Vector2IntExtend.Serialize(searchTargetPos),
            isStraightPath = isStraightPath,
            pathTarget = IMoveTarget.Serialize(pathTarget),
            searchingPath = searchingPath?.Serialize(),
            isSearchFailed = isSearchFailed,
            path = Vector2IntExtend.Serialize(path),
            isPathMoving = isPathMoving,
            pathStepIndex = pathStepIndex,
            moveDir = Vector2Extend.Serialize(moveDir),
            isHardBlock = isHardBlock,
            safePoint = safePoint == null ? null : Vector2IntExtend.Serialize(safePoint.Value),
            isSafePointMoving = isSafePointMoving,
            blacklist = blacklist.Where(a => a != null).Select(a => IMoveTarget.Serialize(a)).ToList(),
            blacklistClearTicker = blacklistClearTicker,
            hourSpeed = hourSpeed,
            force = Vector2Extend.Serialize(force),
            forceReduceTicker = forceReduceTicker,
            isIdle = isIdle,
            wanderTicker = wanderTicker,
            wanderDir = Vector2Extend.Serialize(wanderDir),
            wanderPos = wanderTarget==null?null: Vector2IntExtend.Serialize(wanderTarget.Value.targetPos),
            areaGrids = areaGrids.Select(a => Vector2IntExtend.Serialize(a.gridPos)).ToList(),
            busyCounter = busyCounter
        };
    }

    /// <summary>
    /// Restores the snapshot. Transport requests are looked up by id in TrafficDispatchSystem.I,
    /// and area grids are resolved through Map.I, so both must already hold their restored data.
    /// </summary>
    public void Deserialize(MoveBehaviorHandler.Data data)
    {
        stage = data.stage;
        landPathResult = LandPathResult.Deserialize(data.landPathResult);
        moveDoorIndex = data.moveDoorIndex;
        transportRequest = TrafficDispatchSystem.I.IdToTransportRequest(data.transportRequest);
        searchStartPos = Vector2IntExtend.Deserialize(data.searchStartPos);
        searchTargetPos = Vector2IntExtend.Deserialize(data.searchTargetPos);
        isStraightPath = data.isStraightPath;
        pathTarget = IMoveTarget.Deserialize(data.pathTarget);
        searchingPath = ABPathResult.Deserialize(data.searchingPath);
        isSearchFailed = data.isSearchFailed;
        path = Vector2IntExtend.Deserialize(data.path);
        isPathMoving = data.isPathMoving;
        pathStepIndex = data.pathStepIndex;
        moveDir = Vector2Extend.Deserialize(data.moveDir);
        isHardBlock = data.isHardBlock;
        safePoint = data.safePoint==null?null: Vector2IntExtend.Deserialize(data.safePoint);
        isSafePointMoving = data.isSafePointMoving;
        blacklist = data.blacklist.Select(a => IMoveTarget.Deserialize(a)).ToHashSet();
        blacklistClearTicker = data.blacklistClearTicker;
        hourSpeed = data.hourSpeed;
        force = Vector2Extend.Deserialize(data.force);
        forceReduceTicker = data.forceReduceTicker;
        isIdle = data.isIdle;
        wanderTicker = data.wanderTicker;
        wanderDir = Vector2Extend.Deserialize(data.wanderDir);
        wanderTarget = data.wanderPos == null ? null : new MoveTarget(Vector2IntExtend.Deserialize(data.wanderPos));
        areaGrids = data.areaGrids.Select(a => Map.I.GetMapGridWithGridPos(Vector2IntExtend.Deserialize(a))).ToList();
        busyCounter = data.busyCounter;
    }


    /// <summary>
    /// ProtoBuf schema for the handler. The tag numbers identify fields in saved data, so they must
    /// stay stable when fields are added or moved.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public Vector2IntExtend.Data searchStartPos;
        [ProtoMember(2)]
        public Vector2IntExtend.Data searchTargetPos;
        [ProtoMember(3)]
        public bool isStraightPath;
        [ProtoMember(4)]
        public IMoveTarget.Data pathTarget;
        [ProtoMember(5)]
        public ABPathResult.Data searchingPath;
        [ProtoMember(6)]
        public bool isSearchFailed;
        [ProtoMember(7)]
        public List<Vector2IntExtend.Data> path = new List<Vector2IntExtend.Data>();
        [ProtoMember(8)]
        public bool isPathMoving;
        [ProtoMember(9)]
        public int pathStepIndex;
        /// <summary>
        /// 移动方向，单位向量，如果没在移动则为0向量，用于预测碰撞
        /// </summary>
        [ProtoMember(101)]
        public Vector2Extend.Data moveDir;
        [ProtoMember(10)]
        public bool isHardBlock;
        [ProtoMember(11)]
        public Vector2IntExtend.Data safePoint;
        [ProtoMember(12)]
        public bool isSafePointMoving;
        [ProtoMember(13)]
        public List<IMoveTarget.Data> blacklist = new List<IMoveTarget.Data>();
        [ProtoMember(14)]
        public Ticker blacklistClearTicker;
        [ProtoMember(16)]
        public float hourSpeed;
        [ProtoMember(17)]
        public Vector2Extend.Data force;
        [ProtoMember(18)]
        public Ticker forceReduceTicker;

        [ProtoMember(19)]
        public bool isIdle;
        [ProtoMember(20)]
        public Ticker wanderTicker;
        [ProtoMember(21)]
        public Vector2Extend.Data wanderDir;
        [ProtoMember(22)]
        public Vector2IntExtend.Data wanderPos;
        [ProtoMember(23)]
        public List<Vector2IntExtend.Data> areaGrids = new List<Vector2IntExtend.Data>();

        [ProtoMember(24)]
        public byte busyCounter;

        [ProtoMember(102)]
        public MoveStage stage;
        //用于大范围寻路
        [ProtoMember(103)]
        public LandPathResult.Data landPathResult;
        [ProtoMember(104)]
        public int moveDoorIndex;
        [ProtoMember(105)]
        public int transportRequest;
    }
    #endregion
}
