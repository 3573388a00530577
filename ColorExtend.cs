/*
 * Seeds System.Random with the int and takes three 0–1 draws as red, green and blue, keeping the
 * given alpha.
 */
using System;
using UnityEngine;

public static class ColorExtend
{
    public static Color GetColorFromHashCode(this int _hashCode, float _alpha = 1f)
    {
        var random = new System.Random(_hashCode);
        var r = random.Range(0f, 1f);
        var g = random.Range(0f, 1f);
        var b = random.Range(0f, 1f);
        return new Color(r, g, b, _alpha);
    }
}
