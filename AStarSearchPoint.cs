/*
 * Search node holding a cell, its cost, score and previous node; GetPath recurses back to the
 * first node, so cells come out start-first.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class AStarSearchPoint
{
    public float Cost => cost;
    public float Score => score;

    public Vector2Int pos;

    public AStarSearchPoint lastPos;

    public float cost;

    public float score;

    public void GetPath(List<Vector2Int> _resultPath)
    {
        if (lastPos != null) lastPos.GetPath(_resultPath);
        _resultPath.Add(pos);
    }
}
