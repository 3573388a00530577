/*
 * Extension methods on System.Random for Unity values: float and integer ranges, vectors,
 * probability checks, derived generators and circular offsets. Vector methods draw their
 * components in x, y, z order, so the call order fixes the sequence a seed yields.
 */
using System;
using UnityEngine;
using Random = System.Random;

public static class RandomExtend
{
    public static Vector2 NextVector2(this Random _r, Vector2 _origin, Vector2 _size)
    {
        return new Vector2(Range(_r, _origin.x, _origin.x + _size.x), Range(_r, _origin.y, _origin.y + _size.y));
    }
    public static Random NextRandom(this Random _r)
    {
        // One NextDouble sample, spread across the full int range, becomes the seed of the new
        // generator.
        return new Random(Mathf.RoundToInt(Mathf.Lerp(-2147483648, 2147483647, (float)_r.NextDouble())));
    }
    public static float Range(this Random _random, float _minValue, float _maxValue)
    {
        // NextDouble stays below 1, so results fall in [min, max); e.g. 0.5 between 2 and 6 gives
        // 4.
        return (float)_random.NextDouble() * (_maxValue - _minValue) + _minValue;
    }
    public static int Range(this Random _random, int _minValue, int _maxValue)
    {
        // The upper bound is exclusive.
        return _random.Next(_minValue, _maxValue);
    }

    public static Vector2Int Range(this Random _random, Vector2Int _minValue, Vector2Int _maxValue)
    {
        return new Vector2Int(Range(_random, _minValue.x, _maxValue.x), Range(_random, _minValue.y, _maxValue.y));
    }

    public static Vector3Int Range(this Random _random, Vector3Int _minValue, Vector3Int _maxValue)
    {
        return new Vector3Int(Range(_random, _minValue.x, _maxValue.x), Range(_random, _minValue.y, _maxValue.y), Range(_random, _minValue.z, _maxValue.z));
    }

    public static bool Random(this Random _random, float _prob)
    {
        // A probability of 0 never passes and 1 always passes.
        return (float)_random.NextDouble() < _prob;
    }

    public static Vector3 NextOffset(this Random _r, float _radius)
    {
        // Rotating the x unit vector by a random angle about z gives a point on a circle of that
        // radius in the XY plane.
        return Quaternion.Euler(0, 0, Range(_r, 0f, 360f)) * Vector3.right * _radius;
    }
}
