/*
 * Configures a map resource node asset: the biome it grows in, how it spawns, its health and
 * armor, and which resources it yields. Description lists the grow biome and the produced
 * resources, each as a placeholder section that starts on a new line. The position helpers treat
 * size as a half-extent around a center cell and return the full square, its interior, or its
 * border ring. CheckBiome walks the full square and requires every cell to exist and to lie in
 * growBiome or in crossBiomes.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/ResourceNode")]
public class Config_ResourceNode : Config_Detail
{
    public Config_Biome growBiome;
    public List<Config_Biome> crossBiomes;
    public List<Sprite> sprites;
    public float needNutrition = 5f;  // 所需的基础营养度，营养度大于该值才可以长出资源
    public int nutritionEffectRange = 5;  // 营养度会影响的范围
    public int weight = 1; // 生成地块时的权重
    public float spawnRatio = 0.01f;
    public int spawnCount = 1;
    public byte spawnBlockLevel = 1;
    public Vector2Int blockSize = Vector2Int.one;
    public float armor = 1;
    public bool isNutritionGrow; // 是否能被营养度影响产量
    public bool isRandomSpawn; // 是否随机出现
    public GameModules.SoundModule.SoundEffectConfig selectSound;
    public GameModules.SoundModule.SoundEffectConfig hitSound;
    public bool isObstacle = false;
    /// <summary>
    /// Half-extent around the center: size (2,1) covers a 5 by 3 block.
    /// </summary>
    public Vector2Int size;

    public int health;
    public ResourceNodeType resourceNodeType;
    public BodySizeType bodySizeType;
    public UnitFlag unitFlag;
    public UnitFlag_2 unitFlag_2;
    
    public List<SerializableKeyValue<Config_Resource, int>> resources;

    public float biomeReinforcetValueMultiply;
    public Rect textureRect;

    public override LocalizeText Description
    {
        get
        {
            int index = 0;
            var des = new LocalizeText();
            if (growBiome != null)
            {
                var growBiomeText = Config_LocalizedText.I.uiResourceNodeDes.Text;
                growBiomeText.AddSubText("0", growBiome.DisplayName);
                // Each section is prefixed with a newline, so non-empty content begins with one.
                des.content += "\n{" + index + "}";
                des.AddSubText(index.ToString(), growBiomeText);
                index++;
            }
            if (resources.Count > 0)
            {
                var uiCanProduce = Config_LocalizedText.I.uiCanProduce.Text;
                var uiResources = new LocalizeText();
                // Produced resource names are joined with the delimiter and bound to keys 0
                // through Count-1, then inserted into the "can produce" text.
                for (int i = 0; i < resources.Count; i++)
                {
                    uiResources.content += "{" + i + "}";
                    if (i < resources.Count - 1)
                    {
                        uiResources.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                    uiResources.AddSubText(i.ToString(), resources[i].key.DisplayName);
                }
                uiCanProduce.AddSubText("0", uiResources);
                des.content += "\n{" + index + "}";
                des.AddSubText(index.ToString(), uiCanProduce);
                index++;
            }
            return des;
        }
    }

    public List<Vector2Int> GetAllPoses(Vector2Int pos)
    {
        // Side length is twice the half-extent plus one: size (1,1) gives 9 positions, filled
        // column by column with x in the outer loop.
        int width = size.x * 2 + 1;
        int height = size.y * 2 + 1;
        var poses = new List<Vector2Int>(width * height);
        int minX = pos.x - size.x;
        int minY = pos.y - size.y;
        int maxX = pos.x + size.x;
        int maxY = pos.y + size.y;
        for (int i = minX; i <= maxX; i++)
        {
            for (int j = minY; j <= maxY; j++)
            {
                poses.Add(new Vector2Int(i, j));
            }
        }
        return poses;
    }

    public List<Vector2Int> GetInnerPoses(Vector2Int _pos)
    {
        List<Vector2Int> poses = new List<Vector2Int>();
        // Excludes the outermost ring: size (2,2) gives offsets from -1 to 1, which is 9 cells,
        // and a zero half-extent on either axis gives an empty list.
        for (int i = -size.x + 1; i <= size.x - 1; i++)
        {
            for (int j = -size.y + 1; j <= size.y - 1; j++)
            {
                Vector2Int target = _pos + new Vector2Int(i, j);
                poses.Add(target);
            }
        }
        return poses;
    }

    public List<Vector2Int> GetOutlinePoses(Vector2Int _pos)
    {
        List<Vector2Int> poses = new List<Vector2Int>();
        // The first loop adds the bottom and top rows; the second adds the left and right columns
        // over the full height.
        for (int i = -size.x; i <= size.x; i++)
        {
            poses.Add(_pos + new Vector2Int(i, -size.y));
            poses.Add(_pos + new Vector2Int(i, size.y));
        }
        for (int j = -size.y; j <= size.y; j++)
        {
            poses.Add(_pos + new Vector2Int(-size.x, j));
            poses.Add(_pos + new Vector2Int(size.x, j));
        }
        return poses;
    }

    public bool CheckBiome(Vector2Int _pos)
    {
        var poses = GetAllPoses(_pos);
        foreach (var pos in poses)
        {
            // A position with no map point, such as one off the map, fails the check at once.
            MapPoint mapPoint = Map.I.GetMapPoint(pos);
            if (mapPoint == null)
            {
                return false;
            }
            if (!crossBiomes.Contains(mapPoint.biome) && mapPoint.biome != growBiome)
            {
                return false;
            }
        }
        return true;
    }

    public void Upgrade()
    {
    }

    public void SetTexture()
    {
    }

    protected override string I2GroupName
    {
        get
        {
            return "ResourceNode";
        }
    }
}
