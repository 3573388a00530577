/*
 * Sequence helpers for random or weighted ordering and picking, scoring, comparing, removing,
 * averaging and multiplying. Every random helper takes a caller-supplied System.Random, so a
 * seeded instance repeats its results. Several helpers enumerate their source more than once, so a
 * lazy sequence must yield the same items each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class IEnumerableExtend
{
    public static List<T> GetNewShuffleList<T>(this IEnumerable<T> _list, System.Random _random)
    {
        // ToList makes a copy, so the caller's sequence keeps its order and only the copy is
        // shuffled.
        var _oldList = _list.ToList();
        _oldList.Shuffle(_random);
        return _oldList;
    }
    
    
    
    public static List<T> Shuffle<T>(this List<T> _list, System.Random _random)
    {
        // Shuffles in place, Fisher–Yates style: position i swaps with a randomly chosen index
        // from i onward. The same list is returned for chaining.
        for (int _i = 0; _i < _list.Count - 1; _i++)
        {
            var _randomIndex = _i + _random.Range(0, _list.Count - _i);
            var _temp = _list[_randomIndex];
            _list[_randomIndex] = _list[_i];
            _list[_i] = _temp;
        }

        return _list;
    }

    /// <summary>
    /// 使用指数事件抽样（Exponential Race Sampling）的加权随机排序。
    /// </summary>
    public static List<T> WeightedShuffle<T>(this IEnumerable<T> _list, Func<T, float> _getWeight, System.Random _random)
    {
        var _sortedWeight = _list
            .Select(x => 
            {
                // 生成均匀分布随机数 [0,1)
                double v = _random.NextDouble();
                // 钳制到 (ε, 1-ε) 避免极端 log
                const double eps = 1e-10;
                if (v < eps) v = eps;
                else if (v > 1 - eps) v = 1 - eps;

                // 计算指数第二型 Gumbel(0,1) = -ln( -ln U )
                double g = -Math.Log(-Math.Log(v));

                // key = ln w + Gumbel
                double key = Math.Log(_getWeight(x)) + g;

                // Sorting by descending key puts each item first with probability proportional to
                // its weight. A weight of 0 gives a key of negative infinity, so that item sorts
                // last.
                return (x, priority: key);
            })
            .OrderByDescending(p => p.priority)
            .Select(p => p.x)
            .ToList();

        return _sortedWeight;
    }

    public static T Random<T>(this IEnumerable<T> _list, System.Random _random)
    {
        // Count() and ElementAt may walk the sequence up to three times. An empty sequence logs a
        // warning and returns default.
        if (_list.Count() <= 0)
        {
            Debug.LogWarning("列表为空");
            return default;
        }
        
        return _list.ElementAt(_random.Range(0, _list.Count()));
    }
    

    public static T Choose<T>(this IEnumerable<T> _list, Func<T, float> _getWeight, System.Random _random)
    {
        float _totalWeight = 0f;
        foreach (var _item in _list)
        {
            float _weight = _getWeight(_item);
            if (_weight > 0) _totalWeight += _weight;
        }

        // Weights of zero or below are ignored in both passes. If no weight is positive, the
        // result is default.
        if (_totalWeight <= 0f) return default;

        float _choice = (float)_random.NextDouble() * _totalWeight;
        float _currentWeight = 0f;
        
        foreach (var _item in _list)
        {
            float _weight = _getWeight(_item);
            if (_weight <= 0) continue;
            _currentWeight += _weight;
            // Example: weights 1, 0 and 3 give a total of 4. A choice of 2.0 passes the first item
            // (running 1), skips the zero, and returns the third (running 4).
            if (_currentWeight >= _choice) return _item;
        }

        return default;
    }
    
    public static (T,float) MaxOf<T>(this IEnumerable<T> _list, Func<T, float> _getScoreFunc, bool _frontPriority = true)
    {
        float _max = float.MinValue;
        T _item = _list.FirstOrDefault();
        
        foreach (var _a in _list) 
        {
            float _current = _getScoreFunc(_a);
            // With _frontPriority, the strict comparison keeps the first of tied scores; otherwise
            // >= keeps the last. Scores 3, 5, 5 pick the second or the third item. An empty list
            // returns default with float.MinValue.
            if (_frontPriority && _current > _max || !_frontPriority && _current >= _max)
            {
                _max = _current;
                _item = _a;
            }
        }

        return (_item, _max);
    }
    
    public static (T,float) MinOf<T>(this IEnumerable<T> _list, Func<T, float> _getScoreFunc, bool _frontPriority = true)
    {
        // Scores are negated so the max search finds the minimum, with the same tie rule, and the
        // returned score is negated back.
        var (_max, _min) = MaxOf(_list, a => -_getScoreFunc(a),_frontPriority);
        return (_max, -_min);
    }
    
    /// <summary>
    /// 比较两个列表是否存在相同对象
    /// </summary>
    public static bool CompareItems<T>(this IEnumerable<T> _list, IEnumerable<T> _targetList)
    {
        if (_list.Count() != _targetList.Count())
        {
            return false;
        }
        else
        {
            // Both lists are sorted by hash code and then compared pairwise with Equals. The check
            // therefore ignores order but still counts duplicates.
            var _originList = _list.OrderBy(a => a.GetHashCode()).ToList();
            var _targetListOrder = _targetList.OrderBy(a => a.GetHashCode()).ToList();

            for (int _i = 0; _i < _originList.Count(); _i++)
            {
                if (!_originList[_i].Equals(_targetListOrder[_i]))
                {
                    return false;
                }
            }
        }

        return true;
    }
    
    public static void ForEach<T>(this ICollection<T> _list, Func<T, bool> _action)
    {
        // Items for which _action returns true are gathered first and removed after the loop,
        // because removing inside foreach would break the enumerator.
        var _removeList = new List<T>();
        foreach (var _a in _list) 
        {
            if (_action(_a))
            {
                _removeList.Add(_a);
            }
        }
        
        foreach (var _a in _removeList)
        {
            _list.Remove(_a);
        }
    }
    
    public static Vector2Int Center<T>(this IEnumerable<T> _list, Func<T, Vector2Int> _getPosFunc)
    {
        Vector2Int _center = Vector2Int.zero;
        int _count = _list.Count();

        if (_count == 0)
        {
            return _center;
        }
        
        foreach (var _item in _list)
        {
            var _pos = _getPosFunc(_item);
            _center += _pos;
        }

        // Integer division truncates each component: (1,0) and (2,1) give (3,1)/2 = (1,0).
        return _center / _count;
    }
    public static Vector3 Center<T>(this IEnumerable<T> _list, Func<T, Vector3> _getPosFunc)
    {
        Vector3 _center = Vector3.zero;
        foreach (var _a in _list) 
        {
            var _pos = _getPosFunc(_a);
            _center += _pos;
        }
        return _center / _list.Count();
    }

    public static float Multiply<T>(this IEnumerable<T> _list, Func<T, float> _getValue)
    {
        float _multi = 1;
        
        foreach (var _a in _list) 
        {
            _multi *= _getValue(_a);
        }

        return _multi;
    }

    public static T GetMiddle<T>(this List<T> _list)
    {
        if (_list == null || _list.Count == 0)
        {
            return default;    
        }
            
        // For an even count this picks the upper middle: 4 items give index 2.
        return _list[_list.Count / 2];
    }
	
}
