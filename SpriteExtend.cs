/*
 * Finds the bounding box of a sprite's visible pixels and returns it in world units. The box is
 * measured from the bottom-left corner of the sprite's rectangle in its texture; sprite.pivot is
 * not read.
 */
using UnityEngine;

public static class SpriteExtend
{
    
    /// <summary>
    /// convert sprite pos if textue.pivot is buttom center
    /// </summary>
    public static Rect GetNonTransparentRectWithPivotBottom(Sprite sprite, float alphaThreshold = 0f)
    {
        Texture2D tex = sprite.texture;
        Rect rect = sprite.rect;
        
        // 从原始精灵提取区域内的像素数据
        int texX = (int)rect.x;
        int texY = (int)rect.y;
        int texWidth = (int)rect.width;
        int texHeight = (int)rect.height;
        
        // GetPixels returns rows bottom to top, so y counts upward from the rect's bottom edge.
        // The texture must be readable.
        Color[] pixels = tex.GetPixels(texX, texY, texWidth, texHeight);
        
        // 处理像素以确定边界
        int minX = texWidth;
        int minY = texHeight;
        int maxX = 0;
        int maxY = 0;
        bool hasNonTransparentPixel = false;
        
        for (int y = 0; y < texHeight; y++)
        {
            for (int x = 0; x < texWidth; x++)
            {
                int index = y * texWidth + x;
                // Only alpha strictly above the threshold counts, so the default of 0 treats any
                // partly visible pixel as content.
                if (pixels[index].a > alphaThreshold)
                {
                    hasNonTransparentPixel = true;
                    if (x < minX) minX = x;
                    if (x > maxX) maxX = x;
                    if (y < minY) minY = y;
                    if (y > maxY) maxY = y;
                }
            }
        }
        
        // 如果没有找到非透明像素，返回一个空的矩形（转换为世界单位）
        if (!hasNonTransparentPixel)
        {
            return new Rect(0, 0, 0, 0);
        }
        
        // 调整坐标以考虑底部为Y=0的情况
        
        // 计算相对于底部的Y坐标
        float adjustedY = (minY) / sprite.pixelsPerUnit;
        
        // 创建新的矩形，将X,Y偏移回原始sprite的坐标系
        Rect nonTransparentRect = new Rect(
            minX / sprite.pixelsPerUnit,
            adjustedY,
            (maxX - minX + 1) / sprite.pixelsPerUnit,
            (maxY - minY + 1) / sprite.pixelsPerUnit
        );
        
        // Example: at 100 pixels per unit, visible pixels in columns 10 to 29 and rows 0 to 49
        // give Rect(0.1, 0, 0.2, 0.5).
        return nonTransparentRect;
    }
}
