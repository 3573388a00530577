/*
 * Tracks which societies match a selector, gives each matching society a count, and reports every
 * change to a callback as a (society, delta) pair. The constructor subscribes to the level's
 * society-change event and runs every current society through OnSocietyChange, so the callback
 * first receives each match as a positive delta. A society that stops matching is reported with
 * its negative count and dropped. Release reports the negative of every stored count before it
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class SocietyCountListener
{
    public Dictionary<Society, int> societyDict = new Dictionary<Society, int>();

    public SocietySelector societySelector;

    public Action<(Society, int)> onCountChange;

    public SocietyCountListener(SocietySelector _societySelector, Action<(Society, int)> _onCountChange)
    {
        societySelector = _societySelector;
        onCountChange = _onCountChange;
        Level.I.LevelLinker.OnSocietyChange += OnSocietyChange;
        foreach (var society in SocietyControl.GetSocieties())
        {
            OnSocietyChange(society);
        }
    }

    public void Release()
    {
        foreach (var item in societyDict)
        {
            onCountChange?.Invoke((item.Key, -item.Value));
        }
        Level.I.LevelLinker.OnSocietyChange -= OnSocietyChange;
    }

    public void OnSocietyChange(Society _society)
    {
        // There are three cases: a stored society that no longer matches is removed, a new match
        // is added, and a stored society that still matches reports only a nonzero change in its
        // count.
        if (societyDict.ContainsKey(_society) && !_society.SelectSociety(societySelector))
        {
            onCountChange?.Invoke((_society, -societyDict[_society]));
            societyDict.Remove(_society);
        }
        else if (!societyDict.ContainsKey(_society) && _society.SelectSociety(societySelector))
        {
            societyDict.Add(_society, GetCount(_society));
            onCountChange?.Invoke((_society, societyDict[_society]));
        }
        else if (societyDict.ContainsKey(_society))
        {
            // With GetCount fixed at 1, this reports something only when a stored count differs
            // from 1, for example after Deserialize restored another value.
            int calCount = GetCount(_society) - societyDict[_society];
            if (calCount != 0)
            {
                societyDict[_society] += calCount;
                onCountChange?.Invoke((_society, calCount));
            }
        }
    }

    // 暂时只有个簇为1
    private int GetCount(Society _society)
    {
        // Every matching society counts as exactly 1.
        return 1;
    }

    public Data Serialize()
    {
        return new Data()
        {
            societyDict = societyDict.Select(a => new SerializableKeyValue<int, int>(a.Key.id, a.Value)).ToList()
        };
    }

    public void Deserialize(Data data)
    {
        // Rebuilds the map from saved society IDs without invoking the callback.
        societyDict = data.societyDict.ToDictionary(
            a => SocietyControl.IdToSociety(a.key),
            a => a.value
        );
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(2)]
        public List<SerializableKeyValue<int, int>> societyDict = new List<SerializableKeyValue<int, int>>();
    }
}
