/*
 * Keeps a weighted count for each unit that passes a selector and an optional filter, and reports
 * every change to a callback as a (unit, delta) pair. The constructor subscribes to the level's
 * unit-change event and then runs every existing unit through OnUnitChange, so the callback first
 * receives the starting totals as positive deltas. Release reports the negative of each stored
 * count before it unsubscribes, so a consumer that sums the deltas returns to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class AnyUnitCountListener
{
    public UnitSelector unitSelector;

    /// <summary>
    /// Last count reported for each unit that currently passes both checks; a unit leaves this map
    /// as soon as it fails either one.
    /// </summary>
    public Dictionary<UnitBase, int> unitDict = new Dictionary<UnitBase, int>();

    public UnitCount unitCount;

    public Action<(UnitBase, int)> onCountChange;

    public Func<UnitBase, bool> filter;

    public Func<string> GetDisplayName { get; set; }

    public AnyUnitCountListener(
        UnitSelector _unitSelector,
        UnitCount _unitCount,
        Action<(UnitBase, int)> _onCount,
        Func<UnitBase, bool> _checkUnit = null,
        Func<string> _getDisplayName = null
    )
    {
        unitSelector = _unitSelector;
        unitCount = _unitCount;
        onCountChange = _onCount;
        filter = _checkUnit;
        GetDisplayName = _getDisplayName;
        Level.I.LevelLinker.OnUnitChange += OnUnitChange;
        foreach (var unit in UnitControl.I.GetAllUnits(unitSelector.Worlds, _unitSelector.basicType))
        {
            OnUnitChange(unit);
        }
    }

    public void Release()
    {
        foreach (var item in unitDict)
        {
            onCountChange?.Invoke((item.Key, -item.Value));
        }
        Level.I.LevelLinker.OnUnitChange -= OnUnitChange;
    }

    public void OnUnitChange(UnitBase _unit)
    {
        // A null filter counts as passing, so in that case only the selector decides.
        bool include = (filter?.Invoke(_unit) ?? true) && _unit.SelectUnit(unitSelector);
        if (unitDict.ContainsKey(_unit) && !include)
        {
            onCountChange?.Invoke((_unit, -unitDict[_unit]));
            unitDict.Remove(_unit);
        }
        else if (!unitDict.ContainsKey(_unit) & include)
        {
            unitDict.Add(_unit, GetCount(_unit));
            onCountChange?.Invoke((_unit, unitDict[_unit]));
        }
        else if (unitDict.ContainsKey(_unit))
        {
            // Example: stored 3 and GetCount now 5 gives calCount 2, so the stored value becomes 5
            // and +2 is reported; a zero difference reports nothing.
            int calCount = GetCount(_unit) - unitDict[_unit];
            if (calCount != 0)
            {
                unitDict[_unit] += calCount;
                onCountChange?.Invoke((_unit, calCount));
            }
        }
    }

    private int GetCount(UnitBase _unit)
    {
        // With no UnitCount each unit weighs 1; otherwise the float count is rounded to the
        // nearest int.
        return Mathf.RoundToInt(unitCount?.GetCount(_unit) ?? 1);
    }

    public Data Serialize()
    {
        return new Data()
        {
            unitDict = unitDict.Select(a => new SerializableKeyValue<int, int>(a.Key.ID, a.Value)).ToList()
        };
    }

    public void Deserialize(Data data)
    {
        // Replaces the map from saved unit IDs without invoking the callback.
        unitDict = data.unitDict.ToDictionary(
            a => UnitControl.I.IdToUnit(a.key),
            a => a.value
        );
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public List<SerializableKeyValue<int, int>> unitDict = new List<SerializableKeyValue<int, int>>();
    }
}
