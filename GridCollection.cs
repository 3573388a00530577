/*
 * Runs an action on the map grids picked by the collection rule, among those that pass the grid
 * checker.
 */
using System;
using System.Linq;

[Serializable]
public class GridCollection
{
    public Collection collection;
    public GridChecker gridChecker;

    public void CollectAllGrid(Action<MapGrid> _action, IBlackboard _blackboard = null)
    {
        // ToList copies the map's grid list, so the selection shuffles a copy.
        var list = Map.I.gridList.ToList();
        collection.CollectionAction(Level.I.rogueRandom, list, _action, _blackboard, a => a.CheckGrid(gridChecker));
    }
}
