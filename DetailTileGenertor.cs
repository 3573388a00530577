/*
 * Inspector data for generating detail tiles: source textures paired with rule tiles, plus border
 * and shadow settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class DetailTileGenertor : MonoBehaviour
{
    public List<DetailTileData> detailTileDatas;

    /// <summary>
    /// Total border width: two border settings with shadowThickness 3 give 5.
    /// </summary>
    public int Border => borderSettings.Count + shadowThickness;

    public int shadowThickness = 3;
    public float bottomBlackRatio = 0.18f;

    public List<TileBorderSetting> borderSettings = new List<TileBorderSetting>();
}

[Serializable]
public class DetailTileData
{
    public Texture2D texture;
    public RuleTile ruleTile;
    /// <summary>
    /// Unity does not serialize delegates, so this callback must be set at runtime;
    /// CreateSingleSideTiles does nothing while it is null.
    /// </summary>
    public Action onButton;

    public void CreateSingleSideTiles()
    {
        onButton?.Invoke();
    }
}

[Serializable]
public class TileBorderSetting
{
    public int thickness;

    /// <summary>
    /// 从边界开始向内收缩指定像素, 相当于向外扩展, 像素不会被裁剪,从而确保不会把细节裁掉
    /// </summary>
    public int shrinkPixel;
}
