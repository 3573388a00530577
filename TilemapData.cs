/*
 * Serializable pairing of a tilemap layer with a Unity layer mask.
 */
using System;
using UnityEngine;

[Serializable]
public class TilemapData
{
    public TilemapLayer tilemapLayer;

    public LayerMask layerMask;
}
