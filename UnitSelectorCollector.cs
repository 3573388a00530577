/*
 * Keeps a live set of units that pass an optional filter and a selector, and reports each entry
 * and exit through onAdd and onRemove. The constructor checks the units of the selector's worlds
 * and basic type, then subscribes to the level's unit change event. Later, any unit that event
 * reports can enter the set. Release fires onRemove for every member and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

public class UnitSelectorCollector
{
    public UnitSelector selector;
    public Action<UnitBase> onAdd;
    public Action<UnitBase> onRemove;
    /// <summary>
    /// A null filter lets every unit through.
    /// </summary>
    public Func<UnitBase, bool> filter;
    public Func<string> getDisplayName;

    public HashSet<UnitBase> units = new HashSet<UnitBase>();

    public UnitSelectorCollector(UnitSelector _selector, Action<UnitBase> _onAdd, Action<UnitBase> _onRemove, Func<UnitBase, bool> _filter = null, Func<string> _getDisplayName = null)
    {
        selector = _selector;
        onAdd = _onAdd;
        onRemove = _onRemove;
        filter = _filter;
        foreach (var unit in UnitControl.I.GetAllUnits(selector.Worlds, _selector.basicType))
        {
            OnUnitChange(unit);
        }
        Level.I.LevelLinker.OnUnitChange = (Action<UnitBase>)Delegate.Combine(Level.I.LevelLinker.OnUnitChange,
           new Action<UnitBase>(OnUnitChange));
        getDisplayName = _getDisplayName;
    }

    public void Release()
    {
        foreach (var item in units)
        {
            onRemove?.Invoke(item);
        }
        units.Clear();
        Level.I.LevelLinker.OnUnitChange = (Action<UnitBase>)Delegate.Remove(Level.I.LevelLinker.OnUnitChange,
    new Action<UnitBase>(OnUnitChange));
    }

    public void OnUnitChange(UnitBase _unit)
    {
        if (units.Contains(_unit))
        {
            // With no filter, filter?.Invoke is null, which is neither false here nor on the add
            // path, so only the selector decides.
            if (filter?.Invoke(_unit) == false || _unit.SelectUnit(selector) == false)
            {
                units.Remove(_unit);
                onRemove?.Invoke(_unit);
            }
        }
        else
        {
            if (filter?.Invoke(_unit) != false && _unit.SelectUnit(selector))
            {
                units.Add(_unit);
                // onAdd runs after the unit is in the set, so it sees the updated set.
                onAdd?.Invoke(_unit);
            }
        }
    }

    public Data Serialize()
    {
        return new Data()
        {
            units = units.Select(a => a.ID).ToList()
        };
    }

    /// <summary>
    /// Restores membership without firing onAdd. IDs that no longer resolve are skipped.
    /// </summary>
    public void Deserialize(Data data)
    {
        units = data.units.Select(a => UnitControl.I.IdToUnit(a)).Where(u => u != null).ToHashSet();
    }


    [ProtoContract()]
    public class Data
    {
        [ProtoMember(1)]
        public List<int> units = new List<int>();
    }

}
