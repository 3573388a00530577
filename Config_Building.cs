/*
 * Defines ScriptableObject config assets for buildings and several other kinds of game data. A
 * building config can point to a lower level through baseBuilding, and most layout and flag
 * getters (size, borders, wall and light settings, building area) read from BaseConfig, the root
 * of that chain, so every upgrade level shares one footprint. Footprint helpers turn a pivot cell
 * into lists of inside, border and whole-area positions, and CanWildBuildInPos combines the
 * society checks, map-grid ownership and Config_BuildingArea.CheckBiome to decide placement.
 * Description assembles a LocalizeText template of numbered placeholders filled by sub-texts.
 * Config_CityStateName and Config_DayTime build localization term keys from a group name, the
 * asset name and a field name.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
[CreateAssetMenu(menuName = "Config/Building")]
public class Config_Building : Config_Detail
{
    [BoxGroup("基础设置")]
    public int order;
    public int index;
    [BoxGroup("基础设置")]
    public bool isHideInUI;
    [BoxGroup("基础设置")]
    public bool isBaseBuilding;
    [BoxGroup("基础设置")]
    public bool isTechLock;
    [BoxGroup("基础设置")]
    [ConfigSelector(nameof(isBaseBuilding), false)] public Config_Building baseBuilding;
    [ReadOnly]
    public Config_Building nextBuilding;
    [BoxGroup("基础设置")]
    public bool canBuildFromAir;
    [BoxGroup("基础设置")]
    public bool societyRequest;
    [ShowIf("societyRequest")] public SocietySelector societySelector;
    /// <summary>
    /// Only read through BaseConfig, so on an upgraded level this value is ignored unless the level
    /// is itself a base building or has no baseBuilding.
    /// </summary>
    [BoxGroup("基础设置")]
    public Vector2Int size;
    [BoxGroup("基础设置")]
    [ConfigSelector(nameof(isBaseBuilding), true)] public Config_BuildingArea buildingArea;
    [TableListAttribute(AlwaysExpanded = true, DrawScrollView = false, ShowIndexLabels = false)]
    [BoxGroup("基础设置")]
    public List<SocietyAbility> societyAbilities;
    [TableListAttribute(AlwaysExpanded = true, DrawScrollView = false, ShowIndexLabels = false)]
    [BoxGroup("表现设置")]
    public List<Config_Feature> features;
    /// <summary>
    /// The four border values give how many cells around the footprint belong to the building's
    /// outer area; the outside-corner helpers, GetAllGrids and the side/top/bottom/all position
    /// lists read them from BaseConfig.
    /// </summary>
    [BoxGroup("QuickSetting")]
    [HideIf(nameof(isWall))]
    public int topBorder = 1;
    [BoxGroup("QuickSetting")]
    [HideIf(nameof(isWall))]
    public int bottomBorder = 1;
    [BoxGroup("QuickSetting")]
    [HideIf(nameof(isWall))]
    public int rightBorder = 1;
    [BoxGroup("QuickSetting")]
    [HideIf(nameof(isWall))]
    public int leftBorder = 1;
    [BoxGroup("QuickSetting")]
    [HideIf(nameof(isWall))]
    public int height = 3;
    public BuildingSurroundType surroundType;
    public SerializableFunctionalBuildingType functionalBuildingType;
    public Vector2Int doorOffset;
    public UnitFlag unitFlag;
    public UnitFlag_2 unitFlag_2;
    public bool isOccupied;
    public bool isWall;
    public bool isWallDoor;
    public bool isNeutral;
    public bool isOpenAir;
    public bool isRequestSpaceBuilding;
    public bool autoBridge;
    public bool isPort;
    public bool isAttackTarget;
    /// <summary>
    /// GetBuildResources skips entries whose key is null, while Description lists every entry by
    /// its key's display name.
    /// </summary>
    public List<SerializableKeyValue<Config_Resource, int>> buildResources;
    public int buildTimeCost;
    public int health;
    public float biomeReinforcetValueMultiply;
    public byte spawnBlockLevel = 1;
    public float armor = 1f;
    public bool isNatureSpawn;
    public float spawnRatio;
    public int spawnCount = 1;
    public bool havePreset;
    public int presetCount = 1;
    public int humanCountAddition;
    public float autoCraftSpeed;
    public List<OccupationSeat> occupationSeats;
    public List<Config_Recipe> recipes;
    /// <summary>
    /// Read only by GetBuildOrder, which multiplies market price ratios for the unlocked recipes in
    /// this list.
    /// </summary>
    public List<Config_Recipe> totalRecipes;
    public List<Config_Ship> craftShips;
    public int maxShipCount;
    [ShowIf(nameof(isEntertainment))] public int entertainmentMaxCount = 6;
    [ShowIf(nameof(isEntertainment))] public int entertainmentCoolDownHour = 6;
    public bool isEntertainment;
    public UnitChecker entertainmentChecker;
    public bool requestFaith;
    [ConfigEnum] public Config_PersonalBehavior entertainmentBehavior;
    public bool isGathering;
    [ConfigEnum] public Config_Gathering gathering;
    [ShowIf(nameof(isGathering))] public int gatheringHoldInterval = 96;
    public bool isRestBuilding;
    public int restCost;
    public ValueModifier restHealHealthModifier;
    public List<Sprite> sprites;
    public int bottomPixel;
    public float renderRotation;
    public Vector3 renderOffset;
    public Rect textureRect;
    public GameModules.SoundModule.SoundEffectConfig buildSound;
    public GameModules.SoundModule.SoundEffectConfig hitSound;
    public bool withLight = true;
    public float lightIntensity = 12;
    public Vector3 lightOffset = new Vector3(0, 0, 0);
    public bool withGetFaithPointModifier;
    public ValueModifier getFaithPointModifier;
    public BuildingSpecialFlag specialFlag;
    [HideInInspector]
    public SerializableMatrix<bool> blockMatrix;

    /// <summary>
    /// Builds a template whose content holds "{n}" placeholders, registering each one as a sub-text
    /// under the same number string; index only counts up, so each placeholder is unique. Example
    /// with two resources: "{0}" for the base description, then "\n{1}：" for the label, then
    /// "{2}x5", the comma text, and "{3}x2".
    /// </summary>
    public override LocalizeText Description
    {
        get
        {
            var result = new LocalizeText();
            var index = 0;
            result.content = "{" + index + "}";
            result.AddSubText(index.ToString(), base.Description);
            index++;
            if (buildResources.Count > 0)
            {
                result.content += "\n{" + index + "}：";
                result.AddSubText(index.ToString(), Config_LocalizedText.I.uiBuildingNeedResources.Text);
                index++;
                for (var i = 0; i < buildResources.Count; i++)
                {
                    result.content += "{" + index + "}x" + buildResources[i].value;
                    if (i < buildResources.Count - 1)
                    {
                        result.content += Config_LocalizedText.I.uiComma.Text.Text;
                    }
                    result.AddSubText(index.ToString(), buildResources[i].key.DisplayName);
                    index++;
                }
            }
            // Recipes are split by isCraft into a produce group and a decompose group; each
            // non-empty group appends its own clause below.
            var produceRecipes = recipes.FindAll(a => a.isCraft);
            var disassembleRecipes = recipes.FindAll(a => !a.isCraft);
            // One newline separates the resource line from the capability clauses, added only if
            // at least one clause will follow.
            if (occupationSeats.Count > 0 || produceRecipes.Count > 0 || disassembleRecipes.Count > 0)
            {
                result.content += "\n";
            }
            if (occupationSeats.Count > 0)
            {
                var temp = Config_LocalizedText.I.uiCanProvide.Text;
                // The inner list is a separate LocalizeText, so its placeholders restart at "{0}"
                // and cannot clash with the outer numbering.
                var tempContentList = new LocalizeText();
                for (var i = 0; i < occupationSeats.Count; i++)
                {
                    tempContentList.content += "{" + i + "}";
                    if (i < occupationSeats.Count - 1)
                    {
                        tempContentList.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                    tempContentList.AddSubText(i.ToString(), occupationSeats[i].config.DisplayName);
                }
                // The whole seat list is attached to the localized template under the key "0".
                temp.AddSubText("0", tempContentList);
                result.content += "{" + index + "}";
                result.AddSubText(index.ToString(), temp);
                index++;
            }
            if (produceRecipes.Count > 0)
            {
                var temp = Config_LocalizedText.I.uiCanProduce.Text;
                var tempContentList = new LocalizeText();
                for (var i = 0; i < produceRecipes.Count; i++)
                {
                    tempContentList.content += "{" + i + "}";
                    if (i < produceRecipes.Count - 1)
                    {
                        tempContentList.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                    tempContentList.AddSubText(i.ToString(), produceRecipes[i].TargetName);
                }
                temp.AddSubText("0", tempContentList);
                // Unlike the seats clause, the produce and decompose clauses are each preceded by
                // the comma text.
                result.content += Config_LocalizedText.I.uiComma.Text.Text + "{" + index + "}";
                result.AddSubText(index.ToString(), temp);
                index++;
            }
            if (disassembleRecipes.Count > 0)
            {
                var temp = Config_LocalizedText.I.uiCanDecompose.Text;
                var tempContentList = new LocalizeText();
                for (var i = 0; i < disassembleRecipes.Count; i++)
                {
                    tempContentList.content += "{" + i + "}";
                    if (i < disassembleRecipes.Count - 1)
                    {
                        tempContentList.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
                    }
                    tempContentList.AddSubText(i.ToString(), disassembleRecipes[i].TargetName);
                }
                temp.AddSubText("0", tempContentList);
                result.content += Config_LocalizedText.I.uiComma.Text.Text + "{" + index + "}";
                result.AddSubText(index.ToString(), temp);
                index++;
            }
            return result;
        }
    }

    public Sprite Sprite
    {
        get
        {
            // First throws when sprites is empty, so any config read through this property needs
            // at least one sprite.
            return sprites.First();
        }
    }

    /// <summary>
    /// 建造资源
    /// </summary>
    public List<SerializableKeyValue<Config_Resource, int>> GetBuildResources(Society _society)
    {
        // Starts from a new ValueModifier and, when a society is given, adds that society's
        // buildingResourceCost modifier; each amount then goes through Modify.
        var multiplyValues = new ValueModifier();
        if (_society != null)
        {
            multiplyValues += _society.societyLinker.buildingResourceCost;
        }
        // Returns a new list of new key-value pairs, so callers can change the result without
        // editing the asset's buildResources.
        return buildResources.Where(a => a.key != null).Select(a => new SerializableKeyValue<Config_Resource, int>(a.key, multiplyValues.Modify(a.value))).ToList();
    }
    /// <summary>
    /// 维护成本
    /// </summary>
    public List<SerializableKeyValue<Config_Resource, int>> GetUpkeepCostResources(Society _society)
    {
        // Upkeep is the society-adjusted build cost scaled by Config_Level's
        // buildingUpkeepCostRatio and floored, and zero amounts are dropped. Example with ratio
        // 0.1: a cost of 25 gives 2, while a cost of 7 gives 0.7, floors to 0 and disappears.
        return GetBuildResources(_society).Select(a => new SerializableKeyValue<Config_Resource, int>(a.key, Mathf.FloorToInt(a.value * Config_Level.I.buildingUpkeepCostRatio))).Where(a => a.value > 0).ToList();
    }
    public bool CanBuildFromAir
    {
        get
        {
            // Base buildings can always be placed from nothing; other levels only when
            // canBuildFromAir is set.
            return isBaseBuilding || canBuildFromAir;
        }
    }
    public float GetBuildOrder(Society _society)
    {
        // The result is the product, starting at 1, of the market priceRatio for each result of
        // each unlocked recipe in totalRecipes. Example: results with ratios 1.5 and 0.8 give 1.2.
        // A result key that repeats is multiplied in again. _society is dereferenced for every
        // result, so it must be non-null whenever a recipe passes IsUnlock.
        float baseTechOrder = 1;
        foreach (var recipe in totalRecipes.Where(a => a.IsUnlock(_society)))
        {
            for (int i = 0; i < recipe.results.Count; i++)
            {
                var result = recipe.results[i];
                baseTechOrder *= _society.resourceMarkets[result.key.index].priceRatio;
            }
        }
        return baseTechOrder;
    }
    public int MinUpgradeLevel
    {
        get
        {
            // Counts the steps down baseBuilding until reaching a level that CanBuildFromAir.
            // Example: C built on B built on base A, with B not buildable from air, gives 2. The
            // chain must reach such a level; otherwise the walk reaches null and throws.
            int upgradeLevel = 0;
            var curBuilding = this;
            while (!curBuilding.CanBuildFromAir)
            {
                curBuilding = curBuilding.baseBuilding;
                upgradeLevel++;
            }
            return upgradeLevel;
        }
    }
    public int MaxUpgradeLevel
    {
        get
        {
            // Counts every config in the chain including this one, following baseBuilding even
            // past a level marked isBaseBuilding, unlike BaseConfig. A lone base building gives 1
            // here but 0 for MinUpgradeLevel.
            int upgradeLevel = 0;
            var curBuilding = this;
            while (curBuilding != null)
            {
                curBuilding = curBuilding.baseBuilding;
                upgradeLevel++;
            }
            return upgradeLevel;
        }
    }
    public bool HavePreset
    {
        get
        {
            return havePreset;
        }
    }
    public int PresetCount
    {
        get
        {
            // Without a preset, both PresetCount and HumanCountAddition report 0 regardless of
            // their serialized values.
            if (!HavePreset)
            {
                return 0;
            }
            return presetCount;
        }
    }
    public int HumanCountAddition
    {
        get
        {
            if (!HavePreset)
            {
                return 0;
            }
            return humanCountAddition;
        }
    }
    public Vector2Int Size
    {
        get
        {
            return BaseConfig.size;
        }
    }
    public Config_BuildingArea BuildingArea
    {
        get
        {
            return BaseConfig.buildingArea;
        }
    }
    public Vector2Int BlockSize
    {
        get
        {
            // Half the footprint, rounded up, plus one on each axis. Example: size (5,3) gives
            // (2.5,1.5), ceiling (3,2), result (4,3).
            return Vector2Int.CeilToInt((Vector2)Size / 2) + Vector2Int.one;
        }
    }
    public int TopBorder
    {
        get
        {
            return BaseConfig.topBorder;
        }
    }
    public int BottomBorder
    {
        get
        {
            return BaseConfig.bottomBorder;
        }
    }
    public int LeftBorder
    {
        get
        {
            return BaseConfig.leftBorder;
        }
    }
    public int RightBorder
    {
        get
        {
            return BaseConfig.rightBorder;
        }
    }
    public BuildingSurroundType SurroundType
    {
        get
        {
            return BaseConfig.surroundType;
        }
    }
    public bool IsOccupied
    {
        get
        {
            return BaseConfig.isOccupied;
        }
    }
    public bool IsNeutral
    {
        get
        {
            return BaseConfig.isNeutral;
        }
    }
    public bool IsWall
    {
        get
        {
            return BaseConfig.isWall;
        }
    }
    public bool IsWallDoor
    {
        get
        {
            return BaseConfig.isWallDoor;
        }
    }
    public bool IsOpenAir
    {
        get
        {
            return BaseConfig.isOpenAir;
        }
    }
    public bool IsPort
    {
        get
        {
            return BaseConfig.isPort;
        }
    }
    public bool IsAttackTarget
    {
        get
        {
            return BaseConfig.isAttackTarget;
        }
    }
    public bool WithLight
    {
        get
        {
            return BaseConfig.withLight;
        }
    }
    public float LightIntensity
    {
        get
        {
            return BaseConfig.lightIntensity;
        }
    }
    public Vector3 LightOffset
    {
        get
        {
            return BaseConfig.lightOffset;
        }
    }

    /// <summary>
    /// Recursion ends at the first level that is marked isBaseBuilding or has no baseBuilding; a
    /// chain of unmarked configs that loops back on itself would never terminate.
    /// </summary>
    public Config_Building BaseConfig
    {
        get
        {
            // 本身是基础建筑 或者 只有一级
            if (isBaseBuilding || baseBuilding == null)
            {
                return this;
            }
            return baseBuilding.BaseConfig;
        }
    }
    public Vector2Int PivotToCenter(Vector2Int _pos)
    {
        // The pivot is the bottom-left inside cell, and integer division truncates, so even sizes
        // pick the lower middle cell. Example: size (4,3) gives an offset of (3,2)/2 = (1,1).
        // CenterToPivot subtracts the same offset, so the two methods are exact inverses.
        return _pos + (Size - Vector2Int.one) / 2;
    }
    public Vector2Int CenterToPivot(Vector2Int _centerPos)
    {
        return _centerPos - (Size - Vector2Int.one) / 2;
    }
    public BodySizeType BodySizeType
    {
        get
        {
            // The larger side decides: above 10 is Big, 6 to 10 is Middle, 5 and below is Small.
            int maxSize = Mathf.Max(Size.x, Size.y);
            if (maxSize > 10)
            {
                return BodySizeType.Big;
            }
            else if (maxSize > 5)
            {
                return BodySizeType.Middle;
            }
            return BodySizeType.Small;
        }
    }
    public bool CanBuild(Society _society)
    {
        // The society requirement is checked before the tech lock; a null society fails only when
        // societyRequest or isTechLock is set.
        if (societyRequest)
        {
            if (_society == null)
            {
                return false;
            }
            if (_society.SelectSociety(societySelector) == false)
            {
                return false;
            }
        }

        if (!IsUnlock(_society))
        {
            return false;
        }

        return true;
    }
    public bool IsUnlock(Society _society)
    {
        // && binds tighter than ||, so the config is unlocked when it is not tech-locked, or when
        // a non-null society's unlockBuildings contains it.
        return !isTechLock || _society != null && _society.societyLinker.unlockBuildings.Contains(this);
    }
    public bool CanWildBuildInPos(Society _society, Vector2Int _pos)
    {
        if (!CanBuild(_society))
        {
            return false;
        }
        // Grids cover the footprint plus its borders. With a society, an occupying building needs
        // every one of those grids in that society's wildGrids; without one, no society may have
        // any of them in its guardGrids. Non-occupying buildings pass every grid.
        var grids = GetAllGrids(_pos);
        foreach (var grid in grids)
        {
            if (_society != null)
            {
                if (IsOccupied && !_society.wildGrids.Contains(grid))
                {
                    return false;
                }
            }
            else
            {
                var societies = SocietyControl.GetSocieties();
                if (IsOccupied && societies.Any(a => a.guardGrids.Contains(grid)))
                {
                    return false;
                }
            }
        }
        // The biome check uses the base config's building area, centered on this footprint's
        // center cell.
        var centerPos = PivotToCenter(_pos);
        if (!BuildingArea.CheckBiome(centerPos, _society))
        {
            return false;
        }
        return true;
    }
    public List<Vector2Int> GetInsidePoses(Vector2Int _pos)
    {
        // Produces size.x × size.y positions with x in the outer loop. Example: size (2,2) at
        // (5,5) gives (5,5), (5,6), (6,5), (6,6).
        List<Vector2Int> result = new List<Vector2Int>();
        var size = Size;
        for (int i = 0; i < size.x; i++)
        {
            for (int j = 0; j < size.y; j++)
            {
                var pos = _pos + new Vector2Int(i, j);
                result.Add(pos);
            }
        }
        return result;
    }
    public Vector2Int GetLeftBottomInsidePos(Vector2Int _pos)
    {
        return _pos;
    }
    public Vector2Int GetRightTopInsidePos(Vector2Int _pos)
    {
        // Last cell inside the footprint; size (3,2) at (0,0) gives (2,1).
        return _pos + Size - Vector2Int.one;
    }
    public Vector2Int GetLeftBottomOutsidePos(Vector2Int _pos)
    {
        // The outside corners extend the inside corners by the borders, so GetAllGrids covers the
        // building together with its surrounding margin.
        return _pos - new Vector2Int(LeftBorder, BottomBorder);
    }
    public Vector2Int GetRightTopOutsidePos(Vector2Int _pos)
    {
        return _pos + Size - Vector2Int.one + new Vector2Int(RightBorder, TopBorder);
    }
    public List<MapGrid> GetAllGrids(Vector2Int _pos)
    {
        // Both outside corners are converted to grid coordinates through Map, and every grid in
        // the inclusive rectangle between them is collected.
        var leftBottomGridPos = Map.I.GetMapGridWithPos(GetLeftBottomOutsidePos(_pos)).gridPos;
        var rightTopGridPos = Map.I.GetMapGridWithPos(GetRightTopOutsidePos(_pos)).gridPos;
        List<MapGrid> grids = new List<MapGrid>();
        for (int i = leftBottomGridPos.x; i <= rightTopGridPos.x; i++)
        {
            for (int j = leftBottomGridPos.y; j <= rightTopGridPos.y; j++)
            {
                grids.Add(Map.I.GetMapGridWithGridPos(new Vector2Int(i, j)));
            }
        }
        return grids;
    }
    public List<Vector2Int> GetContentPoses(Vector2Int _pos)
    {
        List<Vector2Int> result = new List<Vector2Int>();
        // Both corners are taken at the origin, so the loops cover offsets (0,0) to size − 1, the
        // same cells and order as GetInsidePoses.
        var config = BaseConfig;
        var leftBottom = config.GetLeftBottomInsidePos(Vector2Int.zero);
        var rightTop = config.GetRightTopInsidePos(Vector2Int.zero);
        for (var i = leftBottom.x; i <= rightTop.x; i++)
        {
            for (var j = leftBottom.y; j <= rightTop.y; j++)
            {
                var pos = _pos + new Vector2Int(i, j);
                result.Add(pos);
            }
        }
        return result;
    }
    public List<Vector2Int> GetSidePoses(Vector2Int _pos)
    {
        List<Vector2Int> result = new List<Vector2Int>();
        var config = BaseConfig;
        var leftBottom = config.GetLeftBottomInsidePos(Vector2Int.zero);
        var rightTop = config.GetRightTopInsidePos(Vector2Int.zero);
        // For each footprint row this adds leftBorder cells to the left and rightBorder cells to
        // the right; corner cells are not included. Example: size (2,2) with borders of 1 gives
        // (-1,0), (2,0), (-1,1), (2,1).
        for (var j = leftBottom.y; j <= rightTop.y; j++)
        {
            for (var i = 1; i <= config.leftBorder; i++)
            {
                var pos = _pos + new Vector2Int(leftBottom.x - i, j);
                result.Add(pos);
            }
            for (var i = 1; i <= config.rightBorder; i++)
            {
                var pos = _pos + new Vector2Int(rightTop.x + i, j);
                result.Add(pos);
            }
        }
        return result;
    }
    public List<Vector2Int> GetTopPoses(Vector2Int _pos)
    {
        List<Vector2Int> result = new List<Vector2Int>();
        var config = BaseConfig;
        var leftBottom = config.GetLeftBottomInsidePos(Vector2Int.zero);
        var rightTop = config.GetRightTopInsidePos(Vector2Int.zero);
        // Adds topBorder rows above the footprint, only as wide as the footprint, so corners are
        // again left out; GetBottomPoses mirrors this below.
        for (var i = leftBottom.x; i <= rightTop.x; i++)
        {
            for (var j = 1; j <= config.topBorder; j++)
            {
                var pos = _pos + new Vector2Int(i, rightTop.y + j);
                result.Add(pos);
            }
        }
        return result;
    }
    public List<Vector2Int> GetBottomPoses(Vector2Int _pos)
    {
        List<Vector2Int> result = new List<Vector2Int>();
        var config = BaseConfig;
        var leftBottom = config.GetLeftBottomInsidePos(Vector2Int.zero);
        var rightTop = config.GetRightTopInsidePos(Vector2Int.zero);
        for (var i = leftBottom.x; i <= rightTop.x; i++)
        {
            for (var j = 1; j <= config.bottomBorder; j++)
            {
                var pos = _pos + new Vector2Int(i, leftBottom.y - j);
                result.Add(pos);
            }
        }
        return result;
    }

    public List<Vector2Int> GetAllPoses(Vector2Int _pos, int _interval = 1)
    {
        var config = BaseConfig;
        // The bounds span the footprint plus all four borders, inclusive.
        int minX = -config.leftBorder;
        int minY = -config.bottomBorder;
        int maxX = config.size.x + config.rightBorder - 1;
        int maxY = config.size.y + config.topBorder - 1;
        // Only an initial capacity; the list grows as needed.
        List<Vector2Int> result = new List<Vector2Int>((maxX - minX) * (maxY - minY));
        // The outer ring goes in first: bottom and top rows, then left and right columns without
        // their corners. If the outer area is one cell high or wide, the ring loops add the same
        // positions twice.
        for (int i = minX; i <= maxX; i++)
        {
            result.Add(new Vector2Int(i, minY) + _pos);
            result.Add(new Vector2Int(i, maxY) + _pos);
        }
        for (int j = minY + 1; j <= maxY - 1; j++)
        {
            result.Add(new Vector2Int(minX, j) + _pos);
            result.Add(new Vector2Int(maxX, j) + _pos);
        }
        // Interior cells are sampled every _interval steps, which must be at least 1 for these
        // loops to end. Example: size (2,2) with borders of 1 has a 12-cell ring plus 4 interior
        // cells at interval 1, but only (0,0) at interval 2.
        for (int i = minX + 1; i < maxX; i += _interval)
        {
            for (int j = minY + 1; j < maxY; j += _interval)
            {
                var pos = _pos + new Vector2Int(i, j);
                result.Add(pos);
            }
        }
        return result;
    }
    public void RefreshBuildingRef()
    {
        // Refreshes lower levels first, so each level of the chain gets its own nextBuilding.
        if (baseBuilding != null)
        {
            baseBuilding.RefreshBuildingRef();
        }
        // Find returns the first match, so if several buildings share this base only one becomes
        // nextBuilding.
        nextBuilding = ConfigTables.I.buildings.Find(a => a.baseBuilding == this);
    }

    public override List<Config_Detail> RefDetails
    {
        get
        {
            var result = new List<Config_Detail>();
            // The entertainment behavior is placed ahead of the base class's references, and only
            // when isEntertainment is set.
            if (isEntertainment)
            {
                result.Add(entertainmentBehavior);
            }
            result.AddRange(base.RefDetails);
            return result;
        }
    }

    List<Config_Recipe> GetTotalRecipes()
    {
        var result = new List<Config_Recipe>();
        // Recipes are gathered from the root level upward, with this level's own recipes last; a
        // level that is not a base building must have a non-null baseBuilding here.
        if (!isBaseBuilding)
        {
            result.AddRange(baseBuilding.GetTotalRecipes());
        }
        result.AddRange(recipes);
        return result;
    }
    public void Upgrade()
    {
    }
    protected override string I2GroupName
    {
        get
        {
            // Group name used in this config's localization keys.
            return "Building";
        }
    }

}
/// <summary>
/// Pairs an occupation with a seat count; Description lists each seat's occupation display name.
/// </summary>
[Serializable]
public class OccupationSeat
{
    public Config_Occupation config;
    public int seat;
}
[CreateAssetMenu(menuName = "Config/BuildingArea")]
public class Config_BuildingArea : ScriptableObject
{
    /// <summary>
    /// [Flags] lets Residence be combined with future bits; None is the empty set.
    /// </summary>
    [Flags]
    public enum SpecialFlag
    {
        None = 0,
        Residence = 1 << 0,
    }
    public Vector2Int size;
    public SpecialFlag specialFlag;
    public BiomeFlag biomeFlags;
    public bool canCrossHeight;
    public bool requestNearBiome;
    [ShowIf(nameof(requestNearBiome))]
    public BiomeFlag nearBiomeFlags;
    [ShowIf(nameof(requestNearBiome))]
    public int maxNearDistance;
    public int livabilityEffectRange;
    public float livabilityEffectMultiply;
    /// <summary>
    /// The half offset uses Mathf rounding, which sends .5 to the even integer, and the range is
    /// half-open, so the tested rectangle is always an even number of cells wide. Example: size 3
    /// gives half 2 and four columns; size 5 also gives half 2; size 1 gives half 0, an empty
    /// rectangle that matches nothing.
    /// </summary>
    public bool IsInside(Vector2Int _centerPos, Vector2Int _pos)
    {
        var halfOffset = Vector2Int.RoundToInt((Vector2)size / 2);
        var leftbottom = _centerPos - halfOffset;
        var rightTop = _centerPos + halfOffset;
        return _pos.x >= leftbottom.x && _pos.y >= leftbottom.y && _pos.x < rightTop.x && _pos.y < rightTop.y;
    }
    public bool CheckBiome(Vector2Int _centerPos, Society _society)
    {
        // Uses the same rectangle as IsInside, so a size-1 axis skips the scan below entirely.
        var halfOffset = Vector2Int.RoundToInt((Vector2)size / 2);
        var leftbottom = _centerPos - halfOffset;
        var rightTop = _centerPos + halfOffset;

        BiomeFlag biomeFlags = this.biomeFlags;
        if (_society != null)
        {
            // Flags the society's linker lists for this area are cleared from the required set,
            // which loosens the biome requirement for that society.
            var removeBUildFlags = _society.societyLinker.buildingRemoveBuildFlagDict.GetValueOrDefault(this);
            if (removeBUildFlags != null)
            {
                foreach (var removeFlag in removeBUildFlags)
                {
                    biomeFlags &= ~removeFlag;
                }
            }
        }

        Config_Biome previousBiome = null;
        for (var i = leftbottom.x; i < rightTop.x; i++)
        {
            for (var j = leftbottom.y; j < rightTop.y; j++)
            {
                var pos = new Vector2Int(i, j);
                var mapPoint = Map.I.GetMapPoint(pos);
                // A point passes only if its biome has every required flag. Example: required A|B
                // against a biome with only A gives A, which is not A|B, so the check fails. An
                // empty required set always passes.
                if ((biomeFlags & mapPoint.biome.biomeFlag) != biomeFlags)
                {
                    return false;
                }
                // Height is compared with the previous cell in scan order, so a height change
                // anywhere in the rectangle fails unless canCrossHeight is set.
                if (!canCrossHeight && previousBiome != null && mapPoint.biome.height != previousBiome.height)
                {
                    return false;
                }
                previousBiome = mapPoint.biome;
            }
        }

        // When a nearby biome is required, a null result from Map.FindPath, searched from the
        // center over four directions with maxNearDistance, rejects the site; the predicate also
        // treats a missing map point as no match.
        if (requestNearBiome && Map.I.FindPath(_centerPos, (Vector2Int a) => {
            var mapPoint = Map.I.GetMapPoint(a);
            return mapPoint != null && (nearBiomeFlags & mapPoint.biome.biomeFlag) == nearBiomeFlags;
        }, null, Map.FOUR_DIRS, Vector2Int.one, maxNearDistance) == null)
        {
            return false;
        }

        return true;
    }
}
[CreateAssetMenu(menuName = "Config/CameraShake")]
public class Config_CameraShake : ScriptableObject
{
    public int weight;
    public bool isLoop;

    /// <summary>
    /// Each entry in shakeSettings holds one set of shake values; its randomness mode comes from
    /// the DOTween library.
    /// </summary>
    public List<ShakeSettings> shakeSettings;
}
[Serializable]
public class ShakeSettings
{
    public float duraction;
    public float strength;
    public CameraShakeDirection shakeDirection;


    public int vibrato = 10;
    public float randomness = 90;
    public bool snapping;
    public bool fadeOut = true;
    public DG.Tweening.ShakeRandomnessMode shakeRandomnessMode;
}
public class Config_CityStateName : ScriptableObject, II2DatasHolder, ITextSpecialFormater
{
    public string displayName;
    public string displayName_ChineseStyle;
    public LocalizeText DisplayName
    {
        get
        {
            // The content is a term key and the formatter is this asset, so the displayed text
            // passes through Format, which picks a term by name style.
            return new LocalizeText()
            {
                content = I2FieldPrefix + nameof(displayName),
                specialFormater = this
            };
        }
    }

    protected virtual string I2GroupName
    {
        get
        {
            return "CityStateName";
        }
    }
    protected string I2FieldPrefix
    {
        get
        {
            // Example: an asset named Foo gives keys such as "CityStateName/Foo_displayName".
            return I2GroupName + "/" + name + "_";
        }
    }
    string II2DatasHolder.I2GroupName
    {
        get
        {
            return I2GroupName;
        }
    }
    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            // Exports both name variants so each gets its own localization term under the shared
            // prefix.
            var result = new List<I2Data>();
            result.Add(new(I2FieldPrefix + nameof(displayName), displayName));
            result.Add(new(I2FieldPrefix + nameof(displayName_ChineseStyle), displayName_ChineseStyle));
            return result;
        }
    }

    string ITextSpecialFormater.Format(string _str)
    {
        // Greece and Chinese styles translate the matching term, while any other style returns the
        // input string unchanged.
        switch (Game.I.nameStyle)
        {
            case NameStyle.Greece:
                return I2.Loc.LocalizationManager.GetTermTranslation(I2FieldPrefix + nameof(displayName));
            case NameStyle.Chinese:
                return I2.Loc.LocalizationManager.GetTermTranslation(I2FieldPrefix + nameof(displayName_ChineseStyle));
            default:
                return _str;
        }
    }
}
[CreateAssetMenu(menuName = "Config/CommodityType")]
public class Config_CommodityType : Config_Detail
{
    public float minPriceMultiply = 0.2f;
    public float maxPriceMultiply = 5;
    public float consumptionTax = 0.3f;
}
[CreateAssetMenu(menuName = "Config/DayTime")]
public class Config_DayTime : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public int hourInDay;

    public LocalizeText DisplayName
    {
        get
        {
            return new LocalizeText()
            {
                content = I2FieldPrefix + nameof(displayName),
            };
        }
    }
    protected virtual string I2GroupName
    {
        get
        {
            return "DayTime";
        }
    }
    protected string I2FieldPrefix
    {
        get
        {
            return I2GroupName + "/" + name + "_";
        }
    }
    string II2DatasHolder.I2GroupName
    {
        get
        {
            return I2GroupName;
        }
    }
    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            // I2GroupName is virtual, so the null case only applies when a subclass overrides it
            // to return null.
            if (I2GroupName == null)
                return null;
            var result = new List<I2Data>();
            result.Add(new(I2FieldPrefix + nameof(displayName), displayName));
            return result;
        }
    }
}
[CreateAssetMenu(menuName = "Config/Derivant")]
public class Config_Derivant : Config_Detail
{
    /// <summary>
    /// Group name used in this config's localization keys, as with "Building".
    /// </summary>
    protected override string I2GroupName
    {
        get
        {
            return "Derivant";
        }
    }
    public Config_SpriteSheetAnim spriteSheetAnim;
    public float hourSpeed = 10;
    public int damage = 10;
    public EscapeData escapeData;
    public AttackBehaviorData attackBehaviorData;
    public int armor = 1;
    public int health = 500;
    public int lifetime = 3;
    public float scale = 1;
    public Vector2Int blockSize = Vector2Int.one;
    public List<Config_Skill> skills;
    public Config_Faith faith;
    public GameObject deadFX;
    public GameModules.SoundModule.SoundEffectConfig deadSound;
    public float heightOffset;
    public bool isWander;
    public int socialGridRange = 1; // 会在进入到该格子范围内, 展示属于游荡者的气泡
    public bool withSocialAttackTarget;
    /// <summary>
    /// Each selector below is shown in the inspector only when its flag is set, but it stays
    /// serialized either way.
    /// </summary>
    [ShowIf(nameof(withSocialAttackTarget))] public UnitSelector socialAttackTargetSelector;
    public bool withWarTarget;
    [ShowIf(nameof(withWarTarget))] public SocietySelector warTargetSelector;
    [ShowIf(nameof(withWarTarget))] public UnitSelector warAttackTargetSelector;
    [ConfigEnum]
    public List<Config_Feature> spawnFeatures;
    public bool isResidentIcon;
    public GameModules.SoundModule.SoundEffectConfig hitSound;
    public bool ignoreMoveGraph;
    public int maxLeadCount = 5;
    public bool autoFindOwner;
    [ShowIf(nameof(autoFindOwner))] public UnitChecker findOwnerChecker;
    public bool deadWithOwner;
    public List<PetAbility> petAbilities;
}
[Serializable]
public class PetAbility
{
    public bool triggerEffect;
    [ShowIf(nameof(triggerEffect))] public EntryPackage<PetTriggerType> triggerEntry;
    [ShowIf(nameof(triggerEffect))] public EntriesPackage<TriggerEffectType> effectEntries;
    public bool stateEffect;
    [ShowIf(nameof(stateEffect))] public EntryPackage<PetStateType> stateEntry;
}
