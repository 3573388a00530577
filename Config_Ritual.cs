/*
 * Configures a ritual circle asset: its footprint and borders, biome requirements, pray-call
 * limits, visuals and triggered abilities. Call range, exist duration and max pray unit count pass
 * their base fields through modifiers that AbilityControl.AbilityLinker keys by this asset.
 * Positions use a pivot at the lower-left interior cell; helpers convert a center to that pivot,
 * derive inside and outside corners from the borders, and enumerate the border ring plus interior
 * cells. Through IBlackboard and ITextSpecialFormater it supplies initial values from
 * modifiableValue and resolves each braced key in its description text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Ritual")]
public class Config_Ritual : Config_Detail, IBlackboard, ITextSpecialFormater
{
    public Vector2Int size;
    public int topBorder = 1;
    public int bottomBorder = 1;
    public int sideBorder = 1;
    public int health = 1000;
    public float armor = 1f;
    public BiomeFlag biomeFlags;
    public float biomeReinforcetValueMultiply;
    public Config_Faith faith;
    public bool isCallRange;
    public bool isCallSociety;
    public SocietyChecker societyChecker;
    public int prayCallRange = 20;
    public float maxExistDurationHour = 12;
    public int maxPrayUnitCount = 20;
    public float maxPrayDurationHour = 60;
    public UnitChecker prayCallUnitChecker;
    public ValueModifier existDurationMaxValueModifier;
    public ValueModifier prayCountMaxValueModifier;
    public ValueModifier prayDurationMaxValueModifier;

    public int PrayCallRange
    {
        get
        {
            // The ritual-specific modifier is fetched with this asset as the key and applied to
            // the base value; the next two properties follow the same pattern.
            var modifier = AbilityControl.AbilityLinker.ritualCallRangeDict.GetValueOrCreate(this);
            return modifier.Modify(prayCallRange);
        }
    }

    public float MaxExistDurationHour
    {
        get
        {
            var modifier = AbilityControl.AbilityLinker.ritualDurationDict.GetValueOrCreate(this);
            return modifier.Modify(maxExistDurationHour);
        }
    }

    public int MaxPrayUnitCount
    {
        get
        {
            var modifier = AbilityControl.AbilityLinker.ritualMaxUnitCountDict.GetValueOrCreate(this);
            return modifier.Modify(maxPrayUnitCount);
        }
    }

    public bool isRangeExpand;
    public RitualEffectType effectType;
    public List<SerializableKeyValue<string, float>> modifiableValue;
    public Config_NaturalDisaster naturalDisaster;
    public bool isContinuous;
    public bool isRandomGrid;
    public GridChecker spawnGridChecker;
    public List<RitualAbility> abilities;
    public Sprite sprite;
    public float renderRotation;
    public Vector3 renderOffset;
    public Color lightColor;
    public float lightIntensity = 12;
    public Vector3 lightOffset = new Vector3(0, 0, 0);
    public float range = 5;

    public Rect textureRect;
    public GameObject lifeFx;
    public GameObject rangeFx;
    public bool loopDtAnim;

    /// <summary>
    /// 法阵基于中心的位置换算为起始位置 (起始点为左下角坐标)
    /// </summary>
    /// <param name="_centerPos">法阵的中心位置</param>
    /// <returns>法阵的起始位置</returns>
    public Vector2Int CenterToPivot(Vector2Int _centerPos)
    {
        // For size (5,3) and center (10,10) the pivot is (8,9). For an even size (4,4) the offset
        // is (1,1), so the center is the lower-left of the middle four cells.
        return _centerPos - (size - Vector2Int.one) / 2;
    }

    /// <summary>
    /// 法阵泥土内部的最左下角的坐标
    /// </summary>
    public Vector2Int GetLeftBottomInsidePos(Vector2Int _pos)
    {
        return _pos;
    }

    /// <summary>
    /// 法阵泥土内部的最右上角的坐标
    /// </summary>
    public Vector2Int GetRightTopInsidePos(Vector2Int _pos)
    {
        // With pivot (8,9) and size (5,3) the inside top-right is (12,11).
        return _pos + size - Vector2Int.one;
    }

    /// <summary>
    /// 法阵泥土外部最左下角的坐标
    /// </summary>
    public Vector2Int GetLeftBottomOutsidePos(Vector2Int _pos)
    {
        // With the default borders of 1, pivot (8,9) gives an outer corner of (7,8).
        return _pos - new Vector2Int(sideBorder, bottomBorder);
    }

    /// <summary>
    /// 法阵泥土外部的最右上角的坐标
    /// </summary>
    public Vector2Int GetRightTopOutsidePos(Vector2Int _pos)
    {
        return _pos + size - Vector2Int.one + new Vector2Int(sideBorder, topBorder);
    }

    public List<MapGrid> GetAllGrids(Vector2Int _pos)
    {
        // Both outer corners are converted to grid coordinates, and every grid in that inclusive
        // rectangle is collected.
        Vector2Int minGridPos = Map.I.GetMapGridWithPos(GetLeftBottomOutsidePos(_pos)).gridPos;
        Vector2Int maxGridPos = Map.I.GetMapGridWithPos(GetRightTopOutsidePos(_pos)).gridPos;
        List<MapGrid> result = new List<MapGrid>();
        for (int i = minGridPos.x; i <= maxGridPos.x; i++)
        {
            for (int j = minGridPos.y; j <= maxGridPos.y; j++)
            {
                result.Add(Map.I.GetMapGridWithGridPos(new Vector2Int(i, j)));
            }
        }
        return result;
    }

    public Vector2Int BlockSize
    {
        get
        {
            // Half the size rounded up plus one on each axis: size (5,3) gives (3,2) plus (1,1),
            // which is (4,3).
            return Vector2Int.CeilToInt(size / 2f) + Vector2Int.one;
        }
    }

    public List<Vector2Int> GetAllPoses(Vector2Int _pos, int _interval = 1)
    {
        List<Vector2Int> results = new List<Vector2Int>();
        Config_Ritual _excelData = this;
        // Bounds are relative to the pivot and include the borders: size (5,3) with borders of 1
        // gives x from -1 to 5 and y from -1 to 3.
        var minX = -_excelData.sideBorder;
        var minY = -_excelData.bottomBorder;
        var maxX = _excelData.size.x + _excelData.sideBorder - 1;
        var maxY = _excelData.size.y + _excelData.topBorder - 1;
        for (int i = minX; i <= maxX; i++)
        {
            results.Add(new Vector2Int(i, minY) + _pos);
            results.Add(new Vector2Int(i, maxY) + _pos);
        }
        // The side columns skip the first and last rows, so the corners are not added twice.
        for (int i = minY + 1; i <= maxY - 1; i++)
        {
            results.Add(new Vector2Int(minX, i) + _pos);
            results.Add(new Vector2Int(maxX, i) + _pos);
        }
        // Interior cells lie strictly inside the outermost ring and are sampled every _interval
        // steps along each axis.
        for (int i = minX + 1; i < maxX; i += _interval)
        {
            for (int j = minY + 1; j < maxY; j += _interval)
            {
                Vector2Int target = _pos + new Vector2Int(i, j);
                results.Add(target);
            }
        }
        return results;
    }

    public bool CheckBiome(Vector2Int _pivotPos)
    {
        var poses = GetAllPoses(_pivotPos, 1);
        foreach (var pos in poses)
        {
            var mapPoint = Map.I.GetMapPoint(pos);
            // Every flag in biomeFlags must be present on the cell's biome, or the placement
            // fails.
            if(!mapPoint.biome.biomeFlag.HasFlag(biomeFlags))
            {
                return false;
            }
        }
        return true;
    }

    public void RefreshData()
    {
    }

    public override LocalizeText Description
    {
        get
        {
            // The base text gets this asset as its special formater, so its braced keys are
            // resolved by Format below before it is joined with the duration as "{0}，{1}".
            var des = base.Description;
            des.specialFormater = this;

            var content = new LocalizeText() { content = "{0}{1}" };
            content.AddSubText("0", Config_LocalizedText.I.duration.Text);
            var durationHours = Config_LocalizedText.I.uiHour.Text;
            // "0.#" drops a zero fraction, so 12 shows as "12" and 7.5 as "7.5".
            durationHours.AddSubText("0", MaxExistDurationHour.ToString("0.#"));
            content.AddSubText("1", durationHours);

            var result = new LocalizeText()
            {
                content = "{0}，{1}"
            };
            result.AddSubText("0", des);
            result.AddSubText("1", content);
            return result;
        }
    }

    /// <summary>
    /// Linear search where the first matching key wins; returns null when the key is absent.
    /// </summary>
    public float? GetInitialValue_Float(string _key)
    {
        var list = modifiableValue;
        foreach (var pack in list)
        {
            if (pack.key == _key)
            {
                return pack.value;
            }
        }
        return null;
    }

    public ValueModifier GetModifier(string _key)
    {
        var dict = AbilityControl.AbilityLinker.ritualModifierDict;
        // A missing key yields a new default ValueModifier on each call, and that modifier is not
        // stored in the dictionary.
        return dict.GetValueOrDefault((this, _key)) ?? new ValueModifier();
    }

    string ITextSpecialFormater.Format(string _str)
    {
        var target = _str;
        if(!string.IsNullOrEmpty(target))
        {
            // The non-greedy pattern captures the text inside each brace pair. Keys are gathered
            // before any replacement, so rewriting target does not change which keys are
            // processed, and a repeated key is processed once per occurrence.
            var matches = Regex.Matches(target, @"\{(.*?)\}");
            List<string> keys = new();
            foreach (Match match in matches)
            {
                keys.Add(match.Groups[1].Value);
            }
            foreach (var key in keys)
            {
                target = (this as IBlackboard).Format(key, target);
            }
        }
        return target;
    }

    protected override string I2GroupName
    {
        get
        {
            return "Ritual";
        }
    }
}

/// <summary>
/// Describes one ability in a ritual's abilities list: its trigger entry, delay with its effects
/// and sound, screen warning, message, camera shake and effect entries. It is marked serializable
/// so it can be edited inline in the asset.
/// </summary>
[System.Serializable]
public class RitualAbility
{
    public EntryPackage<RitualTriggerType> triggerEntry;
    public RitualCount ritualCount;
    public AnimEventType triggerUnitAnim;
    public GameObject triggerUnitFX;
    public GameModules.SoundModule.SoundEffectConfig triggerSound;
    public float triggerDelay;
    public float triggerDelayOffset;
    public GameObject triggerDelayUnitFX;
    public GameModules.SoundModule.SoundEffectConfig triggerDelaySound;
    public float triggerScreenWarning;
    public Config_Text triggerMessage;
    public Config_CameraShake triggerCameraShake;
    public EntriesPackage<TriggerEffectType> effectEntries;
}
