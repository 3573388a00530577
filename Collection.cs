/*
 * Picks which items of a list an action runs on, using the selection type set in collectionType.
 * CollectionAction shuffles the list with the given random source for every type except All. It
 * then works out how many items may act and calls the action on items that pass the optional
 * filter. GetCollcetion instead returns the selected subset, with no filter, using the level's
 * rogueRandom, and handles fewer types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

[Serializable]
public class Collection
{
    public CollectionType collectionType;
    public int randomCount;
    public float ratio;
    public float ratioWithMaxCountRatio;
    public int maxCount;
    public Config_Faith faith;
    public Config_PaganAbility paganAbility;
    public string randomBlackboard;
    public float paganAbilityRatio = 1f;

    /// <summary>
    /// With no filter every item counts as a match. RandomBlackboard needs a blackboard to read its
    /// count from.
    /// </summary>
    public void CollectionAction<T>(Random _random, List<T> _list, Action<T> _action, IBlackboard _blackboard = null,
        Func<T, bool> _filter = null)
    {
        // Acts on at most _count items that pass the filter. A count of 0 or less acts on none.
        void ForEachCount(int _count)
        {
            int count = _count;
            for (int i = 0; i < _list.Count && count > 0; i++)
            {
                if (_filter == null || _filter(_list[i]))
                {
                    _action?.Invoke(_list[i]);
                    count--;
                    if (count == 0)
                    {
                        break;
                    }
                }
            }
        }
        switch (collectionType)
        {
            case CollectionType.All:
                ForEachCount(_list.Count);
                break;
            case CollectionType.RandomCount:
                _list.Shuffle(_random);
                ForEachCount(randomCount);
                break;
            case CollectionType.Ratio:
                _list.Shuffle(_random);
                // The ratio is applied before filtering. With 10 items and ratio 0.35, 3.5
                // truncates to 3, so only the first 3 shuffled items are tried, and any that fail
                // the filter are not replaced. Ratios above 1 cap at the list size.
                int count = (int)Mathf.Clamp((_list.Count * ratio), 0, _list.Count);
                for (int i = 0; i < count; i++)
                {
                    if (_filter == null || _filter(_list[i]))
                    {
                        _action?.Invoke(_list[i]);
                    }
                }
                break;
            case CollectionType.RatioWithMaxCount:
                _list.Shuffle(_random);
                int maxCountWithMaxCount = maxCount;
                // Same rule as Ratio, then maxCount caps the acting items. With 10 items, ratio
                // 0.5 and maxCount 2, at most 5 items are tried and the loop stops after 2 act;
                // maxCount 0 acts on none.
                int countWithMaxCount = (int)Mathf.Clamp((_list.Count * ratioWithMaxCountRatio), 0, _list.Count);
                for (int i = 0; i < countWithMaxCount && maxCountWithMaxCount > 0; i++)
                {
                    if (_filter == null || _filter(_list[i]))
                    {
                        _action?.Invoke(_list[i]);
                        // At most maxCount items act. With maxCount 2, two matches act.
                        if (--maxCountWithMaxCount <= 0)
                        {
                            break;
                        }
                    }
                }
                break;
            case CollectionType.RandomBlackboard:
                _list.Shuffle(_random);
                // The count is read on each call from the blackboard value named by
                // randomBlackboard.
                ForEachCount(_blackboard.GetModifiableValue_Int(randomBlackboard));
                break;
            case CollectionType.PaganAbilityCounter:
                _list.Shuffle(_random);
                // With no active ability for this faith, no item acts.
                var paganAbility = PaganInvadeControl.I.GetActivePaganAbility(this.paganAbility, faith);
                if (paganAbility != null)
                {
                    // The counter is scaled and rounded down. A result of 0 acts on none,
                    // as in ForEachCount.
                    ForEachCount(Mathf.FloorToInt(paganAbility.Counter * paganAbilityRatio));
                }
                break;

        }
    }

    /// <summary>
    /// No filter is applied here, and RatioWithMaxCount and PaganAbilityCounter throw
    /// NotSupportedException. Ratio truncates without clamping, but Take stops at the list size and
    /// yields nothing for a count of 0 or less.
    /// </summary>
    public List<T> GetCollcetion<T>(List<T> _list, IBlackboard _blackboard)
    {
        switch (collectionType)
        {
            case CollectionType.All:
                return _list;
            case CollectionType.RandomCount:
                return _list.Shuffle(Level.I.rogueRandom).Take(randomCount).ToList();
            case CollectionType.Ratio:
                return _list.Shuffle(Level.I.rogueRandom).Take((int)(_list.Count * ratio)).ToList();
            case CollectionType.RandomBlackboard:
                return _list.Shuffle(Level.I.rogueRandom).Take(_blackboard.GetModifiableValue_Int(randomBlackboard)).ToList();
            default:
                throw new NotSupportedException();
        }
    }
}
