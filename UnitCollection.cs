/*
 * Applies a collection rule to units, keeping only those that pass the unit checker.
 */
using System;
using System.Collections.Generic;




[Serializable]
public class UnitCollection
{
    public Collection collection;
    public UnitChecker unitChecker;
    public void CollectionAction_AllUnit(Action<UnitBase> _action, IBlackboard _blackboard = null)
    {
        // Candidates come from the selector's worlds and basic type before the checker filter
        // runs.
        List<UnitBase> units= UnitControl.I.GetAllUnits(unitChecker.unitSelector.Worlds, unitChecker.unitSelector.basicType);
        collection.CollectionAction(Level.I.rogueRandom, units, _action, _blackboard, (a) => a.unitLinker.CheckUnit(unitChecker));
    }



    /// <summary>
    /// Works on the caller's own list instead of querying all units.
    /// </summary>
    public void CollectionAction<T>(List<T> _units, Action<UnitBase> _action, IBlackboard _blackboard = null) where T : UnitBase
    {
        collection.CollectionAction(Level.I.rogueRandom, _units, _action, _blackboard, (a) => a.unitLinker.CheckUnit(unitChecker));
    }
}
