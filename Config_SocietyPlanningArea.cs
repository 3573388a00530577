/*
 * Planning area config: grid size, special-purpose flags, replace level, weight bonuses, land
 * requirements and the building areas it contains at given offsets.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Society Planning Area")]
public class Config_SocietyPlanningArea : Config_Detail
{
    /// <summary>
    /// Bit flags can be combined, so Residence | Living equals 3; nearAreaWeightAdditionDatas uses
    /// these flags as keys.
    /// </summary>
    [Flags]
    public enum SpecialFlag : int
    {
        None = 0,
        Residence = 1 << 0,
        Living = 1 << 1,
        FarmLand = 1 << 2,
        Military = 1 << 3,
        Product = 1 << 4,
        Pasture = 1 << 5,
        Port = 1 << 6,
        CityWall = 1 << 7,
        Burial = 1 << 8,
    }

    [Flags]
    public enum ReplaceLevel : int
    {
        None = 0,
        Low = 1 << 0,
        Middle = 1 << 1,
        High = 1 << 2,
    }


    public Vector2Int size;

    /// <summary>
    /// Scales the grid size by Config_Level.I.gridSize, so size (2, 3) with a grid size of 2 gives
    /// (4, 6); if there is no level config, the raw size is returned.
    /// </summary>
    public Vector2 ActualSize
    {
        get
        {
            if (Config_Level.I == null)
                return (Vector2)this.size;
            return this.size * Config_Level.I.gridSize;
        }
    }

    public bool needToOccupyFirst = true;

    public SpecialFlag specialFlag = SpecialFlag.None;

    [ConfigEnum]
    public Config_SocietyPlanningAreaReplaceLevel replaceLevel;

    /// <summary>
    /// Weight bonus for each kind of neighboring area.
    /// </summary>
    public List<SerializableKeyValue<SpecialFlag, float>> nearAreaWeightAdditionDatas;

    public float cityWeightAddition = 0;

    public int abandonPlanningAreaHour;

    public bool landRequest;

    /// <summary>
    /// Tilemap layer that is checked when landRequest is true; minLandGridCount gives the minimum
    /// number of cells.
    /// </summary>
    public TilemapLayer landTilemapLayer;

    public int minLandGridCount;

    public bool needInland = false;

    public bool needNearOccupy = false;

    /// <summary>
    /// Each building area is keyed by its Vector2 position within the planning area.
    /// </summary>
    public List<SerializableKeyValue<Vector2, Config_BuildingArea>> buildingAreas;

    [HideInInspector]
    public bool connectRoadWithRangeArea = false;

    protected override string I2GroupName { get => "SocietyPlanningArea"; }
}
