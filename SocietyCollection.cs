/*
 * Runs an action on the societies picked by the collection rule, among those that pass the society
 * checker.
 */
using System;

[Serializable]
public class SocietyCollection
{
    public Collection collection;
    public SocietyChecker societyChecker;

    public void CollectAllSociety(Action<Society> _action, IBlackboard _blackboard = null)
    {
        var list = SocietyControl.GetSocieties();
        collection.CollectionAction(Level.I.rogueRandom, list, _action, _blackboard, a => a.CheckSociety(societyChecker));
    }
}
