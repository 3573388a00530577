/*
 * Accumulators that turn a per-update amount into discrete actions fired whenever the running
 * total reaches a trigger threshold, with their counters stored through protobuf fields. Ticker
 * fires a single action; the two list tickers spread work over list items so that roughly the
 * whole list is visited once per trigger period.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ProtoBuf;

[ProtoContract]
public class Ticker
{
    [ProtoMember(1)]
    public float updateValue;
    [ProtoMember(2)]
    public float currentValue;

    public Ticker() { }
    public Ticker(float _updateHour)
    {
        updateValue = _updateHour;
    }

    public void Tick(float _triggerHour, Action _tickAction)
    {
        currentValue += updateValue;
        // Fires once per full threshold crossed and keeps the remainder, e.g. 0.4 plus 2.5 with
        // trigger 1 fires twice and leaves 0.9.
        while (currentValue >= _triggerHour)
        {
            currentValue -= _triggerHour;
            _tickAction?.Invoke();
        }
    }

    public void TickOnce(float _triggerHour, Action _tickAction)
    {
        currentValue += updateValue;
        if (currentValue >= _triggerHour)
        {
            // Unlike Tick, fires at most once per call and discards any surplus.
            currentValue = 0;
            _tickAction?.Invoke();
        }
    }

    public void Clear()
    {
        currentValue = 0;
    }
}

/// <summary>
/// 动态大小列表更新器
/// </summary>
[ProtoContract]
[Serializable]
public class DynamicListTicker
{
    [ProtoMember(1)]
    public float needUpdateCount;
    [ProtoMember(2)]
    public int lastCount;

    public void Tick<T>(List<T> _list, float _updateHour, float _triggerHour, Action<T> _tickAction) where T : class
    {
        // Items due scale with the average of the current and previous sizes, the average using
        // integer division; the fractional part carries into the next call.
        needUpdateCount += (_list.Count + lastCount) / 2 * _updateHour / _triggerHour;
        lastCount = _list.Count;
        int count = Mathf.FloorToInt(needUpdateCount);
        needUpdateCount -= count;
        for (int i = 0; i < count; i++)
        {
            if (_list.Count == 0)
                return;
            var item = _list[0];
            _tickAction.Invoke(item);
            if (_list.Count == 0)
                return;
            // The item rotates to the back only if the action left it at the front, so removing it
            // does not skip the next item.
            if (_list[0] == item)
            {
                _list.RemoveAt(0);
                _list.Add(item);
            }
        }
    }
}

/// <summary>
/// 固定大小列表更新器
/// </summary>
[ProtoContract]
[Serializable]
public class FixListTicker
{
    [ProtoMember(1)]
    public float needUpdateIndex;
    [ProtoMember(2)]
    public int lastUpdateIndex;

    public void Tick<T>(List<T> _list, float _updateHour, float _triggerHour, Action<T> _tickAction)
    {
        if (_list.Count == 0)
            return;
        needUpdateIndex += _list.Count * _updateHour / _triggerHour;
        var count = Mathf.FloorToInt(needUpdateIndex);
        while (lastUpdateIndex < count)
        {
            var i = lastUpdateIndex % _list.Count;
            _tickAction.Invoke(_list[i]);
            lastUpdateIndex++;
        }
        // Wraps both counters by list size while keeping their difference, e.g. with 5 items, 6.2
        // and 6 become 1.2 and 1.
        while (needUpdateIndex >= _list.Count)
        {
            lastUpdateIndex -= _list.Count;
            needUpdateIndex -= _list.Count;
        }
    }
}
