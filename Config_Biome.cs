/*
 * Describes one biome: its tiles, colour, tilemap layer, movement cost, flags, and the altitude,
 * temperature, fertility and road-value ranges it covers. RefreshGeneralColor copies the colour
 * from the detail tile when one is set. It then rebuilds settings as a single entry built from
 * those four ranges.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(menuName = "Config/Tile")]
public class Config_Biome : Config_Detail
{
    public const int EXACT_PRECISION = 12 * 12;
    public const int ROUGH_PRECISION = 6 * 3;
    /// <summary>
    /// 144 / 18 = 8, so each rough step spans 8 exact steps.
    /// </summary>
    public const int ROUGH_TO_EXACT = EXACT_PRECISION / ROUGH_PRECISION;

    public int index;
    public TileBase detailTile;
    public TileBase detailBorderTile;
    public Color generalColor;
    public TilemapLayer tilemapLayer;

    //营养
    public Vector2 nutritionRange;
    //建筑数量
    public float buildingCount;
    //高度
    public int height;
    public int sortingOrder;

    public int moveCost;

    public BiomeFlag biomeFlag;

    public Vector2Int altitude;
    public Vector2Int temperature;
    public Vector2Int fertility;
    public Vector2Int roadValue;

    public List<BiomeSetting> settings;
    
    void RefreshGeneralColor()
    {
        if (detailTile != null)
        {
            generalColor = detailTile.GetGeneralColor();
        }
        // Replaces the whole list even when detailTile is null, dropping any entries already in
        // settings.
        settings = new List<BiomeSetting>() 
        { new BiomeSetting()
            { altitude = altitude
            , temperature = temperature
            , fertility = fertility
            , roadValue = roadValue } };
    }

    protected override string I2GroupName => "Biome";

    [System.Serializable]
    public class BiomeSetting
    {
        public Vector2Int altitude;
        public Vector2Int temperature;
        public Vector2Int fertility;
        public Vector2Int roadValue;
    }
}
