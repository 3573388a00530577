/*
 * Tracks the units carried inside a holder, up to maxCapacity, hiding each one's view while aboard
 * and pointing its animal handler's container at the holder. Enter and Exit stamp the hour for
 * their cooldown checks and raise onEnter and onExit, which owners hook for side effects such as
 * busy counting. Break empties the container by releasing or killing every unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class UnitContainerHandler
{
    public UnitBase holder;
    public int maxCapacity;

    public event Action<UnitBase> onEnter;
    public event Action<UnitBase> onExit;

    public List<UnitBase> internalUnits = new List<UnitBase>();

    public float lastEnterHourTime;
    public float lastExitHourTime;

    /// <summary>
    /// True once normalActionDuration hours have passed since the last entry, e.g. with a duration
    /// of 1 and an entry at hour 5, from just after hour 6.
    /// </summary>
    public bool IsEnterCoolDown => lastEnterHourTime + Config_Level.I.normalActionDuration < Level.I.hourTime;
    public bool IsExitCoolDown => lastExitHourTime + Config_Level.I.normalActionDuration < Level.I.hourTime;
    public bool IsCarryingFull => internalUnits.Count >= maxCapacity;

    public UnitContainerHandler(UnitBase _holder, int _maxCapacity)
    {
        holder = _holder;
        maxCapacity = _maxCapacity;
        _holder.unitLinker.unitContainerHandler = this;
    }

    public void Enter(UnitBase _unit)
    {
        lastEnterHourTime = Level.I.hourTime;
        // Clearing the unit's container first detaches it from any previous one; the holder is
        // then set directly on the field.
        _unit.unitLinker.animalHandler.SetContainer(null);
        internalUnits.Add(_unit);
        _unit.unitLinker.unitViewHandler.SetViewActive(false);
        _unit.unitLinker.animalHandler.container = holder;

        onEnter?.Invoke(_unit);

        holder.unitLinker.unitViewHandler.OnPanelRefresh();
    }

    public void Exit(UnitBase _unit)
    {
        lastExitHourTime = Level.I.hourTime;
        internalUnits.Remove(_unit);
        _unit.unitLinker.unitViewHandler.SetViewActive(true);
        _unit.unitLinker.animalHandler.container = null;
        onExit?.Invoke(_unit);

        holder.unitLinker.unitViewHandler.OnPanelRefresh();
    }

    public void Break(bool _isKill)
    {
        // Iterating a copy keeps the loop valid if those calls remove units from internalUnits.
        foreach (var unit in internalUnits.ToArray())
        {
            if (!_isKill)
            {
                unit.unitLinker.animalHandler.SetContainer(null);
            }
            else
            {
                unit.unitLinker.TryDead(DamageSourceType.Rule, true);
            }
        }
    }

    //---------------------------序列化-----------------------------
    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)] public List<int> internalUnits = new List<int>();
        [ProtoBuf.ProtoMember(2)] public float lastEnterHourTime;
        [ProtoBuf.ProtoMember(3)] public float lastExitHourTime;
    }

    public Data Serialize()
    {
        Data data = new Data();

        data.internalUnits = internalUnits.Select((a) => a.ID).ToList();
        data.lastEnterHourTime = lastEnterHourTime;
        data.lastExitHourTime = lastExitHourTime;

        return data;
    }

    public void Deserialize(Data data)
    {
        // Only the ID list and timestamps are restored; views and events are not reapplied here.
        internalUnits = data.internalUnits.Select(a => UnitControl.I.IdToUnit(a)).ToList();
        lastEnterHourTime = data.lastEnterHourTime;
        lastExitHourTime = data.lastExitHourTime;
    }
}
