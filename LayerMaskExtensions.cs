/*
 * Lists the named layers, and sets or clears one layer bit in an int mask.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LayerMaskExtensions
{
    public static List<string> GetAllLayers()
    {
        var _result = new List<string>();
        for (int _i = 0; _i < 32; _i++)
        {
            var _name = LayerMask.LayerToName(_i);
            // Unnamed slots are skipped, so list positions don't match layer numbers.
            if (_name.Length > 0)
            {
                _result.Add(_name);
            }
        }

        return _result;
    }

    public static int Add(this int _this, int _layer)
    {
        // The int is passed by value, so callers must use the return value: 0.Add(3) gives 8.
        _this |= 1 << _layer;
        return _this;
    }

    public static int Remove(this int _this, int _layer)
    {
        _this &= ~(1 << _layer);
        return _this;
    }
}
