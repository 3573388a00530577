/*
 * Central singleton for god tasks. Create registers the instance and copies every configured task
 * into remainGodTasks, the pool of tasks not yet issued. RandomTask filters that pool with
 * IsTaskPass and the society's request. When nothing passes, it falls back to the full config
 * table. GetGodTask builds a task with the next id and takes its config out of the pool.
 * AcceptTask starts the task and adds it to godTasks, while IgnoreTask puts the config back in the
 * pool. Outside sandbox mode, LogicUpdate drives the periodic CycleUpdate of accepted tasks
 * through a DynamicListTicker. Serialize and Deserialize save and restore the tasks, the ticker,
 * the pool and the id counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class TaskControl
{
    /// <summary>
    /// Assigned in Create, which must run before anything reads I.
    /// </summary>
    public static TaskControl I { get; set; }
    public List<GodTask> godTasks = new List<GodTask>();
    public DynamicListTicker godTaskUpdateTicker = new DynamicListTicker();
    public List<Config_GodTask> remainGodTasks;
    /// <summary>
    /// Holds the next task id. It only ever increases, so ids stay unique even after a config
    /// returns to the pool.
    /// </summary>
    public int taskIdCounter;
    public int taskTestRefreshTimes;
    /// <summary>
    /// Builds a new list sorted by id on every access.
    /// </summary>
    public List<GodTask> OrderGodTasks => godTasks.OrderBy(a => a.id).ToList();
    public int CompleteTaskCount
    {
        get
        {
            // Counts accepted tasks currently in the Completed stage.
            int result = 0;
            foreach (var task in OrderGodTasks)
            {
                if (task.stage == GodTaskStage.Completed) { result++; }
            }
            return result;
        }
    }

    public void Create()
    {
        I = this;
        remainGodTasks = ConfigTables.I.godTasks.ToList();
    }
    public void LogicUpdate()
    {
        if (Level.I.IsSandBox) { return; }
        // Passes the accepted tasks, the current logic hour and taskUpdateCycleHour to the ticker,
        // which calls CycleUpdate on the tasks it selects.
        godTaskUpdateTicker.Tick(godTasks, Level.LogicHour, Config_Level.I.taskUpdateCycleHour, (a) => { a.CycleUpdate(); });
    }
    public void DayUpdate()
    {
        if (Level.I.IsSandBox) return;
    }

    public void ReleaseSocietyTasks()
    {
        // Clears the issue flag on every society, not only one.
        foreach (var item in SocietyControl.I.societies) { item.isCanIssueTask = false; }
    }
    public List<Config_GodTask> GetSocietyTasks(Society _society)
    {
        List<Config_GodTask> configs = RandomTask(_society);
        // Returns null and shows no tip when nothing qualifies.
        if (configs == null || configs.Count == 0) { return null; }
        UIManager.Instance.GetView<UI_LevelHud>().ShowTip(Config_LocalizedText.I.newTaskTip.Text.Text);
        return configs;
    }
    public void CheckAllTaskFails()
    {
        godTasks.ForEach(a => { a.CheckGodTaskFail(); });
    }
    /// <summary>
    /// Every check below must pass. The first failing condition returns false, and entry types not
    /// listed in the switch are ignored.
    /// </summary>
    public bool IsTaskPass(Society _society, Config_GodTask _config)
    {
        if (_config.needAbility)
        {
            bool IsPass = false;
            // The ability request is any-of: one matching base ability among the player's current
            // god abilities is enough.
            foreach (var ability in _config.abilityRequest)
            {
                if (PlayerControl.I.currentGodAbilities.Exists(a => a.config.BaseAbility == ability))
                {
                    IsPass = true;
                    break;
                }
            }
            if (!IsPass) { return false; }
        }
        if (_config.conflictPaganAbility)
        {
            // A conflicting pagan ability fails the task whether it is active in the current
            // invasion or listed in the level's process node data.
            foreach (var ability in _config.conflictPaganAbilities)
            {
                if (PaganInvadeControl.I.paganAbilities.Exists(a => a.config == ability)) { return false; }
                if (Level.I.processNodeData.PaganAbilities.Exists(a => a == ability)) { return false; }
            }
        }
        if (_config.conflictPaganEvent)
        {
            // Pagan events are checked the same way, against the round's invasion events and the
            // process node data.
            foreach (var _event in _config.conflictPaganEvents)
            {
                if (PaganInvadeControl.I.roundInvadeData.events.Exists(a => a.value.config == _event)) { return false; }
                if (Level.I.processNodeData.PaganEvents.Exists(a => a == _event)) { return false; }
            }
        }
        foreach (var entry in _config.requestEntriesPackage.Entries)
        {
            switch (entry.Type)
            {
                case GodTaskRequestType.Unit_Count:
                    if (!UnitControl.I.IsUnitCountBigger(entry.parameters[0].unitSelector, entry.parameters[1].intValue)) { return false; }
                    break;
                case GodTaskRequestType.Unit_Count_InSociety:
                    // Counts only units whose pivot position falls on a grid the society occupies.
                    if (!UnitControl.I.IsUnitCountBigger(entry.parameters[0].unitSelector, entry.parameters[1].intValue, a => _society.occupyGrids.Contains(Map.I.GetMapGridWithPos(a.unitLinker.GetPivotPos()))))
                    {
                        return false;
                    }
                    break;
                case GodTaskRequestType.SocietyUnit_Count:
                    if (!UnitControl.I.IsUnitCountBigger(entry.parameters[0].unitSelector, entry.parameters[1].intValue, a => a.unitLinker.GetSociety() == _society))
                    {
                        return false;
                    }
                    break;
                case GodTaskRequestType.SocietyUnit_LessCount:
                    if (!UnitControl.I.IsUnitCountLess(entry.parameters[0].unitSelector, entry.parameters[1].intValue, a => a.unitLinker.GetSociety() == _society))
                    {
                        return false;
                    }
                    break;
                case GodTaskRequestType.Society_Count:
                    // At least parameter 1 societies must match the checker.
                    if (SocietyControl.GetSocieties(a => a.CheckSociety(entry.parameters[0].societyChecker)).Count < entry.parameters[1].intValue)
                    {
                        return false;
                    }
                    break;
                case GodTaskRequestType.NotTaskSociety_Count:
                    // Same as Society_Count, except the issuing society is not counted.
                    if (SocietyControl.GetSocieties(a => a.CheckSociety(entry.parameters[0].societyChecker) && a != _society).Count < entry.parameters[1].intValue)
                    {
                        return false;
                    }
                    break;
                case GodTaskRequestType.LowIntimacySocietyWithTaskSociety_Count:
                    // Counts societies that match checker parameter 1 and that the issuing society
                    // scores at or below parameter 0's intimacy; at least parameter 2 are
                    // required.
                    if (SocietyControl.GetSocieties(a => _society.GetIntimacyConfigToSociety(a).score <= entry.parameters[0].Intimacy.score && a.CheckSociety(entry.parameters[1].societyChecker)).Count < entry.parameters[2].intValue)
                    {
                        return false;
                    }
                    break;
                case GodTaskRequestType.MapSize:
                    // Only the map width is compared with the minimum size.
                    if (Map.I.mapWidth < entry.parameters[0].intValue) { return false; }
                    break;
                case GodTaskRequestType.Grid_Count:
                    if (_society.occupyGrids.Where(a => a.mainGridData.biomeType.HasFlag(entry.parameters[0].BiomeFlag)).Count() < entry.parameters[1].intValue)
                    {
                        return false;
                    }
                    break;
                case GodTaskRequestType.NotGrid_Count:
                    // Counts the society's grids lacking both biome flags, parameter 2 and
                    // parameter 0.
                    if (_society.occupyGrids.Where(a => !a.mainGridData.biomeType.HasFlag(entry.parameters[2].BiomeFlag) && !a.mainGridData.biomeType.HasFlag(entry.parameters[0].BiomeFlag)).Count() < entry.parameters[1].intValue)
                    {
                        return false;
                    }
                    break;
                case GodTaskRequestType.NotGridRatio_Count:
                    // Grids lacking flag parameter 2 form the base. The share of them also lacking
                    // flag parameter 0 must reach parameter 1. Example: 4 of 10 gives 0.4, which
                    // fails a threshold of 0.5.
                    int totalCount = _society.occupyGrids.Where(a => !a.mainGridData.biomeType.HasFlag(entry.parameters[2].BiomeFlag)).Count();
                    int requestCount = _society.occupyGrids.Where(a => !a.mainGridData.biomeType.HasFlag(entry.parameters[2].BiomeFlag) && !a.mainGridData.biomeType.HasFlag(entry.parameters[0].BiomeFlag)).Count();
                    // An empty base fails outright instead of dividing by zero.
                    if (totalCount == 0) { return false; }
                    if (requestCount * 1f / totalCount < entry.parameters[1].floatValue) { return false; }
                    break;
                case GodTaskRequestType.Grid_Ratio:
                    // Example: 3 matching grids out of 12 gives 0.25 against the float threshold;
                    // a society with no grids fails.
                    if (_society.occupyGrids.Count == 0) { return false; }
                    if (_society.occupyGrids.Where(a => a.mainGridData.biomeType.HasFlag(entry.parameters[0].BiomeFlag)).Count() * 1f / (_society.occupyGrids.Count) < entry.parameters[1].floatValue)
                    {
                        return false;
                    }
                    break;
            }
        }
        return true;
    }
    public List<Config_GodTask> RandomTask(Society _society)
    {
        // The query is deferred, so Count() and ToList() each run IsTaskPass again over the
        // configs.
        IEnumerable<Config_GodTask> configTasks = remainGodTasks.Where(_config => IsTaskPass(_society, _config) && _society.SelectSociety(_config.societyRequest));
        if (configTasks.Count() == 0)
        {
            // Falls back to the whole table, including tasks already issued, once no pooled task
            // qualifies.
            configTasks = ConfigTables.I.godTasks.Where(_config => IsTaskPass(_society, _config) && _society.SelectSociety(_config.societyRequest));
        }
        if (configTasks.Count() == 0) { return null; }
        return configTasks.ToList();
    }
    public GodTask GetGodTask(Config_GodTask _config, Society _society)
    {
        // The id is taken before the counter increments: a counter of 5 gives task id 5 and leaves
        // the counter at 6.
        GodTask task = new GodTask() { id = taskIdCounter++, config = _config, issueSociety = _society, stage = GodTaskStage.WaitStart };
        task.GetTargetSociety();
        task.Init();
        // Takes the config out of the pool. For a config picked from the fallback table that is no
        // longer pooled, List.Remove does nothing.
        remainGodTasks.Remove(task.config);
        return task;
    }
    public void AcceptTask(GodTask _task)
    {
        // The task is started and registered, then updated once right away instead of waiting for
        // the ticker's cycle.
        _task.Start();
        godTasks.Add(_task);
        _task.CycleUpdate();
        Level.I.CompleteGuide(GuideType.ReceiveTask);
    }
    public void IgnoreTask(GodTask _task)
    {
        // An ignored task's config becomes available to RandomTask again, and its issuing
        // society's task counter is reset.
        remainGodTasks.Add(_task.config);
        _task.issueSociety.ResetTaskCounter();
        _task.ClearListeners();
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public List<GodTask.Data> godTasks = new List<GodTask.Data>();
        [ProtoMember(2)] public DynamicListTicker godTaskUpdateTicker = new DynamicListTicker();
        /// <summary>
        /// Pool configs are stored as the strings from their Serialize extension and restored with
        /// Deserialize&lt;Config_GodTask&gt;.
        /// </summary>
        [ProtoMember(3)] public List<string> remainGodTasks = new List<string>();
        [ProtoMember(4)] public int taskIdCounter;
        [ProtoMember(5)] public int completeTaskCount;
    }
    public Data Serialize()
    {
        return new Data
        {
            godTasks = godTasks.Select(a => a.Serialize()).ToList(),
            godTaskUpdateTicker = godTaskUpdateTicker,
            remainGodTasks = remainGodTasks.Select(a => a.Serialize()).ToList(),
            taskIdCounter = taskIdCounter,
        };
    }
    public void Deserialize(Data data)
    {
        // Each saved task is rebuilt by creating an empty GodTask and letting it fill itself from
        // its data.
        godTasks = data.godTasks.Select(a => { GodTask task = new GodTask(); task.Deserialize(a); return task; }).ToList();
        godTaskUpdateTicker = data.godTaskUpdateTicker;
        remainGodTasks = data.remainGodTasks.Select(a => a.Deserialize<Config_GodTask>()).ToList();
        taskIdCounter = data.taskIdCounter;
    }
}
