/*
 * Multiplies several animation curves into one factor, each curve sampled at its own input. Curve
 * i reads input i, a missing curve counts as 1, and an empty list yields 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


[System.Serializable]
public class AnimationCurveMultiply
{
    public List<AnimationCurveData> curveDatas;

    /// <summary>
    /// This is an editor check that uses each entry's unserialized testValue as that curve's input.
    /// </summary>
    public float TestResult => Evaluate(curveDatas.Select(a => a.testValue).ToArray());
    
    public float Evaluate(params float[] _poses)
    {
        var _multiply = 1f;
        for (int _i = 0; _i < curveDatas.Count; _i++)
        {
            _multiply *= curveDatas[_i].curve?.Evaluate(_poses[_i]) ?? 1;
        }
        
        return _multiply;
    }
}

[System.Serializable]
public class AnimationCurveData
{
    public string name;
    public AnimationCurve curve;
    [System.NonSerialized]
    public float testValue;
}
