/*
 * Counts society events for each configured entry and calls effectAction every time an entry's
 * count reaches its threshold. The constructor reads thresholds from the entries. Init subscribes
 * one delegate per entry to the matching societyLinker event, and Release removes those same
 * delegates, so Init has to run first. Serialize and Deserialize carry only the running counts.
 */
using System;
using UnityEngine;
using ProtoBuf;

public class SocietyTriggerTimingListener
{
    /// <summary>
    /// For each entry, the number of events needed per effect, taken from parameters[0].
    /// </summary>
    public int[] requestCounts;
    public Entries<SocietyTriggerTimingType> entries;
    public Society society;
    public Action effectAction;
    /// <summary>
    /// Progress toward requestCounts, kept at the same index.
    /// </summary>
    public int[] currentCounts;

    public SocietyTriggerTimingListener(Entries<SocietyTriggerTimingType> _entries, Society _society, Action _effectAction)
    {
        entries = _entries;
        society = _society;
        effectAction = _effectAction;

        requestCounts = new int[entries.entries.Count];
        for (int i = 0; i < entries.entries.Count; i++)
        {
            requestCounts[i] = entries.entries[i].parameters[0].intValue;
        }
        currentCounts = new int[entries.entries.Count];

        // One slot per entry. Entries whose type has no case below leave their slot null.
        callbacks = new Delegate[entries.entries.Count];
    }
    public void Init()
    {
        UpdateCallback(true);
    }
    public void Release()
    {
        UpdateCallback(false);
    }

    /// <summary>
    /// With a threshold of 3, the third event raises the count to 3, subtracts 3 back to 0 and
    /// fires once. The loop also drains any counts above the threshold, such as restored ones.
    /// </summary>
    private void OnCount(int _index)
    {
        currentCounts[_index]++;
        while (currentCounts[_index] >= requestCounts[_index])
        {
            currentCounts[_index] -= requestCounts[_index];
            effectAction?.Invoke();
        }
    }

    /// <summary>
    /// Keeps each subscribed delegate so that Release can remove that same instance. A fresh lambda
    /// would not match it, and -= would do nothing.
    /// </summary>
    public Delegate[] callbacks;
    private void UpdateCallback(bool _isActive)
    {
        for (int i = 0; i < entries.entries.Count; i++)
        {
            // A per-iteration copy, so each lambda keeps its own entry index instead of sharing
            // the loop variable.
            int index = i;
            var entry = entries.entries[index];
            switch (entry.Type)
            {
                case SocietyTriggerTimingType.EveryDead:
                    {
                        if (_isActive)
                        {
                            callbacks[index] = new Action(() =>
                            {
                                OnCount(index);
                            });
                            society.societyLinker.OnDead += (Action)callbacks[index];
                        }
                        else
                        {
                            society.societyLinker.OnDead -= (Action)callbacks[index];
                        }
                        break;
                    }
                case SocietyTriggerTimingType.EveryBecome:
                    {
                        if (_isActive)
                        {
                            callbacks[index] = new Action(() =>
                            {
                                // Counts a society change only if the society then passes the
                                // selector in parameters[1].
                                if (society.SelectSociety(entry.parameters[1].societySelector))
                                {
                                    OnCount(index);
                                }
                            });
                            society.societyLinker.OnSocietyChange += (Action)callbacks[index];
                        }
                        else
                        {
                            society.societyLinker.OnSocietyChange -= (Action)callbacks[index];
                        }
                        break;
                    }
                case SocietyTriggerTimingType.EveryRecruitUnit:
                    {
                        if (_isActive)
                        {
                            callbacks[index] = new Action<UnitBase>((UnitBase _unit) =>
                            {
                                // Counts only joining units that pass the checker in
                                // parameters[1].
                                if (_unit.unitLinker.CheckUnit(entry.parameters[1].unitChecker))
                                {
                                    OnCount(index);
                                }
                            });
                            society.societyLinker.OnUnitJoinSociety += (Action<UnitBase>)callbacks[index];
                        }
                        else
                        {
                            society.societyLinker.OnUnitJoinSociety -= (Action<UnitBase>)callbacks[index];
                        }
                        break;
                    }
            }
        }
    }
    /// <summary>
    /// Thresholds are left out because the constructor rebuilds them from the entries.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int[] currentCounts;
    }
    public Data Serialize()
    {
        // This hands out the live array, not a copy.
        return new Data()
        {
            currentCounts = currentCounts,
        };
    }
    public void Deserialize(Data data)
    {
        // Replaces the array itself. OnCount indexes it by entry position, so it needs one slot
        // per entry.
        currentCounts = data.currentCounts;
    }
}
