/*
 * Keeps one per-unit trigger-timing listener for every unit that a unit selector currently
 * collects, and sends each trigger from any of them to one shared effect action. Init builds a
 * UnitSelectorCollector. Its add callback creates, registers and initializes a listener for the
 * unit, and its remove callback releases that listener and drops it, so the dictionary tracks the
 * collector's unit set. Init must run before Release, Serialize or Deserialize, because they use
 * the collector it creates. Save data holds the collector state plus each listener's state, keyed
 * by unit ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AnyUnitTriggerTimingListener
{
    public UnitSelector unitSelector;
    public Entries<UnitTriggerTimingType> unitTriggerTimingEntries;
    public Action<UnitBase, UnitBase> effectAction;
    public UnitSelectorCollector unitSelectorCollector;
    public Func<UnitBase, bool> filter;
    public Func<string> getDisplayName;

    /// <summary>
    /// Holds exactly one listener per unit, because Dictionary.Add throws on a duplicate key.
    /// </summary>
    public Dictionary<UnitBase, UnitTriggerTimingListener> unitTriggerTimingListenerDict = new Dictionary<UnitBase, UnitTriggerTimingListener>();

    public AnyUnitTriggerTimingListener(UnitSelector _unitSelector, Entries<UnitTriggerTimingType> _unitTriggerTimingEntries, Action<UnitBase, UnitBase> _onTrigger, Func<UnitBase, bool> _checkUnit = null, Func<string> _getDisplayName = null)
    {
        this.unitSelector = _unitSelector;
        this.unitTriggerTimingEntries = _unitTriggerTimingEntries;
        this.effectAction = _onTrigger;
        this.filter = _checkUnit;
        this.getDisplayName = _getDisplayName;
    }

    public void Init()
    {
        // The filter and display-name delegates go to the collector unchanged, so a null filter
        // adds no extra unit check at this level.
        this.unitSelectorCollector = new UnitSelectorCollector(unitSelector,
            (_unit) =>
            {
                NewUnitTriggerTimingListener(_unit);
            },
            (_unit) =>
            {
                // The indexer throws KeyNotFoundException if the removed unit has no entry, so
                // removal relies on the add callback having run for that unit first.
                unitTriggerTimingListenerDict[_unit].Release();
                unitTriggerTimingListenerDict.Remove(_unit);
            },
            filter, getDisplayName);
    }

    public UnitTriggerTimingListener NewUnitTriggerTimingListener(UnitBase _unit)
    {
        var listener = new UnitTriggerTimingListener(this.unitTriggerTimingEntries, _unit,
            (b, _target) =>
            {
                effectAction.Invoke(b,_target);
            }, 0f, getDisplayName);
        // The listener is registered before Init runs, so anything Init triggers can already find
        // it in the dictionary.
        unitTriggerTimingListenerDict.Add(_unit, listener);
        unitTriggerTimingListenerDict[_unit].Init();
        return listener;
    }

    public void ClearUnitTriggerTimingListener()
    {
        foreach (var pair in this.unitTriggerTimingListenerDict)
        {
            pair.Value.Release();
        }

        // Clearing after releasing every listener leaves none still hooked to a unit without a
        // dictionary entry.
        unitTriggerTimingListenerDict.Clear();
    }

    public void Release()
    {
        this.unitSelectorCollector.Release();
    }

    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)] public UnitSelectorCollector.Data anyUnitSelectorListener;
        /// <summary>
        /// Keys are stored as unit IDs and turned back into units through UnitControl when loaded.
        /// </summary>
        [ProtoBuf.ProtoMember(2)] public List<SerializableKeyValue<int, UnitTriggerTimingListener.Data>> unitTriggerTimingListenerDict = new List<SerializableKeyValue<int, UnitTriggerTimingListener.Data>>();
    }

    public Data Serialize()
    {
        return new Data
        {
            anyUnitSelectorListener = unitSelectorCollector.Serialize(),
            unitTriggerTimingListenerDict = unitTriggerTimingListenerDict.Select(a =>
                {
                    return new SerializableKeyValue<int, UnitTriggerTimingListener.Data>(a.Key.ID, a.Value.Serialize());
                })
                .ToList(),
        };
    }

    public void Deserialize(Data data)
    {
        this.unitSelectorCollector.Deserialize(data.anyUnitSelectorListener);
        // Existing listeners are released and removed before the save is replayed, so each saved
        // unit gets one fresh listener and the Add in NewUnitTriggerTimingListener cannot hit a
        // duplicate key.
        ClearUnitTriggerTimingListener();
        foreach (var pair in data.unitTriggerTimingListenerDict)
        {
            // The unit is looked up by its saved ID; an ID that no longer resolves is skipped.
            var unit = UnitControl.I.IdToUnit(pair.key);
            if (unit == null) continue;
            NewUnitTriggerTimingListener(unit).Deserialize(pair.value);
        }
    }

}
