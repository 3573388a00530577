/*
 * Returns the name of every sorting layer, in the order SortingLayer.layers gives.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class SortingLayerExtensions
{
    public static List<string> GetSortingLayerNames()
    {
        return SortingLayer.layers.Select(_layer => _layer.name).ToList();
    }
}
