/*
 * Holds the authored game configuration lists as a Unity asset and builds lookup tables from them
 * at runtime. Refresh makes this asset the static instance I. It then turns the lists into
 * range-indexed arrays, a four-dimensional biome grid, filtered and sorted lists, grouped
 * dictionaries and tech-level groups. GetIntimacy and GetMood index the arrays and offsets that
 * Refresh fills. The private level helpers read I, so they depend on Refresh having set it first.
 * GetAge and GetRandomAge read the ages list and Level.I.levelRandom to classify and sample an
 * age.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

[CreateAssetMenu(menuName = "Config/ConfigTables")]
public class ConfigTables : ScriptableObject, IConfigStorage
{
    public const string CONFIG_PATH = "Assets/Configs";
    
    public SerializableDictionary<string,ScriptableObject> configDict;

    [HideInInspector] public SerializableDictionary<ScriptableObject, string> guidDict;

    public List<Config_Biome> biomes;
    public List<Config_ResourceNode> resourceNodes;
    public List<Config_Beast> beasts;
    public List<Config_Resource> resources;
    public List<Config_Recipe> recipes;
    public List<Config_Building> buildings;
    public List<Config_Occupation> occupations;
    public List<Config_SocietySocialBehavior> societySocialBehaviors;
    public List<Config_Faith> faiths;
    public List<Config_TechNode> techNodes;
    public List<Config_BuildingArea> buildingAreas;
    public List<Config_SocietyPlanningArea> societyPlanningAreas;
    public List<Config_SocietyState> societyStates;
    public List<Config_SocietyMarriage> soceityMarriages;
    public List<Config_PresetHuman> presetHumans;
    public List<Config_Feature> features;
    public List<Config_Buff> buffs;
    public List<Config_SocialBehavior> socialBehaviors;
    public List<Config_DiaryArc> dailyDiaryArcs;
    public List<Config_DiaryArc> mainDiaryArcs;
    public List<Config_DiaryArc> hookDiaryArcs;
    public List<Config_DiaryArc> growDiaryArcs;
    public List<Config_DiaryArc> twistDiaryArcs;
    public List<Config_DiaryArc> resolveDiaryArcs;
    public List<Config_DiaryArc> breakDiaryArcs;
    public List<Config_Hungry> hungries;
    public List<Config_Health> healths;
    public List<Config_Strength> strengths;
    public List<Config_Charm> charms;
    public List<Config_Wisdom> wisdoms;
    public List<Config_Happiness> happinesses;
    public List<Config_Intimacy> intimacies;
    public List<Config_Mood> moods;
    public List<Config_Distance> distances;
    public List<Config_Age> ages;
    public List<Config_FaithDevotion> faithDevotions;
    public List<Config_DayTime> dayTimes;
    public List<Config_Month> months;
    public List<Config_Wealth> wealths;
    public List<Config_HouseState> houseStates;
    public List<Config_LastName> lastNames;
    public List<Config_FirstName> firstNames;
    public List<Config_CityStateName> cityStateNames;
    public List<Config_Guide> guides;
    public List<Config_World> worlds;
    public List<Config_SimulateAbility> simulateAbilities;
    public List<Config_God> gods;
    public List<Config_GodAbility> godAbilities;
    public List<Config_GodTask> godTasks;
    public List<Config_PaganAbility> paganAbilities;
    public List<Config_PaganEvent> paganEvents;
    public List<Config_Artifact> artifacts;
    public List<Config_NaturalDisaster> naturalDisasters;
    public List<Config_Ritual> rituals;
    public List<Config_SamsaraNode> samsaraNodes;
    public List<Config_Supply> supplies;
    public List<Config_SpriteSheetAnim> spriteSheetAnims;
    public List<Config_SocietyStyle> societyStyles;
    public List<Config_Rarity> rarities;
    
    /// <summary>
    /// Each of these arrays maps an integer value to the config whose range contains it, so index i
    /// holds the entry with range.x &lt;= i &lt;= range.y. Refresh fills them.
    /// </summary>
    public Config_Hungry[] hungryDict;
    public Config_Health[] healthDict;
    public Config_Strength[] strengthDict;
    public Config_Charm[] charmDict;
    public Config_Wisdom[] wisdomDict;
    public Config_Happiness[] happinessDict;
    public Config_Intimacy[] intimacyDict;
    public Config_Mood[] moodDict;
    public Config_Distance[] distanceDict;
    public Config_FaithDevotion[] faithDevotionDict;
    /// <summary>
    /// Indexed as [altitude, temperature, fertility, roadValue], and each dimension runs from 0 to
    /// 17.
    /// </summary>
    public Config_Biome[,,,] biomeByATFRDict;
    public List<Config_Resource> foodResources;
    public List<Config_Resource> elixirResources;
    public List<Config_Resource> treatMedicantResources;
    public List<Config_Resource> emergencyMedicantResources;
    public List<Config_Resource> equipmentResources;
    public Dictionary<Config_God, List<Config_GodAbility>> godAbilityDict = new();
    public List<Config_SocialBehavior> dailySocialBehaviors;
    public List<Config_SocialBehavior> moodySocialBehaviors;
    public Dictionary<Config_Biome, List<Config_Beast>> biomeBeastDict = new();
    public Dictionary<Config_Biome, List<Config_ResourceNode>> nutritionGrowResourceNodeDict;
    public List<Config_Building> societyPresetBuildings;
    public List<Config_Building> baseHouseBuildings;
    public List<Config_Occupation> presetOccupations;
    /// <summary>
    /// Keys are the levels worked out by the Get*Level helpers. Resources that no node, beast or
    /// building produces land under -1.
    /// </summary>
    public Dictionary<int, HashSet<Config_Resource>> resourceWithLevelGroup = new();
    public Dictionary<int, HashSet<Config_Occupation>> occupationWithLevelGroup = new();
    public Dictionary<int, HashSet<Config_Building>> buildingWithLevelGroup = new();
    public Dictionary<FeatureFlag, List<Config_Feature>> featureFlagDict;
    public Dictionary<Config_Gender, Dictionary<Config_Occupation, Config_SpriteSheetAnim>> humanOccupationSpriteSheetAnimDict;
    public Dictionary<Config_Gender, Config_SpriteSheetAnim> humanChildSpriteSheetAnimDict;
    public Config_BuildingArea residenceBuildingArea;
    public Config_SocietyPlanningArea cityWallSocietyPlanningArea;
    public Dictionary<Config_BuildingArea, List<Config_SocietyPlanningArea>> buildingAreaOfPlanningAreas;
    /// <summary>
    /// Hold the smallest lower bound and largest upper bound over all intimacy, mood and faith
    /// devotion entries. GetIntimacy and GetMood clamp to these ranges before indexing.
    /// </summary>
    public Vector2Int intimacyRange;
    public int intimacyOffset;
    public Vector2Int moodRange;
    public int moodOffset;
    public Vector2Int faithDevotionRange;
    public int maxNutritionEffectRange;
    /// <summary>
    /// Clamps to the configured range, then shifts by the offset so that negative values map onto
    /// the array. For example, with ranges spanning -50..50 the offset is 50 and the array holds
    /// 101 entries. A value of -80 clamps to -50 and reads index 0, and 10 reads index 60.
    /// </summary>
    public Config_Intimacy GetIntimacy(int _value)
    {
        return intimacyDict[Mathf.Clamp(_value,intimacyRange.x,intimacyRange.y)+intimacyOffset];
    }
    /// <summary>
    /// Works the same way as GetIntimacy, using moodRange and moodOffset.
    /// </summary>
    public Config_Mood GetMood(int _value)
    {
        return moodDict[Mathf.Clamp(_value,moodRange.x,moodRange.y)+moodOffset];
    }
    /// <summary>
    /// Splits a life into three parts: a head part scaled by _generalLifeTime, a tail part counted
    /// back from _lifetime, and the remaining middle, which is measured as a fraction. The ages
    /// list needs at least one Head and one Tail entry, or Max/Min throw. The first entry in list
    /// order that matches wins.
    /// </summary>
    public Config_Age GetAge(int _generalLifeTime, int _lifetime, int _age)
    {
        // Example: _generalLifeTime 100 with a largest Head upper bound of 0.2 gives headWeight
        // 20. A smallest Tail lower bound of 0.8 gives tailWeight 20. For _lifetime 90,
        // remainWeight is 50, and an age of 45 gives weightPercent (45-20)/50 = 0.5.
        float headWeight = ages.Where(a => a.rangeType == RangeType.Head).Max(a => a.ageRange.y) * _generalLifeTime;
        float tailWeight = (1 - ages.Where(a => a.rangeType == RangeType.Tail).Min(a => a.ageRange.x)) * _generalLifeTime;
        float remainWeight = _lifetime - tailWeight - headWeight;
        float weightPercent = ( _age - headWeight) / remainWeight;
        foreach (var age in ages)
        {
            switch (age.rangeType)
            {
                case RangeType.Head:
                    var headRange = age.ageRange * _generalLifeTime;
                    if(_age >= headRange.x && _age <= headRange.y)
                        return age;
                    break;
                case RangeType.Tail:
                    // Tail bounds are flipped into years remaining. An ageRange of (0.8, 0.9) with
                    // _generalLifeTime 100 becomes (20, 10), so this entry matches when 10 to 20
                    // years of _lifetime remain.
                    var tailRange = (Vector2.one-age.ageRange) * _generalLifeTime;
                    if(_lifetime-_age >= tailRange.y && _lifetime-_age <= tailRange.x)
                        return age;
                    break;
                case RangeType.RemainWeight:
                    if(weightPercent >= age.ageRange.x && weightPercent <= age.ageRange.y)
                        return age;
                    break;
            }
        }
        // When no entry matches, an age at or past _lifetime falls back to the last entry and any
        // other age falls back to the first.
        if (_age >= _lifetime)
        {
            return ages.Last();
        }
        return ages.First();
    }
    /// <summary>
    /// Does the reverse of GetAge: it picks a random age inside the span that GetAge would map to
    /// _age. Range types not handled here return 0.
    /// </summary>
    public int GetRandomAge(int _generalLifeTime, int _lifetime, Config_Age _age)
    {
        float headWeight = ages.Where(a => a.rangeType == RangeType.Head).Max(a => a.ageRange.y) * _generalLifeTime;
        float tailWeight = (1 - ages.Where(a => a.rangeType == RangeType.Tail).Min(a => a.ageRange.x)) * _generalLifeTime;
        float remainWeight = _lifetime - tailWeight - headWeight;
        switch (_age.rangeType)
        {
            case RangeType.Head:
                var headRange = _age.ageRange * _generalLifeTime;
                 return (int)Level.I.levelRandom.Range(headRange.x, headRange.y);
            case RangeType.Tail:
                var tailRange = (Vector2.one-_age.ageRange) * _generalLifeTime;
                // Samples the years remaining and subtracts them from _lifetime. With the tail
                // example from GetAge and _lifetime 90, the result falls between 70 and 80.
                return _lifetime - (int)Level.I.levelRandom.Range(tailRange.y, tailRange.x) ;
            case RangeType.RemainWeight:
                // Samples within the middle part and adds headWeight. Example: headWeight 20,
                // remainWeight 50 and ageRange (0.5, 1) sample between 25 and 50. A draw of 30
                // gives 50, and the method returns 51.
                var remainValue =  (int)(headWeight + Level.I.levelRandom.Range((remainWeight * _age.ageRange.x),
                    (remainWeight * _age.ageRange.y))) ;
                return remainValue + 1;
        }

        return 0;
    }
    /// <summary>
    /// Set by Refresh. GetResourceLevel, GetBuildingLevel and GetOccupationLevel read their lists
    /// through it rather than through an instance.
    /// </summary>
    public static ConfigTables I {get;set;}
    public void Refresh()
    {
       
        I = this;
        
        // The array length is the largest upper bound plus one, and every integer in each entry's
        // range points at that entry. These arrays have no offset, so every range.x must be 0 or
        // more. Values that no range covers stay null, and a later entry overwrites an earlier one
        // where ranges overlap. Example: hungry ranges [0,30], [31,70] and [71,100] give 101
        // slots, and hungryDict[50] is the second entry.
        I.hungryDict = new Config_Hungry[I.hungries.Max(a => a.range.y) + 1];
        foreach (var kv in I.hungries)
        {
            for (int i = kv.range.x; i <= kv.range.y; i++)
            {
                I.hungryDict[i] = kv;
            }
        }
        
        I.healthDict = new Config_Health[I.healths.Max(a => a.range.y) + 1];
        foreach (var kv in I.healths)
        {
            for (int i = kv.range.x; i <= kv.range.y; i++)
            {
                I.healthDict[i] = kv;
            }
        }

       
        I.strengthDict = new Config_Strength[I.strengths.Max(a => a.range.y) + 1];
        foreach (var kv in I.strengths)
        {
            for (int i = kv.range.x; i <= kv.range.y; i++)
            {
                I.strengthDict[i] = kv;
            }
        }
        
       
        I.charmDict = new Config_Charm[I.charms.Max(a => a.range.y) + 1];
        foreach (var kv in I.charms)
        {
            for (int i = kv.range.x; i <= kv.range.y; i++)
            {
                I.charmDict[i] = kv;
            }
        }
        
       
        I.wisdomDict = new Config_Wisdom[I.wisdoms.Max(a => a.range.y) + 1];
        foreach (var kv in I.wisdoms)
        {
            for (int i = kv.range.x; i <= kv.range.y; i++)
            {
                I.wisdomDict[i] = kv;
            }
        }
        
       
        I.happinessDict = new Config_Happiness[I.happinesses.Max(a => a.range.y) + 1];
        foreach (var kv in I.happinesses)
        {
            for (int i = kv.range.x; i <= kv.range.y; i++)
            {
                I.happinessDict[i] = kv;
            }
        }
        // The offset is the negated smallest lower bound, so the lowest value lands at index 0.
        // Moods starting at -100 get an offset of 100, and the array length becomes max + 100 + 1.
        intimacyOffset = -I.intimacies.Min(a => a.range.x);
        I.intimacyDict = new Config_Intimacy[I.intimacies.Max(a => a.range.y) + intimacyOffset + 1];
        foreach (var kv in I.intimacies)
        {
            for (int i = kv.range.x; i <=kv.range.y; i++)
            {
                I.intimacyDict[i +  intimacyOffset] = kv;
            }
        }
        moodOffset = -I.moods.Min(a => a.range.x);
        I.moodDict = new Config_Mood[I.moods.Max(a => a.range.y) + moodOffset + 1];
        foreach (var kv in I.moods)
        {
            for (int i = kv.range.x; i <= kv.range.y; i++)
            {
                I.moodDict[i + moodOffset] = kv;
            }
        }
       
        
        I.distanceDict = new Config_Distance[I.distances.Max(a => a.range.y) + 1];
        foreach (var kv in I.distances)
        {
            for (int i = kv.range.x; i <= kv.range.y; i++)
            {
                I.distanceDict[i] = kv;
            }
        }
       
       
        I.faithDevotionDict = new Config_FaithDevotion[I.faithDevotions.Max(a => a.range.y) + 1];
        foreach (var kv in I.faithDevotions)
        {
            for (int i = kv.range.x; i <= kv.range.y; i++)
            {
                I.faithDevotionDict[i] = kv;
            }
        }
        // Every altitude, temperature, fertility and roadValue bound in the biome settings must
        // stay within 0..17. Where settings overlap, a later biome in list order overwrites an
        // earlier one.
        I.biomeByATFRDict = new Config_Biome[18, 18, 18, 18];
        foreach (var kv in I.biomes)
        {
            foreach (var setting in kv.settings)
            {
                for (int altitude = setting.altitude.x; altitude <= setting.altitude.y; altitude++)
                {
                    for (int temperature = setting.temperature.x; temperature <= setting.temperature.y; temperature++)
                    {
                        for (int fertility = setting.fertility.x; fertility <= setting.fertility.y; fertility++)
                        {
                            for (int roadValue = setting.roadValue.x; roadValue <= setting.roadValue.y; roadValue++)
                            {
                                I.biomeByATFRDict[altitude, temperature, fertility, roadValue] = kv;
                            }
                        }
                    }
                }
            }
        }
        I.foodResources = I.resources.Where(a => a.isFood).ToList();
        I.elixirResources = I.resources.Where(a => a.isElixir).ToList();
        // Medicant lists are sorted by base price from highest to lowest, so the first element is
        // the most expensive. Equipment is sorted by buff level in the same direction.
        I.treatMedicantResources = I.resources.Where(a => a.isTreatMedicant).OrderByDescending(a=>a.basePrice).ToList();
        I.emergencyMedicantResources = I.resources.Where(a => a.isAidKit).OrderByDescending(a=>a.basePrice).ToList();
        I.equipmentResources = I.resources.Where(a => a.isEquipment).OrderByDescending(a => a.equipmentBuff.level).ToList();
        // Abilities with no god are dropped before grouping.
        I.godAbilityDict = I.godAbilities.Where(a => a.god!=null).GroupBy(a => a.god).ToDictionary(a => a.Key, a => a.ToList());
        I.dailySocialBehaviors = I.socialBehaviors.Where(a => a.isDaily).ToList();
        I.moodySocialBehaviors = I.socialBehaviors.Where(a => a.isMoody).ToList();
        I.intimacyRange = new Vector2Int(I.intimacies.Min(a=> a.range.x),I.intimacies.Max(a=> a.range.y));
        I.moodRange = new Vector2Int(I.moods.Min(a=> a.range.x),I.moods.Max(a=> a.range.y));
        I.faithDevotionRange = new Vector2Int(I.faithDevotions.Min(a=> a.range.x),I.faithDevotions.Max(a=> a.range.y));
        // Only resource nodes that grow from nutrition are kept, grouped by the biome they grow
        // in.
        I.nutritionGrowResourceNodeDict = I.resourceNodes.Where(a => a.isNutritionGrow).GroupBy(a => a.growBiome).ToDictionary(a=>a.Key,a=>a.ToList());
        // Each random-spawn beast is added under every biome in its spawnBiomes.
        I.beasts.Where(a=>a.isRandomSpawn).ForEach(_beast =>
        {
            _beast.spawnBiomes.ForEach(_biome =>
            {
                I.biomeBeastDict.AddItem(_biome, _beast);
            });
        });
        // Builds an occupation-to-animation map for each gender. If two animations of the same
        // gender list the same occupation, Dictionary.Add throws. The error is caught and logged
        // with the animation as context, the first animation is kept, and the loop goes on.
        I.humanOccupationSpriteSheetAnimDict = I.spriteSheetAnims.Where(a => a.unitBasicType == UnitBasicType.Human && a.isOccupation).GroupBy(a => a.gender).ToDictionary(a=>a.Key,a=>
        {
            Dictionary<Config_Occupation,Config_SpriteSheetAnim> dict = new Dictionary<Config_Occupation,Config_SpriteSheetAnim>();
            foreach (Config_SpriteSheetAnim anim in a)
            {
                foreach (Config_Occupation occupation in  anim.occupations)
                {
                    try
                    {
                        dict.Add(occupation, anim);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e, anim);
                    }
                    
                }
            }
            return dict;
        });
        // Keyed by gender with no duplicate handling. A second child animation for the same gender
        // makes ToDictionary throw, which stops Refresh.
        I.humanChildSpriteSheetAnimDict =
            I.spriteSheetAnims.Where(a => a.unitBasicType == UnitBasicType.Human && a.isChild).ToDictionary(a=>a.gender,a=>a);
        I.societyPresetBuildings = I.buildings.Where(a => a.HavePreset).ToList();
        // House buildings that can be built from air are sorted by MaxUpgradeLevel from highest to
        // lowest.
        I.baseHouseBuildings = I.buildings.Where(a => a.unitFlag.HasFlag(UnitFlag.IsHouse) && a.CanBuildFromAir).OrderByDescending(a=>a.MaxUpgradeLevel).ToList();
        I.presetOccupations = I.occupations.Where(a => a.HavePreset).ToList();
        // Features flagged None are left out of the flag lookup.
        I.featureFlagDict = I.features.Where(a => a.featureFlag!=FeatureFlag.None).GroupBy(a => a.featureFlag).ToDictionary(a=>a.Key,a=>a.ToList());
        // Max throws if no resource node has isNutritionGrow set, so at least one must exist.
        I.maxNutritionEffectRange = I.resourceNodes.Where(a => a.isNutritionGrow).Max(a => a.nutritionEffectRange);
        // Resources, buildings and occupations are grouped by derived level. Each level is
        // computed recursively, without caching, from the helpers below.
        foreach (var resource in I.resources)
        {
            int level = GetResourceLevel(resource);
            if(!I.resourceWithLevelGroup.ContainsKey(level))
                I.resourceWithLevelGroup.Add(level,new HashSet<Config_Resource>());
            I.resourceWithLevelGroup[level].Add(resource);
        }
        foreach (var building in I.buildings)
        {
            int level = GetBuildingLevel(building);
            if(!I.buildingWithLevelGroup.ContainsKey(level))
                I.buildingWithLevelGroup.Add(level,new HashSet<Config_Building>());
            I.buildingWithLevelGroup[level].Add(building);
        }
        foreach (var occupation in I.occupations)
        {
            int level = GetOccupationLevel(occupation);
            if(!I.occupationWithLevelGroup.ContainsKey(level))
                I.occupationWithLevelGroup.Add(level,new HashSet<Config_Occupation>());
            I.occupationWithLevelGroup[level].Add(occupation);
        }
        // Both special areas stay null when no entry carries the matching flag.
        I.residenceBuildingArea = I.buildingAreas.FirstOrDefault(a=>a.specialFlag.HasFlag(Config_BuildingArea.SpecialFlag.Residence));
        I.cityWallSocietyPlanningArea =
            I.societyPlanningAreas.FirstOrDefault(a => a.specialFlag.HasFlag(Config_SocietyPlanningArea.SpecialFlag.CityWall));
        // Each building area maps to the planning areas whose buildingAreas entries name it
        // through value. An area that no planning area names gets an empty list.
        I.buildingAreaOfPlanningAreas =
            I.buildingAreas.ToDictionary(_buildingArea => _buildingArea, _buildingArea =>
                I.societyPlanningAreas.Where(a => a.buildingAreas.Any(b=>b.value == _buildingArea)).ToList());
    }
    
    /// <summary>
    /// Resources harvested from a resource node or produced by a beast's recipe are level 0.
    /// Otherwise the level is the lowest level among buildings that make the resource with a recipe
    /// that is neither tech-locked nor inefficient. It is -1 when no such building exists. This
    /// calls GetBuildingLevel, which calls back here, so production chains must end at nodes or
    /// beasts.
    /// </summary>
    private static int GetResourceLevel(Config_Resource _resource)
    {
        if(I.resourceNodes.Any(a=>a.resources.Any(b=>b.key==_resource)) || 
           I.beasts.Any(a=>a.recipe.results.Any(b=>b.key==_resource)))
            return 0;
        var buildings = I.buildings.Where(a => a.totalRecipes
            .Any(c=>!c.isTechLock && !c.isInefficient && c.results.Any(b => b.key == _resource))).ToList();
        if (buildings.Count > 0)
           return buildings.Min(a => GetBuildingLevel(a));  
        else
            return -1;
    }
    /// <summary>
    /// A building with no build resources is level 0. Otherwise its level is one above its
    /// highest-level build resource, and at least its base building's level. Example: build
    /// resources at levels 0 and 2 give 3, and a base building at level 4 raises the result to 4. A
    /// build resource at -1 contributes only 0.
    /// </summary>
    private static int GetBuildingLevel(Config_Building _building)
    {
        if (_building.buildResources.Count <= 0)
            return 0;
        int resourceLevel = _building.GetBuildResources(null).Max(a => GetResourceLevel(a.key)) + 1;
        int baseLevel = _building.isBaseBuilding ? -1 : GetBuildingLevel(_building.baseBuilding);
        return Mathf.Max(resourceLevel,baseLevel);
    }
    /// <summary>
    /// The result is the highest of three values: the building requirement, the resource costs, and
    /// the previous occupation's level. Any part that does not apply counts as -1, and an
    /// occupation that needs no building counts 0 for the building part.
    /// </summary>
    private static int GetOccupationLevel(Config_Occupation _occupation)
    {
        int bladeLevel = -1;
        if (!_occupation.isNeedBuilding)
        {
            bladeLevel = 0;
        }
        else
        {
            // Takes the cheapest building that offers a seat for this occupation. If the
            // occupation needs a building but none has a seat for it, Min on the empty set throws.
            bladeLevel = I.buildings.Where(a => a.occupationSeats.Exists(b => b.config == _occupation))
                .Min(a => GetBuildingLevel(a));
        }
        int resourceLevel = -1;
        var costs = _occupation.resourceCosts;
        if (costs.Count > 0)
        {
            resourceLevel = costs.Max(a => GetResourceLevel(a.key));
        }

       
        // Non-base occupations inherit at least the level of lastOccupation, computed recursively
        // back to a base occupation.
        int baseLevel = _occupation.isBaseOccupation ? -1 : GetOccupationLevel(_occupation.lastOccupation);
        return Mathf.Max(bladeLevel,resourceLevel,baseLevel);
    }
    void IConfigStorage.RefreshStorage()
    {
    }
}
