/*
 * Keeps a live set of alive societies that match a selector and reports each entry and exit
 * through onAdd and onRemove. The constructor checks every current society, then subscribes to the
 * level's society change event. Release fires onRemove for every member and unsubscribes.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;

public class SocietySelectorCollector
{
    public SocietySelector selector;
    public Action<Society> onAdd;
    public Action<Society> onRemove;

    public HashSet<Society> societies = new HashSet<Society>();

    public SocietySelectorCollector(SocietySelector _selector, Action<Society> _onAdd, Action<Society> _onRemove)
    {
        selector = _selector;
        onAdd = _onAdd;
        onRemove = _onRemove;
        foreach (var society in SocietyControl.GetSocieties())
        {
            OnSocietyChange(society);
        }
        Level.I.LevelLinker.OnSocietyChange = (Action<Society>)Delegate.Combine(Level.I.LevelLinker.OnSocietyChange,
           new Action<Society>(OnSocietyChange));
    }

    public void Release()
    {
        foreach (var item in societies)
        {
            onRemove?.Invoke(item);
        }
        societies.Clear();
        // A new delegate for the same instance and method compares equal, so this removes the one
        // added in the constructor.
        Level.I.LevelLinker.OnSocietyChange = (Action<Society>)Delegate.Remove(Level.I.LevelLinker.OnSocietyChange,
    new Action<Society>(OnSocietyChange));
    }

    /// <summary>
    /// A society already in the set is not added again, so repeated change calls fire onAdd only
    /// once per entry.
    /// </summary>
    public void OnSocietyChange(Society _society)
    {
        if (societies.Contains(_society))
        {
            if (_society.SelectSociety(selector) == false || _society.isAlive == false)
            {
                societies.Remove(_society);
                onRemove?.Invoke(_society);
            }
        }
        else
        {
            if (_society.SelectSociety(selector) && _society.isAlive)
            {
                societies.Add(_society);
                onAdd?.Invoke(_society);
            }
        }
    }

    public Data Serialize()
    {
        return new Data()
        {
            societies = societies.Select(a => a.id).ToList()
        };
    }

    public void Deserialize(Data data)
    {
        // Replaces membership from saved IDs without firing onAdd.
        societies = data.societies.Select(a => SocietyControl.IdToSociety(a)).ToHashSet();
    }

    [ProtoContract()]
    public class Data
    {
        [ProtoMember(1)]
        public List<int> societies = new List<int>();
    }

}
