/*
 * Tilemap helpers that visit each occupied cell and estimate a tile's or sprite's average color
 * from its visible pixels.
 */
using System;
using UnityEngine;
using UnityEngine.Tilemaps;

public static class TilemapExtend
{
    /// <summary>
    /// tilemap有边界范围 减少循环次数
    /// </summary>
    public static void ForEach(this Tilemap _tilemap, Action<Vector2Int, TileBase> _action)
    {
        // The bounds are half-open, so xMax and yMax are excluded. Cells are visited at z 0, and
        // empty ones are skipped.
        for (int _x = _tilemap.cellBounds.xMin; _x < _tilemap.cellBounds.xMax; _x++)
        {
            for (int _y = _tilemap.cellBounds.yMin; _y < _tilemap.cellBounds.yMax; _y++)
            {
                Vector2Int _gridPos = new Vector2Int(_x, _y);
                var _tile = _tilemap.GetTile((Vector3Int)_gridPos);
                if (_tile != null)
                {
                    _action?.Invoke(_gridPos, _tile);
                }
            }
        }
    }


    public static Color GetGeneralColor(this TileBase _tile)
    {
        if (_tile == null)
        {
            return Color.clear;
        }

        // Only a RuleTile yields a color, read from its default sprite; any other tile gives
        // Color.clear.
        if (!(_tile is RuleTile _ruleTile))
        {
            return Color.clear;
        }
        var _sprite = _ruleTile.m_DefaultSprite;
        return _sprite.GetGeneralColor();
    }

    public static Color GetGeneralColor(this Sprite _sprite)
    {
        // 获取 Sprite 的区域矩形
        Rect rect = _sprite.textureRect;

        // 累加 RGBA 值
        Vector4 total = Vector4.zero;
        int pixelCount = 0;

        for (int x = 0; x < rect.width; x++)
        {
            for (int y = 0; y < rect.height; y++)
            {
                int px = Mathf.RoundToInt(rect.x + x);
                int py = Mathf.RoundToInt(rect.y + y);

                Color pixel = _sprite.texture.GetPixel(px, py);
                // Fully transparent pixels are left out so they don't pull the mean toward zero.
                // For example, (1,0,0,1) and (0,0,1,0.5) average to (0.5,0,0.5,0.75).
                if (pixel.a > 0)
                {
                    total += new Vector4(pixel.r, pixel.g, pixel.b, pixel.a);
                    pixelCount++;
                }
            }
        }

        var _mean = total / pixelCount;
            
        return new Color(_mean.x, _mean.y, _mean.z, _mean.w);
    }
}
