/*
 * Tracks one god-issued task from setup to reward. Init builds unit collectors from the configured
 * goal type and sets the counts. SelectTaskTarget or a direct Start call then attaches counting
 * hooks and moves the stage to Running. CycleUpdate is driven each cycle to check for timeout,
 * society loss and elapsed-time goals, and Reach or Fail then releases every hook. The shared
 * counters initialCount, currentCount and requestCount feed both the goal check and the text shown
 * to the player. Serialize and Deserialize save the state by unit and society ids, and rebuild it
 * by replaying Init and Start before overwriting the counters and listener state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;

public class GodTask
{
    public int id;
    public GodTaskStage stage;
    public Config_GodTask config;
    public List<UnitBase> units = new List<UnitBase>();
    public List<Society> societies = new List<Society>();
    public Society issueSociety;
    public Society targetSociety;
    public Ticker failTicker;
    /// <summary>
    /// Maps each collected unit to the Level hourTime at which it entered the collector; used only
    /// by the time-counter goals to measure how long it has stayed.
    /// </summary>
    public Dictionary<UnitBase, float> unitTimeRecord = new Dictionary<UnitBase, float>();
    /// <summary>
    /// Baseline count taken in Init for the count goals, kept so the description can show the
    /// starting amount.
    /// </summary>
    public int initialCount;
    public int currentCount;
    /// <summary>
    /// Target that currentCount must reach; for count goals it already includes the baseline, so
    /// the comparison is always against an absolute total.
    /// </summary>
    public int requestCount;
    /// <summary>
    /// One trigger listener per tracked unit, created in onAddUnit and released in onRemoveUnit or
    /// ClearListeners; a duplicate add of the same unit throws from Dictionary.Add.
    /// </summary>
    public Dictionary<UnitBase, UnitTriggerTimingListener> unitTriggerTimingListenerDict = new Dictionary<UnitBase, UnitTriggerTimingListener>();
    public Dictionary<Society, SocietyTriggerTimingListener> societyTriggerTimingListenerDict = new Dictionary<Society, SocietyTriggerTimingListener>();
    public GlobalTriggerTimingListener globalTriggerTimingListener;
    public UnitSelectorCollector unitSelectorCollector;
    public SocietySelectorCollector societySelectorCollector;
    /// <summary>
    /// Assigned in Start according to the goal type; the collector callbacks set up in Init invoke
    /// it through the field, so units collected before Start only land in the units list and get
    /// their hooks when Start walks that list.
    /// </summary>
    public Action<UnitBase> onAddUnit;
    public Action<UnitBase> onRemoveUnit;
    public Action<Society> onAddSociety;
    public Action<Society> onRemoveSociety;
    /// <summary>
    /// Set only by Fail, so it stays null while the task is running or reached.
    /// </summary>
    public Config_Text failText;
    /// <summary>
    /// True only when no collector exists and at least one unit or society is held, meaning the
    /// targets are a fixed selection rather than ones gathered live from the map.
    /// </summary>
    public bool IsLockTarget => unitSelectorCollector == null && societySelectorCollector == null && (units.Count > 0 || societies.Count > 0);
    public bool IsDone => stage == GodTaskStage.Completed || stage == GodTaskStage.Fail;

    public LocalizeText Description
    {
        get
        {
            // The config text carries named placeholders, and the sub texts below supply the
            // RequestCount, InitialCount and, when a target exists, TargetSociety values.
            LocalizeText localizeText = config.Description;
            GodTaskGoalType type = config.goalEntryPackage.Entry.Type;
            localizeText.AddSubText("RequestCount", new LocalizeText { content = requestCount.ToString() });
            localizeText.AddSubText("InitialCount", new LocalizeText { content = initialCount.ToString() });
            if (targetSociety != null)
            {
                localizeText.AddSubText("TargetSociety", targetSociety.DisplayName);
            }
            return localizeText;
        }
    }
    public LocalizeText FullDescription
    {
        get
        {
            // Builds a numbered-placeholder string in which each {n} token is paired with a sub
            // text under the key n, so index must advance in step with every token appended.
            var descText = Description;
            var index = 0;
            var text = new LocalizeText();
            text.content = $"{{{index}}}";
            text.AddSubText(index.ToString(), descText);
            index++;
            if (stage == GodTaskStage.Reached)
            {
                // Once reached, both numbers show requestCount, because currentCount is no longer
                // trusted to equal it; for example a request of 8 prints "(8/8)".
                text.content += $" ({requestCount}/{requestCount})";
            }
            else
            {
                if (IsLockTarget)
                {
                    text.content += $"\n{{{index}}}:";
                    text.AddSubText(index.ToString(), Config_LocalizedText.I.uiTaskObjective.Text);
                    index++;
                    foreach (var item in units)
                    {
                        // Each target name is followed by the delimiter, and the trailing
                        // delimiter after the last name is trimmed afterwards.
                        text.content += $"{{{index}}}{Config_LocalizedText.I.uiDelimiter.Text.Text}";
                        text.AddSubText(index.ToString(), item.DisplayName);
                        index++;
                    }
                    foreach (var item in societies)
                    {
                        text.content += $"{{{index}}}{Config_LocalizedText.I.uiDelimiter.Text.Text}";
                        text.AddSubText(index.ToString(), item.DisplayName);
                        index++;
                    }
                    text.content = Unity.VisualScripting.StringUtility.TrimEnd(text.content, Config_LocalizedText.I.uiDelimiter.Text.Text);
                }
                // Remaining hours are the limit in days times hours per day minus the whole hours
                // ticked; for example 3 days at 24 hours with currentValue 10.5 leaves 72 minus
                // 10, which is 62 hours.
                text.content += $"\n{{{index}}}:{Level.I.HourToCountDownString(config.limitDay * Config_Level.I.hourToDay - Mathf.FloorToInt(failTicker.currentValue))}";
                text.AddSubText(index.ToString(), Config_LocalizedText.I.uiRemainingTime.Text);
                index++;
                text.content += $" (<color=#FF4C4C>{currentCount}</color>/{requestCount})";
            }
            return text;
        }
    }
    public string RewardDescription => Config_LocalizedText.I.uiTaskReward.Text.Text;

    public void GetTargetSociety()
    {
        // Picks targetSociety from the configured rule; leaves it unchanged when the type matches
        // none of the cases.
        Entry<GodTaskTargetSocietyType> targetSocietyEntry = config.targetSocietyEntryPackage.Entry;
        switch (targetSocietyEntry.Type)
        {
            case GodTaskTargetSocietyType.Self:
                targetSociety = issueSociety;
                break;
            case GodTaskTargetSocietyType.RandomOther:
                // Takes every society other than the issuer that passes the configured checker,
                // then draws one with the level's random source, so results depend on that seeded
                // stream.
                var societies = SocietyControl.GetSocieties(a => a != issueSociety && a.CheckSociety(targetSocietyEntry.parameters[0].societyChecker));
                targetSociety = societies.Random(Level.I.levelRandom);
                break;
            case GodTaskTargetSocietyType.LowIntimacyWithTaskSociety:
                // Keeps societies whose intimacy score from the issuer is at or below the
                // configured score and which pass the second checker; unlike RandomOther, the
                // filter does not itself exclude issueSociety.
                var lowIntimacySocieties = SocietyControl.GetSocieties(a => issueSociety.GetIntimacyConfigToSociety(a).score <= targetSocietyEntry.parameters[0].Intimacy.score && a.CheckSociety(targetSocietyEntry.parameters[1].societyChecker));
                targetSociety = lowIntimacySocieties.Random(Level.I.levelRandom);
                break;
        }
    }
    /// <summary>
    /// Must run after config, issueSociety and targetSociety are set, because the collector filters
    /// and the InSociety baseline read targetSociety.
    /// </summary>
    public void Init()
    {
        var goalEntry = config.goalEntryPackage.Entry;
        switch (goalEntry.Type)
        {
            case GodTaskGoalType.Unit_TriggerTimingCount:
            // For these goals the collector only admits units whose society is targetSociety.
            case GodTaskGoalType.Unit_Count:
                // 指定类型生物固定时点计数监听
                unitSelectorCollector = new UnitSelectorCollector(goalEntry.parameters[0].unitSelector, (_unit) =>
                {
                    units.Add(_unit);
                    onAddUnit?.Invoke(_unit);
                }, (_unit) =>
                {
                    units.Remove(_unit);
                    onRemoveUnit?.Invoke(_unit);
                }, (a) => a.unitLinker.GetSociety() == targetSociety, () => config.Description.Text);
                break;
            case GodTaskGoalType.Unit_TriggerTimingCount_InSociety:
            case GodTaskGoalType.Unit_TriggerTimingCount_InSocietyOrSociety:
            // No admission filter here; the InSociety goals check the guard-grid position later,
            // when a trigger or an add happens.
            case GodTaskGoalType.Unit_Count_InSociety:
                // 指定类型生物固定时点计数监听
                unitSelectorCollector = new UnitSelectorCollector(goalEntry.parameters[0].unitSelector, (_unit) =>
                {
                    units.Add(_unit);
                    onAddUnit?.Invoke(_unit);
                }, (_unit) =>
                {
                    units.Remove(_unit);
                    onRemoveUnit?.Invoke(_unit);
                }, null, () => config.Description.Text);
                break;
            case GodTaskGoalType.Unit_TimeCounter:
                // 指定类型生物停留时间计时
                unitSelectorCollector = new UnitSelectorCollector(goalEntry.parameters[0].unitSelector, (_unit) =>
                {
                    // Records the hour of entry, so elapsed time is measured from the moment the
                    // unit matched, not from task start.
                    unitTimeRecord.Add(_unit, Level.I.hourTime);
                }, (_unit) =>
                {
                    unitTimeRecord.Remove(_unit);
                }, (a) =>
                {
                    return a.unitLinker.GetSociety() == targetSociety;
                }, () => config.Description.Text);
                break;
            case GodTaskGoalType.Unit_TimeCounter_InSociety:
                // 指定类型生物停留时间计时
                unitSelectorCollector = new UnitSelectorCollector(goalEntry.parameters[0].unitSelector, (_unit) =>
                {
                    unitTimeRecord.Add(_unit, Level.I.hourTime);
                }, (_unit) =>
                {
                    unitTimeRecord.Remove(_unit);
                }, (a) =>
                {
                    // Membership is decided by position: a unit counts while its pivot lies on one
                    // of targetSociety's guard grids.
                    return targetSociety.guardGrids.Contains(Map.I.GetMapGridWithPos(a.unitLinker.GetPivotPos()));
                }, () => config.Description.Text);
                break;
            case GodTaskGoalType.AllUnit_TriggerTimingCount:
                // 所有生物固定时点计数监听
                unitSelectorCollector = new UnitSelectorCollector(goalEntry.parameters[0].unitSelector, (_unit) =>
                {
                    units.Add(_unit);
                    onAddUnit?.Invoke(_unit);
                }, (_unit) =>
                {
                    units.Remove(_unit);
                    onRemoveUnit?.Invoke(_unit);
                }, null, () => config.Description.Text);
                break;
        }
        // Second pass sets the goal numbers; goal types not listed leave the counters at their
        // current values.
        switch (goalEntry.Type)
        {
            case GodTaskGoalType.Unit_TriggerTimingCount:
            case GodTaskGoalType.Unit_TriggerTimingCount_InSociety:
            case GodTaskGoalType.Unit_TriggerTimingCount_InSocietyOrSociety:
            case GodTaskGoalType.Grid_UnBiomeChangeToBiome:
            case GodTaskGoalType.Grid_BiomeChangeToUnBiome:
            case GodTaskGoalType.Society_TriggerTimingCount:
            case GodTaskGoalType.AllUnit_TriggerTimingCount:
                requestCount = config.GetGoalValue(0);
                break;
            case GodTaskGoalType.Unit_TimeCounter:
            case GodTaskGoalType.Unit_TimeCounter_InSociety:
                // Time goals store the hour threshold truncated to int for display; the actual
                // comparison in CycleUpdate uses the float value.
                requestCount = (int)goalEntry.parameters[1].floatValue;
                break;
            case GodTaskGoalType.Unit_Count:
                // The baseline is whatever the collector holds right after construction; for
                // example 5 collected units and a goal value of 3 give initialCount 5 and
                // requestCount 8.
                currentCount = unitSelectorCollector.units.Count;
                initialCount = currentCount;
                requestCount = currentCount + config.GetGoalValue(0);
                break;
            case GodTaskGoalType.Unit_Count_InSociety:
                // Same as Unit_Count, but only units standing on targetSociety's guard grids count
                // toward the baseline.
                currentCount = unitSelectorCollector.units.Where(a => targetSociety.guardGrids.Contains(Map.I.GetMapGridWithPos(a.unitLinker.GetPivotPos()))).Count();
                initialCount = currentCount;
                requestCount = currentCount + config.GetGoalValue(0);
                break;
        }
        // Marks the task as built but not yet counting; Deserialize relies on this value to decide
        // whether to call Start.
        stage = GodTaskStage.WaitStart;
    }
    /// <summary>
    /// 根据目标选择，实际进行目标关系绑定
    /// </summary>
    public void SelectTaskTarget(List<UnitBase> _units, List<Society> _societies)
    {
        if (_units != null)
        {
            units.AddRange(_units);
        }
        if (_societies != null)
        {
            societies.AddRange(_societies);
        }
        Start();
    }
    public void Start()
    {
        // Creates a fresh timeout ticker each time Start runs, which is why Deserialize restores
        // the saved ticker after calling it.
        failTicker = new Ticker(Config_Level.I.taskUpdateCycleHour);
        var goalEntry = config.goalEntryPackage.Entry;
        switch (goalEntry.Type)
        {
            case GodTaskGoalType.Unit_TriggerTimingCount:
            case GodTaskGoalType.AllUnit_TriggerTimingCount:
                // 生物固定时点计数监听
                onAddUnit = (_unit) =>
                {
                    // Each trigger from the listener increments the shared count once; Reach fires
                    // on the first trigger that brings currentCount to requestCount or above.
                    var listener = new UnitTriggerTimingListener(goalEntry.parameters[1].UnitTriggerTimingEntries, _unit, (b, _target) =>
                    {
                        currentCount++;
                        if (currentCount >= requestCount)
                        {
                            Reach();
                        }
                    });
                    unitTriggerTimingListenerDict.Add(_unit, listener);
                    listener.Init();
                };
                onRemoveUnit = (_unit) =>
                {
                    unitTriggerTimingListenerDict[_unit].Release();
                    unitTriggerTimingListenerDict.Remove(_unit);

                };
                // Attaches listeners to units gathered before Start, since the collector callbacks
                // ran while onAddUnit was still unset.
                foreach (var item in units)
                {
                    onAddUnit?.Invoke(item);
                }
                break;
            case GodTaskGoalType.Unit_TriggerTimingCount_InSociety:
                // 生物固定时点计数监听
                onAddUnit = (_unit) =>
                {
                    var listener = new UnitTriggerTimingListener(goalEntry.parameters[1].UnitTriggerTimingEntries, _unit, (b, _target) =>
                    {
                        // The position is checked when the trigger fires, so the same unit counts
                        // only while it stands on targetSociety's guard grids.
                        if (targetSociety.guardGrids.Contains(Map.I.GetMapGridWithPos(b.unitLinker.GetPivotPos())))
                        {
                            currentCount++;
                            if (currentCount >= requestCount)
                            {
                                Reach();
                            }
                        }
                    });
                    unitTriggerTimingListenerDict.Add(_unit, listener);
                    listener.Init();
                };
                onRemoveUnit = (_unit) =>
                {
                    unitTriggerTimingListenerDict[_unit].Release();
                    unitTriggerTimingListenerDict.Remove(_unit);

                };
                foreach (var item in units)
                {
                    onAddUnit?.Invoke(item);
                }
                break;
            case GodTaskGoalType.Unit_TriggerTimingCount_InSocietyOrSociety:
                // 生物固定时点计数监听
                onAddUnit = (_unit) =>
                {
                    var listener = new UnitTriggerTimingListener(goalEntry.parameters[1].UnitTriggerTimingEntries, _unit, (b, _target) =>
                    {
                        // Counts a trigger when the unit belongs to targetSociety or stands on its
                        // guard grids, whichever holds.
                        if (b.Society == targetSociety || targetSociety.guardGrids.Contains(Map.I.GetMapGridWithPos(b.unitLinker.GetPivotPos())))
                        {
                            currentCount++;
                            if (currentCount >= requestCount)
                            {
                                Reach();
                            }
                        }
                    });
                    unitTriggerTimingListenerDict.Add(_unit, listener);
                    listener.Init();
                };
                onRemoveUnit = (_unit) =>
                {
                    unitTriggerTimingListenerDict[_unit].Release();
                    unitTriggerTimingListenerDict.Remove(_unit);

                };
                foreach (var item in units)
                {
                    onAddUnit?.Invoke(item);
                }
                break;
            case GodTaskGoalType.Grid_UnBiomeChangeToBiome:
            case GodTaskGoalType.Grid_BiomeChangeToUnBiome:
                // Subscribes to biome changes on every grid of the map; ClearListeners removes the
                // same handler from every grid.
                for (var i = 0; i < Map.I.grids.GetLength(0); i++)
                {
                    for (var j = 0; j < Map.I.grids.GetLength(1); j++)
                    {
                        Map.I.grids[i, j].mainGridData.onBiomeTypeChanged += OnGridBiomeChanged;
                    }
                }
                break;
            case GodTaskGoalType.Unit_Count:
                onAddUnit = (_unit) =>
                {
                    // Net count: additions raise it and removals lower it, so with a baseline of 5
                    // and a target of 8 three net arrivals are needed.
                    currentCount++;
                    if (currentCount >= requestCount)
                    {
                        Reach();
                    }
                };
                onRemoveUnit = (_unit) =>
                {
                    currentCount--;
                };
                break;
            case GodTaskGoalType.Unit_Count_InSociety:
                onAddUnit = (_unit) =>
                {
                    // The position check runs separately for each add and each remove, using the
                    // unit's position at that moment.
                    if (targetSociety.guardGrids.Contains(Map.I.GetMapGridWithPos(_unit.unitLinker.GetPivotPos())))
                    {
                        currentCount++;
                        if (currentCount >= requestCount)
                        {
                            Reach();
                        }
                    }
                };
                onRemoveUnit = (_unit) =>
                {
                    if (targetSociety.guardGrids.Contains(Map.I.GetMapGridWithPos(_unit.unitLinker.GetPivotPos())))
                    {
                        currentCount--;
                    }
                };
                break;
            case GodTaskGoalType.Society_TriggerTimingCount:
                // 目标社会固定时点计数监听
                {
                    // Only one society listener exists, keyed by targetSociety, so a null target
                    // here fails at the dictionary add.
                    var listener = new SocietyTriggerTimingListener(goalEntry.parameters[0].SocietyTriggerTimingEntries, targetSociety, () =>
                    {
                        currentCount++;
                        if (currentCount >= requestCount)
                        {
                            Reach();
                        }
                    });
                    societyTriggerTimingListenerDict.Add(targetSociety, listener);
                    listener.Init();
                }
                break;
        }
        // Set last, so hooks are in place before the task counts as running.
        stage = GodTaskStage.Running;
    }
    /// <summary>
    /// The first argument is treated as the flags before the change and the second as the flags
    /// after it.
    /// </summary>
    public void OnGridBiomeChanged(BiomeFlag _b, BiomeFlag _a)
    {
        var goalEntry = config.goalEntryPackage.Entry;
        switch (goalEntry.Type)
        {
            case GodTaskGoalType.Grid_UnBiomeChangeToBiome:
                // 生物群系从空到变成某个群系
                if (!_b.HasFlag(goalEntry.parameters[0].BiomeFlag) && _a.HasFlag(goalEntry.parameters[0].BiomeFlag))
                {
                    currentCount++;
                    if (currentCount >= requestCount)
                    {
                        Reach();
                    }
                }
                break;
            case GodTaskGoalType.Grid_BiomeChangeToUnBiome:
                // 生物群系从某个群系变空
                if (_b.HasFlag(goalEntry.parameters[0].BiomeFlag) && !_a.HasFlag(goalEntry.parameters[0].BiomeFlag))
                {
                    currentCount++;
                    if (currentCount >= requestCount)
                    {
                        Reach();
                    }
                }
                break;
        }
    }
    /// <summary>
    /// Called once per task update cycle; the society check runs first, so a task whose society
    /// vanished fails before any timeout or goal progress is evaluated.
    /// </summary>
    public void CycleUpdate()
    {
        CheckGodTaskFail();
        if (stage == GodTaskStage.Running)
        {
            // The ticker is driven by the day limit converted to hours, and its callback fails the
            // task with the timeout text.
            failTicker.TickOnce(config.limitDay * Config_Level.I.hourToDay, () =>
            {
                Fail(Config_LocalizedText.I.uiTaskFailTimeOut);
            });
            var goalEntry = config.goalEntryPackage.Entry;
            switch (goalEntry.Type)
            {
                case GodTaskGoalType.Unit_TimeCounter:
                    // Iterates a copy, so any change to unitTimeRecord made during the loop does
                    // not invalidate the enumeration.
                    var units = unitTimeRecord.ToList();
                    foreach (var item in units)
                    {
                        // currentCount is overwritten for each unit, so after the loop it shows
                        // the elapsed hours of the last entry; for example entry at hour 100 and
                        // now 124.5 give 24, and with a threshold of 24 the 24.5 hours elapsed
                        // trigger Reach.
                        currentCount = (int)(Level.I.hourTime - item.Value);
                        if (Level.I.hourTime - item.Value >= goalEntry.parameters[1].floatValue)
                        {
                            Reach();
                        }
                    }
                    break;
                case GodTaskGoalType.Unit_TimeCounter_InSociety:
                    var units2 = unitTimeRecord.ToList();
                    foreach (var item in units2)
                    {
                        currentCount = (int)(Level.I.hourTime - item.Value);
                        if (Level.I.hourTime - item.Value >= goalEntry.parameters[1].floatValue)
                        {
                            Reach();
                        }
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// 检查神使任务是否因为检查社会是否存在而失败了
    /// </summary>
    public void CheckGodTaskFail()
    {
        if (stage == GodTaskStage.Running)
        {
            // Fails when the issuer is gone, or when a target exists and is gone; a null target
            // alone never fails the task.
            if (!issueSociety.isAlive || (targetSociety != null && !targetSociety.isAlive))
            {
                Fail(Config_LocalizedText.I.uiTaskFailSocietyGone);
            }
        }
    }
    /// <summary>
    /// Moves the task to Reached and releases all hooks so no further counting happens; the reward
    /// itself is granted later by Complete.
    /// </summary>
    public void Reach()
    {
        issueSociety.ResetTaskCounter();
        stage = GodTaskStage.Reached;
        ClearListeners();
        // 弹窗提示
        UIManager.Instance.GetView<UI_LevelHud>().
            ShowTip(Config_LocalizedText.I.reachTaskTip.Text.Text);
        Level.I.CompleteGuide(GuideType.CompleteTask);
    }
    public void Fail(Config_Text _failText)
    {
        // The issuer's task counter is reset on failure as well as on success.
        failText = _failText;
        issueSociety.ResetTaskCounter();
        stage = GodTaskStage.Fail;
        ClearListeners();
        SoundManager.Instance.PlaySoundEffect(Art_Level.I.uiFailTip);
    }
    /// <summary>
    /// Grants one extra artifact selection and rolls artifacts; it sets Completed whatever the
    /// current stage is.
    /// </summary>
    public void Complete()
    {
        stage = GodTaskStage.Completed;
        PlayerControl.I.remainArtifctSelectTimes++;
        PlayerControl.I.GetRandomArtifacts();
        if (Art_Level.I.uiCompletedTip != null)
        {
            SoundManager.Instance.PlaySoundEffect(Art_Level.I.uiCompletedTip);
        }
    }
    /// <summary>
    /// Releases collectors and listeners but leaves the dictionaries and lists filled, so Serialize
    /// still writes their entries afterwards.
    /// </summary>
    public void ClearListeners()
    {
        if (unitSelectorCollector != null)
        {
            unitSelectorCollector.Release();
        }
        unitTriggerTimingListenerDict.ForEach(_listenerData => { _listenerData.Value.Release(); return true; });
        if (societySelectorCollector != null)
        {
            societySelectorCollector.Release();
        }
        societyTriggerTimingListenerDict.ForEach(_listenerData => { _listenerData.Value.Release(); return true; });
        if (globalTriggerTimingListener != null)
        {
            globalTriggerTimingListener.Release();
        }
        var goalEntry = config.goalEntryPackage.Entry;
        switch (goalEntry.Type)
        {
            case GodTaskGoalType.Grid_UnBiomeChangeToBiome:
            case GodTaskGoalType.Grid_BiomeChangeToUnBiome:
                for (var i = 0; i < Map.I.grids.GetLength(0); i++)
                {
                    for (var j = 0; j < Map.I.grids.GetLength(1); j++)
                    {
                        // Mirrors the subscription made in Start for grid goals, so the handler is
                        // not left attached to the map after the task ends.
                        Map.I.grids[i, j].mainGridData.onBiomeTypeChanged -= OnGridBiomeChanged;
                    }
                }
                break;
        }
    }
    #region 序列化与反序列化
    /// <summary>
    /// The ProtoMember numbers are the field tags in saved data, so renumbering or reusing one
    /// breaks reading existing saves.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)]
        public string config;
        [ProtoBuf.ProtoMember(2)]
        public int id;
        [ProtoBuf.ProtoMember(3)]
        public GodTaskStage stage;
        [ProtoBuf.ProtoMember(4)]
        public int refreshTimes;
        [ProtoBuf.ProtoMember(5)]
        public int issueSociety;
        /// <summary>
        /// Holds -1 when the task has no target society.
        /// </summary>
        [ProtoBuf.ProtoMember(6)]
        public int targetSociety;
        [ProtoBuf.ProtoMember(7)]
        public Ticker failTicker;
        [ProtoBuf.ProtoMember(8)]
        public List<int> units = new List<int>();
        [ProtoBuf.ProtoMember(9)]
        public List<int> societies = new List<int>();
        [ProtoBuf.ProtoMember(10)]
        public List<SerializableKeyValue<int, float>> unitTimeRecord = new List<SerializableKeyValue<int, float>>();
        [ProtoBuf.ProtoMember(11)]
        public int initialCount;
        [ProtoBuf.ProtoMember(12)]
        public int currentCount;
        [ProtoBuf.ProtoMember(13)]
        public int requestCount;
        [ProtoBuf.ProtoMember(14)]
        public List<SerializableKeyValue<int, UnitTriggerTimingListener.Data>> unitTriggerTimingListenerDict = new List<SerializableKeyValue<int, UnitTriggerTimingListener.Data>>();
        [ProtoBuf.ProtoMember(15)]
        public List<SerializableKeyValue<int, SocietyTriggerTimingListener.Data>> societyTriggerTimingListenerDict = new List<SerializableKeyValue<int, SocietyTriggerTimingListener.Data>>();
        [ProtoBuf.ProtoMember(16)]
        public GlobalTriggerTimingListener.Data globalTriggerTimingListener;
        [ProtoBuf.ProtoMember(17)]
        public UnitSelectorCollector.Data unitSelectorCollector;
        [ProtoBuf.ProtoMember(18)]
        public SocietySelectorCollector.Data societySelectorCollector;
        [ProtoBuf.ProtoMember(19)]
        public string failText;
    }
    /// <summary>
    /// Converts live object references to ids so the data can be saved without holding units or
    /// societies.
    /// </summary>
    public Data Serialize()
    {
        return new Data
        {
            config = config.Serialize(),
            id = id,
            stage = stage,
            failTicker = failTicker,
            units = units.Select(a => a.ID).ToList(),
            societies = societies.Select(a => a.id).ToList(),
            issueSociety = issueSociety.id,
            targetSociety = targetSociety == null ? -1 : targetSociety.id,
            unitTimeRecord = unitTimeRecord.Select(a => new SerializableKeyValue<int, float>(a.Key.ID, a.Value)).ToList(),
            initialCount = initialCount,
            currentCount = currentCount,
            requestCount = requestCount,
            unitTriggerTimingListenerDict = unitTriggerTimingListenerDict.Select(a => new SerializableKeyValue<int, UnitTriggerTimingListener.Data>(a.Key.ID, a.Value.Serialize())).ToList(),
            societyTriggerTimingListenerDict = societyTriggerTimingListenerDict.Select(a => new SerializableKeyValue<int, SocietyTriggerTimingListener.Data>(a.Key.id, a.Value.Serialize())).ToList(),
            globalTriggerTimingListener = globalTriggerTimingListener?.Serialize(),
            unitSelectorCollector = unitSelectorCollector?.Serialize(),
            societySelectorCollector = societySelectorCollector?.Serialize(),
            failText = failText.Serialize()
        };
    }
    public void Deserialize(Data data)
    {
        // Restores config and both societies first, because Init reads targetSociety for its
        // filters and the InSociety baseline.
        config = data.config.Deserialize<Config_GodTask>();
        id = data.id;
        issueSociety = SocietyControl.IdToSociety(data.issueSociety);
        targetSociety = data.targetSociety == -1 ? null : SocietyControl.IdToSociety(data.targetSociety);
        // Replaying Init rebuilds the collectors and resets the counters, which are overwritten
        // with the saved values further down.
        Init();
        // Replaces the units list from saved ids, dropping any id that no longer resolves to a
        // unit; societies are restored without such filtering.
        units = data.units.Select(a => UnitControl.I.IdToUnit(a)).Where(u => u != null).ToList();
        societies = data.societies.Select(a => SocietyControl.IdToSociety(a)).ToList();
        failTicker = data.failTicker;
        // Time records whose unit no longer exists are dropped, and the surviving units keep their
        // saved entry hours.
        unitTimeRecord = data.unitTimeRecord.Where(a => UnitControl.I.IdToUnit(a.key) != null).ToDictionary(a => UnitControl.I.IdToUnit(a.key), a => a.value);
        // Only a task saved while Running gets its hooks rebuilt; Start makes a new ticker, so the
        // saved one is put back right after.
        if (stage == GodTaskStage.WaitStart && data.stage == GodTaskStage.Running)
        {
            Start();
            failTicker = data.failTicker;
        }
        if (stage == GodTaskStage.Running)
        {
            // A live task whose saved stage is terminal has its hooks released before the saved
            // stage is applied.
            if (data.stage == GodTaskStage.Reached || data.stage == GodTaskStage.Completed || data.stage == GodTaskStage.Fail)
            {
                ClearListeners();
            }
        }
        // The stage and counters from the save take priority over whatever Init and Start
        // produced.
        stage = data.stage;
        initialCount = data.initialCount;
        currentCount = data.currentCount;
        requestCount = data.requestCount;
        foreach (var item in data.unitTriggerTimingListenerDict)
        {
            // Saved listener state is applied only to listeners that Start recreated for the same
            // unit or society; entries with no matching listener are skipped.
            unitTriggerTimingListenerDict.GetValueOrDefault(UnitControl.I.IdToUnit(item.key))?.Deserialize(item.value);
        }
        foreach (var item in data.societyTriggerTimingListenerDict)
        {
            societyTriggerTimingListenerDict.GetValueOrDefault(SocietyControl.IdToSociety(item.key))?.Deserialize(item.value);
        }
        globalTriggerTimingListener?.Deserialize(data.globalTriggerTimingListener);
        unitSelectorCollector?.Deserialize(data.unitSelectorCollector);
        societySelectorCollector?.Deserialize(data.societySelectorCollector);
        failText = data.failText.Deserialize<Config_Text>();
    }
    #endregion
}
