/*
 * Keeps the registry of every simulated unit (humans, beasts, buildings, resource nodes,
 * derivants, ships and rituals), indexed by id, by world and, for the main world only, by config
 * or faith. Spawn methods draw each new id from a per-kind counter. ChangeWorld moves a unit
 * between world lists, main-world indexes and the map, and AddUnit, RemoveUnit and Init all go
 * through it. Each logic frame, LogicUpdate moves main-world units and hands periodic updates to
 * tickers, and DayUpdate runs daily logic and then prunes long-idle beasts and derivants from side
 * worlds. Create must run before everything else because it builds the per-world lists. Saving
 * writes chunked unit files plus one index file, and loading runs DeserializeId to create empty
 * units by id, then Deserialize to fill them and rebuild every index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using UnityEngine;
using UnityEngine.Serialization;

public class UnitControl
{
    /// <summary>
    /// Size of each kind's id range. Every counter below starts at a different multiple of this
    /// value, which keeps ids of different kinds from colliding and lets IdToUnit tell the kind
    /// from the number alone. For example, the first beast gets 20000000 and the first ship gets
    /// 60000000.
    /// </summary>
    public const int                UNIT_MAX_COUNT = 10000000;
    public       int                humanIdCounter = 1 * UNIT_MAX_COUNT;
    public       int                beastIdCounter = 2 * UNIT_MAX_COUNT;
    public       int                buildingIdCounter = 3 * UNIT_MAX_COUNT;
    public       int                resourceNodeIdCounter = 4 * UNIT_MAX_COUNT;
    public       int                derivantIdCounter = 5 * UNIT_MAX_COUNT;
    public       int                shipIdCounter = 6 * UNIT_MAX_COUNT;
    public       int                ritualIdCounter = 7 * UNIT_MAX_COUNT;

    public static UnitControl       I { get; set; }
    /// <summary>
    /// Sums the human lists of every world, not only the main world. Humans in side worlds are
    /// counted too, including preset humans that Init places in the god world.
    /// </summary>
    public        int                SpawnHumanCount => worldHumans.Sum(a => a.Value.Count);
    /// <summary>
    /// Id-keyed lookups, one per kind. AddUnit and DeserializeId fill them and RemoveUnit empties
    /// them. IdToUnit resolves ids through them, and Serialize walks them to decide which units are
    /// saved, so a unit missing here is not saved.
    /// </summary>
    public Dictionary<int, Human>                humanDict          = new Dictionary<int, Human>();
    public Dictionary<int, Beast>                beastDict          = new Dictionary<int, Beast>();
    public Dictionary<int, Building>             buildingDict       = new Dictionary<int, Building>();
    public Dictionary<int, ResourceNode>         resourceNodeDict   = new Dictionary<int, ResourceNode>();
    public Dictionary<int, Derivant>             derivantDict       = new Dictionary<int, Derivant>();
    public Dictionary<int, Ship>                 shipDict           = new Dictionary<int, Ship>();
    public Dictionary<int, Ritual>               ritualDict         = new Dictionary<int, Ritual>();
    /// <summary>
    /// Per-world lists, one per kind, here and in the world dictionaries declared below. Create
    /// gives every configured world an empty list. ChangeWorld removes a unit from its old list
    /// before adding it to the new one, so a unit sits in at most one world list at a time.
    /// </summary>
    public Dictionary<Config_World, List<Human>> worldHumans        = new Dictionary<Config_World, List<Human>>();
    /// <summary>
    /// Scans all worlds for the non-preset human with the most child relationships. The comparison
    /// is strict, so on a tie the first human found in enumeration order wins. With no qualifying
    /// human the result is (null, 0). Preset humans are excluded by searching presetHumanDict's
    /// values, a linear search done once per human.
    /// </summary>
    public (Human human, int count) MaxChildrenHuman
    {
        get
        {
            int    maxChildrenCount = 0;
            Human  maxChildrenHuman = null;
            foreach (var pair in worldHumans)
            {
                foreach (Human human in pair.Value)
                {
                    if (human.socialBehaviorHandler.childRelationships.Count == 0) continue;
                    if (presetHumanDict.Values.Contains(human)) continue;
                    int childrenCount = human.socialBehaviorHandler.childRelationships.Count();
                    if (childrenCount > maxChildrenCount)
                    {
                        maxChildrenCount = childrenCount;
                        maxChildrenHuman = human;
                    }
                }
            }

            return (maxChildrenHuman, maxChildrenCount);
        }
    }
    /// <summary>
    /// Oldest non-preset human across all worlds. Preset humans are recognised here by presetHuman
    /// being set, not by looking them up in presetHumanDict. Only an age above 0 can win, so if
    /// every age is 0 the result is (null, 0), and ties keep the first human found.
    /// </summary>
    public (Human human, int age) MaxAgeHuman
    {
        get
        {
            int    maxAge    = 0;
            Human  maxAgeHuman = null;
            foreach (var pair in worldHumans)
            {
                foreach (Human human in pair.Value)
                {
                    if (human.presetHuman != null) continue;
                    int age = human.attributeHandler.Age;
                    if (age > maxAge)
                    {
                        maxAge    = age;
                        maxAgeHuman = human;
                    }
                }
            }

            return (maxAgeHuman, maxAge);
        }
    }
    /// <summary>
    /// Human with the highest killHumanCount across all worlds. Unlike the two properties above,
    /// this one does not skip preset humans. A count of 0 never wins, so (null, 0) means that no
    /// human in any world list has a kill.
    /// </summary>
    public (Human human, int killHumanCount) MaxKillHuman
    {
        get
        {
            int    maxKillHumanCount = 0;
            Human  maxKillHuman = null;
            foreach (var pair in worldHumans)
            {
                foreach (Human human in pair.Value)
                {
                    int killHumanCount = human.killHumanCount;
                    if (killHumanCount > maxKillHumanCount)
                    {
                        maxKillHumanCount = killHumanCount;
                        maxKillHuman = human;
                    }
                }
            }

            return (maxKillHuman, maxKillHumanCount);
        }
    }
    /// <summary>
    /// Builds a new dictionary on every read that counts dead humans per damage source. Only dead
    /// humans still present in some world list are counted, because the scan goes through
    /// worldHumans and not humanDict. For example, two humans dead from one source and one from
    /// another give two entries, with counts 2 and 1.
    /// </summary>
    public Dictionary<DamageSourceType, int> DeadHumans
    {
        get
        {
            Dictionary<DamageSourceType, int> deadHumans = new Dictionary<DamageSourceType, int>();
            foreach (var pair in worldHumans)
            {
                foreach (Human human in pair.Value)
                {
                    if (human.unitHandler.LifeStatus != LifeStatus.Dead) continue;
                    if (deadHumans.ContainsKey(human.unitHandler.damageSourceType))
                    {
                        deadHumans[human.unitHandler.damageSourceType]++;
                    }
                    else
                    {
                        deadHumans.Add(human.unitHandler.damageSourceType, 1);
                    }
                }
            }

            return deadHumans;
        }
    }
    public Dictionary<Config_World, List<Beast>>           worldBeasts       = new Dictionary<Config_World, List<Beast>>();
    public Dictionary<Config_World, List<Building>>        worldBuildings    = new Dictionary<Config_World, List<Building>>();
    public Dictionary<Config_World, List<ResourceNode>>    worldResourceNodes = new Dictionary<Config_World, List<ResourceNode>>();
    public Dictionary<Config_World, List<Derivant>>        worldDerivants    = new Dictionary<Config_World, List<Derivant>>();
    public Dictionary<Config_World, List<Ship>>            worldShips        = new Dictionary<Config_World, List<Ship>>();
    public Dictionary<Config_World, List<Ritual>>          worldRituals      = new Dictionary<Config_World, List<Ritual>>();
    /// <summary>
    /// Main-world indexes by faith and by config. ChangeWorld adds to and removes from them only
    /// when the main world is the new or the old world, so units in side worlds never appear in
    /// them. For that reason GetBeastCount, GetResourceNodeCount and GetAllFaithHumans only see the
    /// main world.
    /// </summary>
    public Dictionary<Config_Faith, List<Human>>           worldFaithHumanDict    = new Dictionary<Config_Faith, List<Human>>();
    public Dictionary<Config_Beast, List<Beast>>           worldBeastDict    = new Dictionary<Config_Beast, List<Beast>>();
    /// <summary>
    /// Resource nodes use a HashSet, unlike the lists of the other indexes, so a node appears at
    /// most once per config entry.
    /// </summary>
    public Dictionary<Config_ResourceNode,HashSet<ResourceNode>> worldResourceNodeDict = new Dictionary<Config_ResourceNode,HashSet<ResourceNode>>();
    public Dictionary<Config_Derivant,List<Derivant>>            worldDerivantDict = new Dictionary<Config_Derivant, List<Derivant>>();
    
    // Tick
    public DynamicListTicker humanTicker                = new DynamicListTicker();
    public DynamicListTicker beastTicker                = new DynamicListTicker();
    public DynamicListTicker buildingTicker             = new DynamicListTicker();
    public DynamicListTicker resourceNodeTicker         = new DynamicListTicker();
    public DynamicListTicker derivantTicker             = new DynamicListTicker();
    public DynamicListTicker shipTicker                 = new DynamicListTicker();
    public DynamicListTicker ritualTicker               = new DynamicListTicker();
    /// <summary>
    /// These two tickers walk activeBuildingList and activeResourceNodeList rather than a world
    /// list, and LogicUpdate drives them in the F5 group.
    /// </summary>
    public DynamicListTicker activeBuildingTicker       = new DynamicListTicker();
    public DynamicListTicker activeResourceNodeTicker   = new DynamicListTicker();
    /// <summary>
    /// Seconds accumulated by ViewUpdate since the last sprite-sheet step. It is reset to 0 each
    /// time the step runs.
    /// </summary>
    public      float        viewAccTime;
    public const float        ANIM_UPDATE_DELTA = 0.1f;
    /// <summary>
    /// Maps each preset config to the human spawned for it. Init fills it, Deserialize rebuilds it
    /// by id, GetPresetHuman reads it, and MaxChildrenHuman uses its values to leave preset humans
    /// out.
    /// </summary>
    public Dictionary<Config_PresetHuman, Human> presetHumanDict = new Dictionary<Config_PresetHuman, Human>();
    #region 逻辑帧缓存数据

    /// <summary>
    /// Each active set is held twice. The dictionary stores the logic hour of the last activation,
    /// which is used for expiry. The list is what the active ticker walks. ActiveBuilding,
    /// ActiveResourceNode and the expiry in LogicUpdate always add to or remove from both together.
    /// </summary>
    public Dictionary<Building, float>    activeBuildingDict     = new Dictionary<Building, float>();
    public List<Building>                 activeBuildingList     = new List<Building>();
    public Dictionary<ResourceNode, float> activeResourceNodeDict = new Dictionary<ResourceNode, float>();
    public List<ResourceNode>             activeResourceNodeList = new List<ResourceNode>();

    #endregion

    #region 需要保存的数据

    /// <summary>
    /// Target population per beast config, computed in Init from config weights and map size. It is
    /// saved and restored with the rest of the data rather than recomputed on load.
    /// </summary>
    public Dictionary<Config_Beast, int> beastMaxCountDict = new Dictionary<Config_Beast, int>();

    #endregion

    #region 排序
    
    /// <summary>
    /// Logic-hour ticker created in Create. LogicUpdate uses it for the record that runs once per
    /// 24 logic hours.
    /// </summary>
    private Ticker              m_recordTicker;
    
    #endregion
    
    /// <summary>
    /// Unit sets held by reference. Serialize writes the first three as id lists, and Deserialize
    /// resolves them back through IdToUnit.
    /// </summary>
    public HashSet<UnitBase> warUnits                             = new HashSet<UnitBase>();
    public HashSet<UnitBase> residentTipUnits                     = new HashSet<UnitBase>();
    public HashSet<UnitBase> outscreenTipUnits                    = new HashSet<UnitBase>();
    public HashSet<UnitBase> godAbilityCantSelectUnits            = new HashSet<UnitBase>();

    #region 初始化

    /// <summary>
    /// Must run before Init, LogicUpdate, DayUpdate or any ChangeWorld. All of these index the
    /// per-world dictionaries by world config and throw on a world that is not a key.
    /// </summary>
    public void Create()
    {
        I = this;
        // Each configured world gets a fresh empty list for every kind, replacing whatever the
        // dictionaries held. ToDictionary throws if the world table holds the same config twice.
        worldHumans         = ConfigTables.I.worlds.ToDictionary(a => a, _ => new List<Human>());
        worldBeasts         = ConfigTables.I.worlds.ToDictionary(a => a, _ => new List<Beast>());
        worldBuildings      = ConfigTables.I.worlds.ToDictionary(a => a, _ => new List<Building>());
        worldResourceNodes  = ConfigTables.I.worlds.ToDictionary(a => a, _ => new List<ResourceNode>());
        worldDerivants      = ConfigTables.I.worlds.ToDictionary(a => a, _ => new List<Derivant>());
        worldShips          = ConfigTables.I.worlds.ToDictionary(a => a, _ => new List<Ship>());
        worldRituals        = ConfigTables.I.worlds.ToDictionary(a => a, _ => new List<Ritual>());
        m_recordTicker      = new Ticker(Level.LogicHour);
    }

    public void Init()
    {
        // Each preset human is spawned straight into the god world, so it never passes through the
        // empty or main world here. presetHumanDict.Add throws if two presets share a config.
        ConfigTables.I.presetHumans.ForEach(a =>
        {
            Human human = SpawnPresetHuman(a);
            ChangeWorld(human, Config_Level.I.godWorld);
            presetHumanDict.Add(a, human);
        });
        float totalWeight = ConfigTables.I.beasts.Sum(a => a.weight);
        // Each config's cap is its share of the total weight, scaled by maxBeastEachSize and by
        // the map's width times height, then rounded. For example, weight 1 out of a total of 4,
        // with maxBeastEachSize 2 on a 100 by 50 map, gives 0.25 × 2 × 5000 = 2500.
        beastMaxCountDict = ConfigTables.I.beasts.ToDictionary(a => a, a => Mathf.RoundToInt((a.weight / totalWeight) * Config_Level.I.maxBeastEachSize * Level.I.processNodeData.mapSize.mapSize.x * Level.I.processNodeData.mapSize.mapSize.y));
    }

    #endregion

    #region Ticker

    /// <summary>
    /// Units per save chunk file, by kind. Deserialize must divide by the same sizes to know how
    /// many chunk files to read back. Changing one value here without the other side leaves chunks
    /// unread or looks for files that were never written.
    /// </summary>
    private const int CHUNK_SIZE_RESOURCE_NODE = 100000;
    private const int CHUNK_SIZE_NORMAL = 5000;
    private const int CHUNK_SIZE_HUMAN = 1000;

    /// <summary>
    /// 根据单位数量缩放周期逻辑更新间隔（线性插值）
    /// 当数量低于 1500 时使用原始间隔，超过 3000 时间隔翻倍
    /// </summary>
    /// <param name="mainWorldUnitCount">主世界单位数量</param>
    /// <param name="baseUpdateCycleHour">配置表中的基础周期小时数</param>
    /// <returns></returns>
    public static float GetCycleUpdateTriggerHourScaledByCount(int mainWorldUnitCount, float baseUpdateCycleHour)
    {
        // For example, 2250 units gives t = 0.5 and an interval of base × 1.5. 1500 units or fewer
        // keep the base, and 3000 or more give base × 2.
        if (mainWorldUnitCount <= 1500) return baseUpdateCycleHour;
        if (mainWorldUnitCount >= 3000) return baseUpdateCycleHour * 2f;
        // 1500~3000 之间线性插值：数量越多，间隔逐渐拉长至 2 倍
        float t = (mainWorldUnitCount - 1500f) / 1500f;
        return baseUpdateCycleHour * Mathf.Lerp(1f, 2f, t);
    }

    /// <summary>
    /// 与 GetCycleUpdateTriggerHourScaledByCount 相同的缩放逻辑，但使用家庭数量阈值
    /// 当数量低于 1000 时使用原始间隔，超过 2000 时间隔翻倍
    /// </summary>
    /// <param name="familyCount">当前家庭数量</param>
    /// <param name="baseUpdateCycleHour">配置表中的基础周期小时数</param>
    /// <returns></returns>
    public static float GetFamilyCycleUpdateTriggerHourScaledByCount(int familyCount, float baseUpdateCycleHour)
    {
        // The lower threshold reuses CHUNK_SIZE_HUMAN, which is 1000, and this matches the 1000 in
        // the interpolation below. Changing the chunk size would shift this threshold as well. For
        // example, 1500 families gives base × 1.5.
        if (familyCount <= CHUNK_SIZE_HUMAN) return baseUpdateCycleHour;
        if (familyCount >= 2000) return baseUpdateCycleHour * 2f;
        float t = (familyCount - 1000f) / 1000f;
        return baseUpdateCycleHour * Mathf.Lerp(1f, 2f, t);
    }

    /// <summary>
    /// Called per rendered frame. Does nothing unless the graphics quality enables unit view
    /// detail. Every animal body gets its view update on each call, but sprite sheets only advance
    /// once more than 0.1 seconds have built up.
    /// </summary>
    public void ViewUpdate()
    {
        if (!Game.I.graphicsQuality.withUnitViewDetail) return;
        HashSet<AnimalBody> animalBodies = UnitViewHandler.animalBodys;
        foreach (var animalBody in animalBodies)
        {
            animalBody.ViewUpdate();
        }

        // The whole accumulated time is passed on and then reset to 0, so any part above 0.1 is
        // not carried over. For example, at 0.04 seconds per frame the sums are 0.04, 0.08 and
        // then 0.12, which passes 0.1 and advances the sprite sheets by 0.12.
        viewAccTime += Level.deltaTime;
        if (viewAccTime > ANIM_UPDATE_DELTA)
        {
            // Computed once for every body in this step. It is true whenever
            // PlayerControl.I.IsDistance_0_3 is false.
            bool isFar = !PlayerControl.I.IsDistance_0_3;
            foreach (var animalBody in animalBodies)
            {
                animalBody.spriteSheet.ViewUpdate(viewAccTime, isFar);
            }
            viewAccTime = 0;
        }
    }

    /// <summary>
    /// Runs one logic frame for the main world. Movement runs every frame, and periodic logic is
    /// spread over frames by the tickers. Each unit is wrapped in try/catch, so one failing unit is
    /// logged and the rest keep updating. When Game.IsProfile is set, each group runs only while
    /// its F1 to F5 key is held.
    /// </summary>
    public void LogicUpdate()
    {
        // Only main-world units are moved and cycle-updated here. Units in any other world get no
        // logic update from this method.
        var worldConfig = Config_Level.I.mainWorld;
        
        //移动
        if(!Game.IsProfile || Input.GetKey(KeyCode.F1))
        {
            // Movement runs for every main-world human on every logic frame, apart from the
            // tickers that pace the periodic logic below.
            foreach (var human in worldHumans[worldConfig])
            {
                try
                {
                    human.moveBehaviorHandler.OnLogicUpdate();
                }
                catch (Exception e)
                {
                    // The view object is passed to Debug.LogException as context, so the log entry
                    // can point at the unit's scene object. It is null when the unit has no view.
                    Debug.LogException(e, human.unitLinker.unitViewHandler?.unitView);
                }
            }
        }

        if(!Game.IsProfile || Input.GetKey(KeyCode.F2))
        {
            // Beasts, derivants and ships share the F2 movement group. Buildings, resource nodes
            // and rituals have no movement step.
            foreach (var beast in worldBeasts[worldConfig])
            {
                try
                {
                    beast.moveBehaviorHandler.OnLogicUpdate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, beast.unitLinker.unitViewHandler?.unitView);
                }
            }
            foreach (var derivant in worldDerivants[worldConfig])
            {
                try
                {
                    derivant.moveBehaviorHandler.OnLogicUpdate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, derivant.unitLinker.unitViewHandler?.unitView);
                }
            }
            foreach (var ship in worldShips[worldConfig])
            {
                try
                {
                    ship.moveBehaviorHandler.OnLogicUpdate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, ship.unitLinker.unitViewHandler?.unitView);
                }
            }
        }
        
        if(!Game.IsProfile || Input.GetKey(KeyCode.F3))
        {
            // 根据主世界单位数量动态缩放逻辑帧更新频率（人类）
            var period = GetCycleUpdateTriggerHourScaledByCount(worldHumans[worldConfig].Count, Config_Level.I.humanUnitConfig.updateCycleHour);
            // The period grows with the main-world human count, so each human's cycle interval
            // stretches as population rises. The count is read before the tick, so humans added or
            // removed during the tick do not change this frame's period.
            humanTicker.Tick(worldHumans[worldConfig], Level.LogicHour, period, a =>
            {
                try
                {
                    // The ticker may reach units that left the main world since the last tick, so
                    // only units still in it are updated.
                    if(a.unitHandler.world == worldConfig)a.CycleUpdate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, a.unitLinker.unitViewHandler?.unitView);
                }
            });
        }

        // The F4 group holds the cycle updates of beasts, buildings, derivants, ships and rituals.
        // Each sits in its own block so that its period variable stays local.
        if(!Game.IsProfile || Input.GetKey(KeyCode.F4))
        {
            {
                // 根据主世界单位数量动态缩放逻辑帧更新频率（普通动物）
                var period = GetCycleUpdateTriggerHourScaledByCount(worldBeasts[worldConfig].Count, Config_Level.I.beastUnitConfig.updateCycleHour);
                // Beasts use the same count scaling as humans, based on the number of main-world
                // beasts and their own configured cycle.
                beastTicker.Tick(worldBeasts[worldConfig], Level.LogicHour, period, a =>
                {
                    try
                    {
                        if(a.unitHandler.world == worldConfig)a.CycleUpdate();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, a.unitLinker.unitViewHandler?.unitView);
                    }
                });
            }
            {
                // Buildings here get the sleep variant of the cycle update, on a fixed period with
                // no count scaling. The active variant runs only for buildings in
                // activeBuildingList, in the F5 group below.
                buildingTicker.Tick(worldBuildings[worldConfig], Level.LogicHour, Config_Level.I.buildingUnitConfig.updateCycleHour, a =>
                {
                    try
                    {
                        if(a.unitHandler.world == worldConfig)a.CycleUpdate_Sleep();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, a.unitLinker.unitViewHandler?.unitView);
                    }
                });
            }
            {
                // 根据主世界单位数量动态缩放逻辑帧更新频率（神格）
                var period = GetCycleUpdateTriggerHourScaledByCount(worldDerivants[worldConfig].Count, Config_Level.I.derivantUnitConfig.updateCycleHour);
                // Derivants use count scaling based on the number of main-world derivants.
                derivantTicker.Tick(worldDerivants[worldConfig], Level.LogicHour, period, a =>
                {
                    try
                    {
                        if(a.unitHandler.world == worldConfig)a.CycleUpdate();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, a.unitLinker.unitViewHandler?.unitView);
                    }
                });
            }
            {
                // Ships and rituals use the fixed periods from their configs, not scaled by count.
                shipTicker.Tick(worldShips[worldConfig], Level.LogicHour, Config_Level.I.shipUnitConfig.updateCycleHour, a =>
                {
                    try
                    {
                        if(a.unitHandler.world == worldConfig)a.CycleUpdate();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, a.unitLinker.unitViewHandler?.unitView);
                    }
                });
            }
            {
                ritualTicker.Tick(worldRituals[worldConfig], Level.LogicHour, Config_Level.I.ritualUnitConfig.updateCycleHour, a =>
                {
                    try
                    {
                        if(a.unitHandler.world == worldConfig)a.CycleUpdate();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, a.unitLinker.unitViewHandler?.unitView);
                    }
                });
            }
        }
        
        // The F5 group updates only the active sets, which hold units activated through
        // ActiveBuilding and ActiveResourceNode.
        if(!Game.IsProfile || Input.GetKey(KeyCode.F5))
        {
            // Active resource nodes are updated on their own cycle. A node drops out once
            // activeUpdateCycleHour has passed since it was last activated, counted from the
            // timestamp that ActiveResourceNode refreshes.
            activeResourceNodeTicker.Tick(activeResourceNodeList, Level.LogicHour, Config_Level.I.resouceNodeUnitConfig.updateCycleHour, a =>
            {
                try
                {
                    // The cycle update runs before the expiry check, so an expiring node still
                    // gets one last update. For example, a node activated at hour 100 with
                    // activeUpdateCycleHour 24 leaves both collections at the first tick after
                    // hour 124.
                    a.CycleUpdate();
                    // activeResourceNodeDict[a] throws if a node is in the list but not in the
                    // dict. That exception is caught and logged per node, so the two collections
                    // must be added to and removed from together.
                    if (activeResourceNodeDict[a] + Config_Level.I.resouceNodeUnitConfig.activeUpdateCycleHour < Level.I.hourTime)
                    {
                        activeResourceNodeDict.Remove(a);
                        activeResourceNodeList.Remove(a);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e, a.unitLinker.unitViewHandler?.unitView);
                }
            });
            // Buildings use activeUpdateCycleHour both as the ticker period and as the expiry
            // window. Resource nodes above are ticked on updateCycleHour instead.
            activeBuildingTicker.Tick(activeBuildingList, Level.LogicHour, Config_Level.I.buildingUnitConfig.activeUpdateCycleHour, a =>
            {
                try
                {
                    a.CycleUpdate_Active();
                    // Same expiry rule as for resource nodes: a building drops out once
                    // activeUpdateCycleHour has passed since ActiveBuilding last stamped it.
                    // ActiveBuilding can re-add it later.
                    if (activeBuildingDict[a] + Config_Level.I.buildingUnitConfig.activeUpdateCycleHour < Level.I.hourTime)
                    {
                        activeBuildingDict.Remove(a);
                        activeBuildingList.Remove(a);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e, a.unitLinker.unitViewHandler?.unitView);
                }
            });
        }
        
        // Runs once every 24 logic hours and builds a string of counts for the main world: humans,
        // then each beast kind.
        m_recordTicker.Tick(24, () =>
        {
            string strLog    = Level.I.dayTime + "\n";
            strLog += $"人类数量;{worldHumans[Config_Level.I.mainWorld].Count}\n";
            foreach (var beast in ConfigTables.I.beasts)
            {
                strLog += $"{beast.displayName}数量;{worldBeasts[Config_Level.I.mainWorld].Where(a => a.config == beast).Count()}\n";
            }
        });
    }

    /// <summary>
    /// Daily update, followed by cleanup of side worlds. Each list is copied with ToArray because
    /// OnDayUpdate may change world membership while the loop runs.
    /// </summary>
    public void DayUpdate()
    {
        // Main-world units get their daily update in this order: humans, beasts, resource nodes,
        // buildings, derivants, ships, rituals. An exception is logged for its unit and the loop
        // goes on.
        foreach (var human in worldHumans[Config_Level.I.mainWorld].ToArray())
        {
            try
            {
                human.OnDayUpdate();
            }
            catch (Exception e)
            {
                Debug.LogException(e, human.unitLinker.unitViewHandler?.unitView);
            }
        }
        foreach (var beast in worldBeasts[Config_Level.I.mainWorld].ToArray())
        {
            try
            {
                beast.OnDayUpdate();
            }
            catch (Exception e)
            {
                Debug.LogException(e, beast.unitLinker.unitViewHandler?.unitView);
            }
        }

        foreach (var resourceNode in worldResourceNodes[Config_Level.I.mainWorld].ToArray())
        {
            try
            {
                resourceNode.OnDayUpdate();
            }
            catch (Exception e)
            {
                Debug.LogException(e, resourceNode.unitLinker.unitViewHandler?.unitView);
            }
        }

        foreach (var building in worldBuildings[Config_Level.I.mainWorld].ToArray())
        {
            try
            {
                building.OnDayUpdate();
            }
            catch (Exception e)
            {
                Debug.LogException(e, building.unitLinker.unitViewHandler?.unitView);
            }
        }

        foreach (var derivant in worldDerivants[Config_Level.I.mainWorld].ToArray())
        {
            try
            {
                derivant.OnDayUpdate();
            }
            catch (Exception e)
            {
                Debug.LogException(e, derivant.unitLinker.unitViewHandler?.unitView);
            }
        }

        foreach (var ship in worldShips[Config_Level.I.mainWorld].ToArray())
        {
            try
            {
                ship.OnDayUpdate();
            }
            catch (Exception e)
            {
                Debug.LogException(e, ship.unitLinker.unitViewHandler?.unitView);
            }
        }
        foreach (var ritual in worldRituals[Config_Level.I.mainWorld].ToArray())
        {
            try
            {
                ritual.OnDayUpdate();
            }
            catch (Exception e)
            {
                Debug.LogException(e, ritual.unitLinker.unitViewHandler?.unitView);
            }
        }
        // Declared here but assigned further down. The local functions below capture them, so the
        // compiler checks that each is assigned before any call that reads it, which fixes the
        // order of the steps that follow.
        HashSet<UnitBase> beConnected;
        List<UnitBase>    needRemoveUnit;
        // Units that have spent this many days in a side world get their references cleared.
        // Unconnected beasts and derivants at or above this age are removed.
        int clearDay = 20;
        // Clears long-held data from a unit that has been in its current world for exactly
        // clearDay days. It clears event logs, social histories, the diaries of humans and
        // relationships. The unit itself stays in the world and is not removed.
        void               TryClearData(UnitBase _unit, bool _saveSpecialRelationship)
        {
            // Equality, not a threshold, so the clearing happens once, on the day the count
            // reaches 20.
            if (_unit.unitLinker.unitHandler.EnterWorldDay == clearDay)
            {//脱离时间太长切换世界则通用引用都清理吧
                _unit.unitLinker.animalHandler.eventLogs.Release();
                // Humans keep their relationships marked with a SpecialRelationship and drop the
                // rest. Other kinds lose every relationship list.
                if (_saveSpecialRelationship)
                {
                    // ToArray lets entries be removed from relationshipDict while iterating over
                    // it.
                    foreach (var i in _unit.unitLinker.socialBehaviorHandler.relationshipDict.ToArray())
                    {
                        // Only entries whose SpecialRelationship is None are dropped. Any other
                        // value keeps the entry, together with the reference to its target unit.
                        if (i.Value.SpecialRelationship == SpecialRelationship.None)
                        {
                            _unit.unitLinker.socialBehaviorHandler.relationshipDict.Remove(i.Key);
                        }
                    }
                }
                else
                {
                    // Other kinds lose the parent, couple and child lists as well as the
                    // relationship dictionary, so they no longer refer to any unit socially.
                    _unit.unitLinker.socialBehaviorHandler.relationshipDict.Clear();
                    _unit.unitLinker.socialBehaviorHandler.parentRelationships.Clear();
                    _unit.unitLinker.socialBehaviorHandler.coupleRelationships.Clear();
                    _unit.unitLinker.socialBehaviorHandler.childRelationships.Clear();
                }
                // Social histories are cleared for every kind, whatever _saveSpecialRelationship
                // is.
                _unit.unitLinker.socialBehaviorHandler.socialHistories.Clear();
                if (_unit is Human human)
                {
                    human.diaryHandler.diaryDataDict.Clear();
                }
            }
        }

        // Adds to beConnected every unit that _unit refers to: relationship targets, current mood
        // targets, range mood targets, embryo children and, for a derivant, its source and pet
        // owner. Any unit named this way by a unit in any world is kept by the removal pass below.
        void               AddConnection(UnitBase _unit)
        {
            var unit = _unit;
            if (unit.unitLinker.socialBehaviorHandler != null)
            {
                foreach (var relationship in unit.unitLinker.socialBehaviorHandler.relationshipDict.Keys)
                {
                    beConnected.Add(relationship);
                }
                foreach (var mood in unit.unitLinker.socialBehaviorHandler.currentMoodDict.Keys)
                {
                    beConnected.Add(mood);
                }
                foreach (var mood in unit.unitLinker.socialBehaviorHandler.rangeMoodTargets)
                {
                    beConnected.Add(mood.Item1);
                }
            }

            // animalHandler may be null. Children held by an embryo count as connected, so they
            // are not pruned while they are listed there.
            if (unit.unitLinker.animalHandler?.embryo != null)
            {
                foreach (var child in unit.unitLinker.animalHandler.embryo.children)
                {
                    beConnected.Add(child);
                }
            }

            if (unit is Derivant derivant)
            {
                // The derivant's source and owner are what get protected here, not the derivant. A
                // derivant is kept only if some other unit refers to it.
                if (derivant.source != null)beConnected.Add(derivant.source);
                if (derivant.petBehaviorHandler.owner != null)beConnected.Add(derivant.petBehaviorHandler.owner);
            }
        }

        // Clearing covers side worlds only and runs before the connection pass. References dropped
        // today therefore no longer protect their targets in the same call. Humans keep their
        // special relationships, so the units they mark that way stay protected.
        foreach (Config_World world in ConfigTables.I.worlds)
        {
            if(world == Config_Level.I.mainWorld)continue;
            foreach (var human in worldHumans[world])
            {
                TryClearData(human, true);
            }
            foreach (var beast in worldBeasts[world])
            {
                TryClearData(beast, false);
            }
            foreach (var derivant in worldDerivants[world])
            {
                TryClearData(derivant, false);
            }
        }

        //收集所有单位关联的单位，无引用且脱离过久的则移除
        beConnected = new HashSet<UnitBase>();
        // Connections come from humans, beasts and derivants in every world, the main world
        // included. A side-world beast that a main-world human still has a relationship with is
        // kept. Buildings, resource nodes, ships and rituals add no connections.
        foreach (List<Human> humans in worldHumans.Values)
        {
            foreach (Human human in humans)
            {
                AddConnection(human);
            }
        }

        foreach (List<Beast> beasts in worldBeasts.Values)
        {
            foreach (Beast beast in beasts)
            {
                AddConnection(beast);
            }
        }

        foreach (List<Derivant> derivants in worldDerivants.Values)
        {
            foreach (Derivant derivant in derivants)
            {
                AddConnection(derivant);
            }
        }

        needRemoveUnit = new List<UnitBase>();
        // Only beasts and derivants in side worlds are removal candidates. Humans are never
        // removed here.
        foreach (Config_World world in ConfigTables.I.worlds)
        {
            if (world == Config_Level.I.mainWorld) continue;
            foreach (Beast beast in worldBeasts[world])
            {
                // Removal uses at least clearDay days, while clearing uses exactly clearDay. A
                // beast is cleared and, if nothing refers to it, removed in the same call. For
                // example, a side-world beast at day 25 that no unit names is removed.
                if (beast.unitLinker.unitHandler.EnterWorldDay < clearDay) continue;
                if (beConnected.Contains(beast)) continue;
                needRemoveUnit.Add(beast);
            }
            foreach (Derivant derivant in worldDerivants[world])
            {
                // Derivants follow the same rule as beasts. A derivant whose source still exists
                // is not protected by that source, because connections only point from the
                // derivant to the source.
                if (derivant.unitLinker.unitHandler.EnterWorldDay < clearDay) continue;
                if (beConnected.Contains(derivant)) continue;
                needRemoveUnit.Add(derivant);
            }
        }

        // Removal is done after collecting, because RemoveUnit changes the world lists that were
        // being iterated above.
        foreach (UnitBase unit in needRemoveUnit)
        {
            RemoveUnit(unit);
        }
    }

    #endregion
    
    #region 活跃

    /// <summary>
    /// 单位进入主世界（看不见情况下也需要计算比如经济什么的）
    /// </summary>
    /// <param name="_building"></param>
    public void ActiveBuilding(Building _building)
    {
        // Repeated activation only refreshes the timestamp, which keeps the list free of
        // duplicates.
        if (activeBuildingDict.ContainsKey(_building))
        {
            activeBuildingDict[_building] = Level.I.hourTime;
            return;
        }
        activeBuildingDict.Add(_building, Level.I.hourTime);
        activeBuildingList.Add(_building);
    }
    
    /// <summary>
    /// 单位进入主世界（看不见情况下也需要计算比如经济什么的）
    /// </summary>
    /// <param name="_resourceNode"></param>
    public void ActiveResourceNode(ResourceNode _resourceNode)
    {
        // Same pattern as ActiveBuilding. A repeat call only moves the timestamp forward, which
        // extends the node's active window before LogicUpdate drops it.
        if (activeResourceNodeDict.ContainsKey(_resourceNode))
        {
            activeResourceNodeDict[_resourceNode] = Level.I.hourTime;
            return;
        }
        activeResourceNodeDict.Add(_resourceNode, Level.I.hourTime);
        activeResourceNodeList.Add(_resourceNode);
    }

    #endregion
    
    #region 生成

    /// <summary>
    /// 只进行数据相关的生成，不会初始化位置信息
    /// </summary>
    /// <param name="_unit"></param>
    public void AddUnit(UnitBase _unit)
    {
        // OnAwake runs before the unit is indexed or placed in any world. The dictionary Add
        // throws if the id is already registered, so an id can be added again only after
        // RemoveUnit has dropped it.
        _unit.unitLinker.unitHandler.OnAwake();
        switch (_unit)
        {
            case Human human:
                I.humanDict.Add(_unit.ID, human);
                break;
            case Beast beast:
                I.beastDict.Add(_unit.ID, beast);
                break;
            case ResourceNode resourceNode:
                I.resourceNodeDict.Add(_unit.ID, resourceNode);
                break;
            case Building building:
                I.buildingDict.Add(_unit.ID, building);
                break;
            case Derivant derivant:
                I.derivantDict.Add(_unit.ID, derivant);
                break;
            case Ship ship:
                I.shipDict.Add(_unit.ID, ship);
                break;
            case Ritual ritual:
                I.ritualDict.Add(_unit.ID, ritual);
                break;
        }

        // The unit is parked in the empty world, not the main world. ChangeWorld records the entry
        // hour, registers the position on that world's map and fires the world-change events for
        // this placement.
        ChangeWorld(_unit, Config_Level.I.emptyWorld);
    }
    
    /// <summary>
    /// Removes the unit from its dictionary, detaches it from its world, then destroys it.
    /// OnDestroy runs last so the world change still sees a live unit.
    /// </summary>
    public void RemoveUnit(UnitBase _unit)
    {
        // Only the dictionary of the unit's own kind is touched. An id that is not present is
        // ignored by Remove.
        switch (_unit)
        {
            case Human:
                I.humanDict.Remove(_unit.ID);
                break;
            case Beast:
                I.beastDict.Remove(_unit.ID);
                break;
            case ResourceNode:
                I.resourceNodeDict.Remove(_unit.ID);
                break;
            case Building:
                I.buildingDict.Remove(_unit.ID);
                break;
            case Derivant:
                I.derivantDict.Remove(_unit.ID);
                break;
            case Ship:
                I.shipDict.Remove(_unit.ID);
                break;
            case Ritual:
                I.ritualDict.Remove(_unit.ID);
                break;
        }
        // Passing null detaches the unit from its world list, from the main-world indexes and from
        // the map, without adding it to any world.
        ChangeWorld(_unit, null);
        _unit.unitLinker.unitHandler.OnDestroy();
    }

    /// <summary>
    /// Beasts, resource nodes and derivants match only on the same config. Any two humans match,
    /// and any two ships match. Buildings and rituals fall through to false even against
    /// themselves, and so does a null _one.
    /// </summary>
    public bool IsSameSpecies(UnitBase _one, UnitBase _two)
    {
        switch (_one)
        {
            case Beast beast:
                return _two is Beast beast1 && beast.config == beast1.config;
            case Human:
                return _two is Human;
            case ResourceNode resourceNode:
                return _two is ResourceNode node && resourceNode.config == node.config;
            case Derivant derivant:
                return _two is Derivant derivant1 && derivant.config == derivant1.config;
            case Ship:
                return _two is Ship;
        }
        return false;
    }

    /// <summary>
    /// 只进行数据相关的生成，不会初始化位置信息
    /// </summary>
    /// <param name="_pos">生成位置（牵扯到是否靠近海）</param>
    /// <param name="_resourceNodeConfig"></param>
    /// <param name="_isInit">是否为初始化状态/导入</param>
    /// <param name="_callback">Awake调用后，或一些事情发生前执行</param>
    public void SpawnResourceNode(Vector2Int _pos, Config_ResourceNode _resourceNodeConfig, bool _isInit, OnceEffectCallback _callback = null)
    {
        // The method returns nothing, so _callback is the only way for the caller to get the new
        // node. It is invoked after the node has been placed in the main world and healed.
        ResourceNode resourceNode = new ResourceNode
        {
            config = _resourceNodeConfig,
        };
        resourceNode.Create();
        // The id is taken by post-increment before unitLinker.Init, so Init already sees the final
        // id. The first node gets 40000000 and the counter moves to 40000001.
        resourceNode.unitHandler.id = resourceNodeIdCounter++;
        resourceNode.unitLinker.Init();
        resourceNode.unitLinker.SpawnInMainWorld(_pos, _isInit);
        resourceNode.unitLinker.HealAllStatus();
        _callback?.OnSpawn(resourceNode);
    }

    /// <summary>
    /// 直接生成一个新建筑
    /// </summary>
    /// <param name="_pos"></param>
    /// <param name="_config"></param>
    /// <returns></returns>
    public Building SpawnNewBuilding(Vector2Int _pos, Config_Building _config)
    {
        // Placed in the main world with _isInit false. Unlike SpawnResourceNode and
        // SpawnNewRitual, no HealAllStatus call follows.
        Building building = new Building
        {
            config = _config,
        };
        building.Create();
        building.unitHandler.id = buildingIdCounter++;
        building.unitLinker.Init();
        building.unitLinker.SpawnInMainWorld(_pos, false);
        return building;
    }

    public Human SpawnNewHuman()
    {
        // Builds a random human as data only. It is not placed in the main world here. healthMax
        // is fixed at 100, and charm, strength, wisdom and happiness are each drawn with Range(10,
        // 80) from the level's random source.
        Human human = new Human();
        human.Create();
        human.attributeHandler.healthMax = 100;
        human.attributeHandler.charm     = Level.I.levelRandom.Range(10, 80);
        human.attributeHandler.strength  = Level.I.levelRandom.Range(10, 80);
        human.attributeHandler.wisdom    = Level.I.levelRandom.Range(10, 80);
        human.attributeHandler.happiness = Level.I.levelRandom.Range(10, 80);
        // Lifetime is spread by ±20% around the configured value. For example, 100 gives
        // Range(-20, 20) + 100.
        human.attributeHandler.lifetime  = Level.I.levelRandom.Range(-Config_Level.I.humanLifetime / 5, Config_Level.I.humanLifetime / 5) + Config_Level.I.humanLifetime; //+-20%
        // Age depends on the lifetime set just above and on the age config whose score is 0, so
        // lifetime has to be set first.
        human.attributeHandler.age = ConfigTables.I.GetRandomAge(human.unitLinker.GetGeneralLifeTime(), human.attributeHandler.Lifetime, ConfigTables.I.ages.Find(a => a.score == 0));
        human.unitHandler.id                         = humanIdCounter++;
        // Every entry of animalGenders has the same weight, 1. The first-name pool below filters
        // by this gender, so it must be chosen first.
        human.unitHandler.gender                     = Config_Level.I.animalGenders.Choose(_ => 1, Level.I.levelRandom);
        // Last names come from entries not marked isOutPool, each with equal weight.
        human.lastName = ConfigTables.I.lastNames.Where(a => !a.isOutPool).Choose(_ => 1, Level.I.levelRandom);
        // Falls back to all in-pool names when none match the gender.
        var freeFirstNames = ConfigTables.I.firstNames.Where(a => !a.isOutPool && a.gender == human.unitHandler.gender).ToList();
        if (freeFirstNames.Count <= 0)
            freeFirstNames = ConfigTables.I.firstNames.Where(a => !a.isOutPool).ToList();
        human.firstName = freeFirstNames.Choose(_ => 1, Level.I.levelRandom);
        human.unitLinker.Init();
        return human;
    }

    /// <summary>
    /// Age is drawn from Lifetime as it stands after Create, because this method does not set a
    /// lifetime itself. Gender and id come next, and placement in a world is left to the caller.
    /// </summary>
    public Beast SpawnNewBeast(Config_Beast _config)
    {
        Beast beast = new Beast
        {
            config = _config,
        };
        beast.Create();
        beast.attributeHandler.age = ConfigTables.I.GetRandomAge(beast.unitLinker.GetGeneralLifeTime(), beast.attributeHandler.Lifetime, ConfigTables.I.ages.Find(a => a.score == 0));
        beast.unitHandler.gender   = Config_Level.I.animalGenders.Choose(_ => 1, Level.I.levelRandom);
        beast.unitHandler.id       = beastIdCounter++;
        beast.unitLinker.Init();
        return beast;
    }

    /// <summary>
    /// Source and config are set before Create, and the starting faith is copied from the config.
    /// DayUpdate treats the source as connected to this derivant, which keeps the source from being
    /// pruned.
    /// </summary>
    public Derivant SpawnNewDerivant(UnitBase _source,Config_Derivant _config)
    {
        Derivant derivant = new Derivant
        {
            source = _source,
            config = _config,
        };
        derivant.Create();
        derivant.unitHandler.id             = derivantIdCounter++;
        derivant.attributeHandler.currentFaith = _config.faith;
        derivant.unitLinker.Init();
        return derivant;
    }

    /// <summary>
    /// _port may be null, which is what SpawnTransportShip passes. The ship is not placed in any
    /// world here.
    /// </summary>
    public Ship SpawnNewShip(Config_Ship _config, Building _port)
    {
        Ship ship = new Ship
        {
            config = _config,
        };
        ship.Create();
        ship.unitHandler.id = shipIdCounter++;
        ship.port           = _port;
        ship.unitLinker.Init();
        return ship;
    }

    public Ship SpawnTransportShip(Vector2Int _targetPos)
    {
        // Spawns a temporary ship at the map edge nearest to the target. The axis on which the
        // target is farther from the map centre decides which edge. The spawn is jittered by up to
        // ±10 tiles on the other axis before clamping.
        Vector2Int size      = (Vector2Int)Map.I.BoundsInt.size;
        // center is the target's offset from the map centre. For example, on a 200 by 100 map the
        // target (180, 40) gives (80, -10). Since |80| > |-10|, x becomes 199, and y stays at 40
        // plus the jitter.
        Vector2Int center    = _targetPos - size / 2;
        Vector2Int targetPos = _targetPos + Vector2Int.RoundToInt(Level.I.levelRandom.NextVector2(-Vector2Int.one, Vector2Int.one) * 10);

        if (Mathf.Abs(center.x) > Mathf.Abs(center.y))
        {
            targetPos.x = center.x > 0 ? size.x - 1 : 0;
        }
        else
        {
            targetPos.y = center.y > 0 ? size.y - 1 : 0;
        }
        // Built from the level's ship config with no port. It is placed and healed, takes the
        // spawn tile as its idle position and is marked temporary.
        Ship transportShip = SpawnNewShip(Config_Level.I.shipConfig, null);
        transportShip.unitLinker.SpawnInMainWorld(targetPos,true);
        transportShip.unitLinker.HealAllStatus();
        transportShip.idlePos  = targetPos;
        transportShip.isTemp = true;
        MultiLandPath.LandGroup landGroup            = Map.I.multiLandPath.GetLandGroup(targetPos);
        MultiLandPath.LandGroup targetLandGroup = Map.I.multiLandPath.GetLandGroup(_targetPos);
        // Picks the land door closest to the target. Doors that lead into the target's own land
        // group get a −10000 bias so they always win over doors of other groups.
        var (groupLandDoor, _) = landGroup.portals.Values.SelectMany(a => a.landDoors).MinOf(a => ((a.Key == targetLandGroup ? -10000 : 0) + Vector2IntExtend.CrossDistance(_targetPos - a.Value.point)), true);
        LandDoor  landDoor      = groupLandDoor.Value;
        // The trip runs from a water-layer door on the spawn tile to the chosen land door, and
        // transport starts at once.
        TrafficDispatchSystem.I.NewTrip(new LandDoor(targetPos, TilemapLayer.Water, targetPos, TilemapLayer.Water), landDoor, transportShip).StartTransport();
        return transportShip;
    }

    /// <summary>
    /// Returns the end of a path of at most 100 steps from the unload point to a tile whose
    /// connected walkable area reaches 50 tiles. It returns the default value if no such path is
    /// found. checkedPoses is shared across candidates, so tiles already flooded from one candidate
    /// are not flooded again.
    /// </summary>
    public Vector2Int GetUnitUnloadPos(Vector2Int _shipUnloadPos)
    {
        HashSet<Vector2Int> checkedPoses = new HashSet<Vector2Int>();
        return Map.I.FindPath(_shipUnloadPos,
            a =>
            {
                // Tiles already flooded from an earlier candidate return false at once. For
                // example, a candidate on a 30-tile island floods all 30 tiles and fails, and any
                // later candidate on that island fails with no new flood.
                if (checkedPoses.Contains(a)) return false;
                HashSet<Vector2Int> pathPoses = new HashSet<Vector2Int>() { a };
                int                 landCount = 0;
                while (pathPoses.Count > 0)
                {
                    Vector2Int check = pathPoses.First();
                    pathPoses.Remove(check);
                    checkedPoses.Add(check);
                    // Blocked tiles are marked as checked but are neither counted nor expanded, so
                    // the flood stays on walkable ground.
                    if (!Map.I.IsMoveHardBlock(check, TilemapLayer.Ground))
                    {
                        // The flood stops as soon as 50 walkable tiles are counted, so a large
                        // landmass is never flooded in full.
                        if (++landCount >= 50)
                        {
                            return true;
                        }
                        foreach (Vector2Int dir in Map.FOUR_DIRS)
                        {
                            Vector2Int pos = check + dir;
                            if (checkedPoses.Contains(pos)) continue;
                            pathPoses.Add(pos);
                        }
                    }
                }
                // The queue ran dry below 50 walkable tiles, so this candidate's area is too
                // small.
                return false;
            },(Func<Vector2Int, bool>)null,Map.FOUR_DIRS,Vector2Int.one,100).LastOrDefault();
    }
    
    /// <summary>
    /// Same order of steps as SpawnNewBuilding, plus HealAllStatus after placement. Ids start at
    /// 70000000.
    /// </summary>
    public Ritual SpawnNewRitual(Vector2Int _pos, Config_Ritual _config)
    {
        Ritual ritual = new Ritual
        {
            config = _config,
        };
        ritual.Create();
        ritual.unitHandler.id = ritualIdCounter++;
        ritual.unitLinker.Init();
        ritual.unitLinker.SpawnInMainWorld(_pos, false);
        ritual.unitLinker.HealAllStatus();
        return ritual;
    }

    /// <summary>
    /// Copies the preset's values instead of rolling them, and health and healthMax both take the
    /// preset health. Faith devotions are applied before unitLinker.Init and features after it. The
    /// human is left without a world, and Init moves it into the god world.
    /// </summary>
    public Human SpawnPresetHuman(Config_PresetHuman _humanConfig)
    {
        Human human = new Human();
        human.Create();
        human.lastName                               = _humanConfig.lastName;
        human.firstName                              = _humanConfig.firstName;
        human.attributeHandler.healthMax             = human.attributeHandler.health = _humanConfig.health;
        human.attributeHandler.charm                 = _humanConfig.charm;
        human.attributeHandler.strength              = _humanConfig.strength;
        human.attributeHandler.wisdom                = _humanConfig.wisdom;
        human.attributeHandler.happiness             = _humanConfig.happiness;
        human.attributeHandler.lifetime              = _humanConfig.lifetime;
        human.attributeHandler.age                   = _humanConfig.age;
        human.unitHandler.id                         = humanIdCounter++;
        human.unitHandler.gender                     = _humanConfig.gender;
        // Setting presetHuman marks the human as preset, and MaxAgeHuman uses this mark to skip
        // it.
        human.presetHuman = _humanConfig;
        foreach (var faithDevotion in _humanConfig.spawnFaithDevotions)
        {
            human.unitLinker.attributeHandler.ModifyFaithDevotion(faithDevotion.key, faithDevotion.value,true);
        }
        human.unitLinker.Init();
        foreach (var feature in _humanConfig.spawnFeatures)
        {
            human.unitLinker.featureHandler.TryAddFeafure(feature);
        }
        return human;
    }

    #endregion

    #region 获取单位

    /// <summary>
    /// Returns a new list. Humans appear in the order of _worlds and then in the order of each
    /// world's list.
    /// </summary>
    public List<Human> GetAllHumans(List<Config_World> _worlds, Func<Human, bool> _filter = null)
    {
        List<Human> humans = new List<Human>();
        foreach (Config_World world in _worlds)
        {
            // A null filter matches every unit. Each world in _worlds must be a key, or the lookup
            // throws.
            humans.AddRange(I.worldHumans[world].Where(a => _filter?.Invoke(a) ?? true).ToList());
        }

        return humans;
    }

    public List<Beast> GetAllBeasts(List<Config_World> _worlds, Func<Beast, bool> _filter = null)
    {
        List<Beast> beasts = new List<Beast>();
        foreach (Config_World world in _worlds)
        {
            beasts.AddRange(I.worldBeasts[world].Where(a => _filter?.Invoke(a) ?? true).ToList());
        }

        return beasts;
    }

    /// <summary>
    /// _filter has no default here but may still be passed as null, which matches every node.
    /// </summary>
    public List<ResourceNode> GetAllResourceNodes(List<Config_World> _worlds, Func<ResourceNode, bool> _filter)
    {
        List<ResourceNode> resourceNodes = new List<ResourceNode>();
        foreach (Config_World world in _worlds)
        {
            resourceNodes.AddRange(I.worldResourceNodes[world].Where(a => _filter?.Invoke(a) ?? true).ToList());
        }

        return resourceNodes;
    }

    public List<Building> GetAllBuildings(List<Config_World> _worlds, Func<Building, bool> _filter)
    {
        List<Building> buildings = new List<Building>();
        foreach (Config_World world in _worlds)
        {
            buildings.AddRange(I.worldBuildings[world].Where(a => _filter?.Invoke(a) ?? true).ToList());
        }

        return buildings;
    }

    public List<Derivant> GetAllDerivants(List<Config_World> _worlds, Func<Derivant, bool> _filter = null)
    {
        List<Derivant> derivants = new List<Derivant>();
        foreach (Config_World world in _worlds)
        {
            derivants.AddRange(I.worldDerivants[world].Where(a => _filter?.Invoke(a) ?? true).ToList());
        }

        return derivants;
    }

    public List<Ship> GetAllShips(List<Config_World> _worlds, Func<Ship, bool> _filter)
    {
        List<Ship> ships = new List<Ship>();
        foreach (Config_World world in _worlds)
        {
            ships.AddRange(I.worldShips[world].Where(a => _filter?.Invoke(a) ?? true).ToList());
        }

        return ships;
    }
    
    public List<Ritual> GetAllRituals(List<Config_World> _worlds, Func<Ritual, bool> _filter)
    {
        List<Ritual> rituals = new List<Ritual>();
        foreach (Config_World world in _worlds)
        {
            rituals.AddRange(I.worldRituals[world].Where(a => _filter?.Invoke(a) ?? true).ToList());
        }

        return rituals;
    }

    /// <summary>
    /// The same filter is applied to every kind, so it must accept any UnitBase.
    /// </summary>
    public List<UnitBase> GetAllUnits(List<Config_World> _worlds, Func<UnitBase, bool> _filter)
    {
        List<UnitBase> result = new List<UnitBase>();
        result.AddRange(GetAllBuildings(_worlds, _filter));
        result.AddRange(GetAllResourceNodes(_worlds, _filter));
        result.AddRange(GetAllHumans(_worlds, _filter));
        result.AddRange(GetAllBeasts(_worlds, _filter));
        result.AddRange(GetAllDerivants(_worlds, _filter));
        result.AddRange(GetAllShips(_worlds, _filter));
        result.AddRange(GetAllRituals(_worlds, _filter));
        return result;
    }

    /// <summary>
    /// Each flag set in _basicType adds that kind's units, so a combined value gathers several
    /// kinds, in the same order as the overload above.
    /// </summary>
    public List<UnitBase> GetAllUnits(List<Config_World> _worlds, UnitBasicType _basicType, Func<UnitBase, bool> _filter = null)
    {
        List<UnitBase> result = new List<UnitBase>();
        if (_basicType.HasFlag(UnitBasicType.Building))
        {
            result.AddRange(GetAllBuildings(_worlds, _filter));
        }

        if (_basicType.HasFlag(UnitBasicType.ResourceNode))
        {
            result.AddRange(GetAllResourceNodes(_worlds, _filter));
        }

        if (_basicType.HasFlag(UnitBasicType.Human))
        {
            result.AddRange(GetAllHumans(_worlds, _filter));
        }

        if (_basicType.HasFlag(UnitBasicType.Beast))
        {
            result.AddRange(GetAllBeasts(_worlds, _filter));
        }

        if (_basicType.HasFlag(UnitBasicType.Derivant))
        {
            result.AddRange(GetAllDerivants(_worlds, _filter));
        }

        if (_basicType.HasFlag(UnitBasicType.Ship))
        {
            result.AddRange(GetAllShips(_worlds, _filter));
        }
        
        if (_basicType.HasFlag(UnitBasicType.Ritual))
        {
            result.AddRange(GetAllRituals(_worlds, _filter));
        }

        return result;
    }

    /// <summary>
    /// 指定世界单位数量
    /// </summary>
    /// <param name="_world"></param>
    /// <param name="_basicType"></param>
    /// <returns></returns>
    public int GetUnitCount(Config_World _world,UnitBasicType _basicType)
    {
        // Matches whole values only, so a value that combines several flags falls to the default
        // case and returns 0. _world must be a key of the world lists, or the lookup throws.
        switch (_basicType)
        {
            case UnitBasicType.Building:
                return I.worldBuildings[_world].Count;
            case UnitBasicType.ResourceNode:
                return I.worldResourceNodes[_world].Count;
            case UnitBasicType.Human:
                return I.worldHumans[_world].Count;
            case UnitBasicType.Beast:
                return I.worldBeasts[_world].Count;
            case UnitBasicType.Derivant:
                return I.worldDerivants[_world].Count;
            case UnitBasicType.Ship:
                return I.worldShips[_world].Count;
            case UnitBasicType.Ritual:
                return I.worldRituals[_world].Count;
            default:
                return 0;
        }
    }

    /// <summary>
    /// 指定世界符合条件的单位数量是否达到请求数量
    /// </summary>
    /// <param name="_unitSelector"></param>
    /// <param name="_requestCount"></param>
    /// <param name="_filter"></param>
    /// <returns></returns>
    public bool IsUnitCountBigger(UnitSelector _unitSelector, int _requestCount, Func<UnitBase, bool> _filter = null)
    {
        // Tells whether at least _requestCount units pass both the selector and the filter, and
        // stops at the match that reaches the count. Kinds are scanned as humans, beasts,
        // buildings, resource nodes, derivants, ships, rituals. With _requestCount of 0 or less,
        // any single match returns true, but no match at all returns false.
        List<Config_World> worlds = _unitSelector.Worlds;
        if (_unitSelector.basicType.HasFlag(UnitBasicType.Human))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Human human in I.worldHumans[world])
                {
                    if (!human.unitLinker.SelectUnit(_unitSelector)) continue;
                    // With no filter, !null is null and ?? false keeps the unit. With a filter,
                    // the unit is skipped when the filter returns false.
                    if (!_filter?.Invoke(human) ?? false) continue;
                    // For example, with _requestCount 3, the third match brings it to 0 and the
                    // method returns true without scanning the rest.
                    if (--_requestCount <= 0) return true;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.Beast))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Beast beast in I.worldBeasts[world])
                {
                    if (!beast.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(beast) ?? false) continue;
                    if (--_requestCount <= 0) return true;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.Building))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Building building in I.worldBuildings[world])
                {
                    if (!building.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(building) ?? false) continue;
                    if (--_requestCount <= 0) return true;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.ResourceNode))
        {
            foreach (Config_World world in worlds)
            {
                foreach (ResourceNode resourceNode in I.worldResourceNodes[world])
                {
                    if (!resourceNode.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(resourceNode) ?? false) continue;
                    if (--_requestCount <= 0) return true;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.Derivant))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Derivant derivant in I.worldDerivants[world])
                {
                    if (!derivant.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(derivant) ?? false) continue;
                    if (--_requestCount <= 0) return true;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.Ship))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Ship ship in I.worldShips[world])
                {
                    if (!ship.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(ship) ?? false) continue;
                    if (--_requestCount <= 0) return true;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.Ritual))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Ritual ritual in I.worldRituals[world])
                {
                    if (!ritual.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(ritual) ?? false) continue;
                    if (--_requestCount <= 0) return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// 指定世界符合条件的单位数量是否不超过请求数量
    /// </summary>
    /// <param name="_unitSelector"></param>
    /// <param name="_requestCount"></param>
    /// <param name="_filter"></param>
    /// <returns></returns>
    public bool IsUnitCountLess(UnitSelector _unitSelector, int _requestCount, Func<UnitBase, bool> _filter = null)
    {
        // Counts matches until they pass _requestCount, so true means at most _requestCount units
        // match. For example, with _requestCount 2 the third match returns false at once. Filter
        // handling and kind order are the same as in IsUnitCountBigger.
        int matchCount = 0;
        List<Config_World> worlds = _unitSelector.Worlds;
        if (_unitSelector.basicType.HasFlag(UnitBasicType.Human))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Human human in I.worldHumans[world])
                {
                    if (!human.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(human) ?? false) continue;
                    if (++matchCount > _requestCount) return false;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.Beast))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Beast beast in I.worldBeasts[world])
                {
                    if (!beast.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(beast) ?? false) continue;
                    if (++matchCount > _requestCount) return false;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.Building))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Building building in I.worldBuildings[world])
                {
                    if (!building.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(building) ?? false) continue;
                    if (++matchCount > _requestCount) return false;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.ResourceNode))
        {
            foreach (Config_World world in worlds)
            {
                foreach (ResourceNode resourceNode in I.worldResourceNodes[world])
                {
                    if (!resourceNode.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(resourceNode) ?? false) continue;
                    if (++matchCount > _requestCount) return false;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.Derivant))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Derivant derivant in I.worldDerivants[world])
                {
                    if (!derivant.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(derivant) ?? false) continue;
                    if (++matchCount > _requestCount) return false;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.Ship))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Ship ship in I.worldShips[world])
                {
                    if (!ship.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(ship) ?? false) continue;
                    if (++matchCount > _requestCount) return false;
                }
            }
        }

        if (_unitSelector.basicType.HasFlag(UnitBasicType.Ritual))
        {
            foreach (Config_World world in worlds)
            {
                foreach (Ritual ritual in I.worldRituals[world])
                {
                    if (!ritual.unitLinker.SelectUnit(_unitSelector)) continue;
                    if (!_filter?.Invoke(ritual) ?? false) continue;
                    if (++matchCount > _requestCount) return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Reads the main-world index, so beasts in side worlds are not counted. A config with no entry
    /// gives 0.
    /// </summary>
    public int GetBeastCount(Config_Beast _beast)
    {
        return I.worldBeastDict.GetValueOrDefault(_beast)?.Count ?? 0;
    }
    
    public int GetResourceNodeCount(Config_ResourceNode _resourceNode)
    {
        return I.worldResourceNodeDict.GetValueOrDefault(_resourceNode)?.Count ?? 0;
    }

    /// <summary>
    /// Main-world humans of a faith, taken from the index that ChangeWorld and OnHumanFaithChange
    /// maintain.
    /// </summary>
    public List<Human> GetAllFaithHumans(Config_Faith _faith)
    {
        return I.worldFaithHumanDict.GetValueOrCreate(_faith);
    }

    #endregion

    #region 世界状态

    /// <summary>
    /// Moves a unit between worlds, where null on either side means none. The unit is removed from
    /// the old world's list and map position first, then added to the new one, and the world-change
    /// event and UnitChange fire in every case. The per-config indexes (faith, beast, resource
    /// node, derivant) only track units in the main world, so they are updated only when the main
    /// world is the old or the new one.
    /// </summary>
    public void ChangeWorld(UnitBase _unit, Config_World _newWorld)
    {
        // Moving a unit to the world it is already in still removes and re-adds it, fires the
        // events and resets its entry hour.
        Config_World oldWorld = _unit.World;
        if (oldWorld != null)
        {//脱离原来的世界
            switch (_unit)
            {
                case Human human:
                    I.worldHumans[oldWorld].Remove(human);
                    if (oldWorld == Config_Level.I.mainWorld)
                    {
                        // Leaving the main world takes the human out of its faith entry. Entering
                        // it below adds the human back under its current faith.
                        OnHumanFaithChange(human, human.attributeHandler.currentFaith, null);
                    }
                    break;
                case Beast beast:
                    I.worldBeasts[oldWorld].Remove(beast);
                    if (oldWorld == Config_Level.I.mainWorld)
                    {
                        worldBeastDict.RemoveItem(beast.config, beast);
                    }
                    break;
                case Building building:
                    I.worldBuildings[oldWorld].Remove(building);
                    break;
                // Resource node lists use swap-remove. The last element is moved into the removed
                // node's slot and takes over its listIndex, then the tail is dropped, so removal
                // is O(1) and listIndex stays equal to the position in the list. This relies on
                // listIndex being set when the node is added below. If the node is itself last, it
                // is written over its own slot and then removed, which still works. An empty list
                // would throw on list[last].
                case ResourceNode resourceNode:
                {
                    var list  = I.worldResourceNodes[oldWorld];
                    int last  = list.Count - 1;
                    var value = list[last];
                    value.listIndex = resourceNode.listIndex;
                    list[resourceNode.listIndex]   = value;
                    list.RemoveAt(last);
                    if (oldWorld == Config_Level.I.mainWorld)
                    {
                        worldResourceNodeDict.RemoveItem(resourceNode.config, resourceNode);
                    }
                    break;
                }
                case Derivant derivant:
                    I.worldDerivants[oldWorld].Remove(derivant);
                    if (oldWorld == Config_Level.I.mainWorld)
                    {
                        worldDerivantDict.RemoveItem(derivant.config, derivant);
                    }
                    break;
                case Ship ship:
                    I.worldShips[oldWorld].Remove(ship);
                    break;
                case Ritual ritual:
                    I.worldRituals[oldWorld].Remove(ritual);
                    break;
            }
            // The position is cleared from the old world's map before world is set to null,
            // because ChangePos takes the world explicitly.
            Map.I.ChangePos(oldWorld, _unit, _unit.unitLinker.GetPivotPos());
            // With a null _newWorld, the unit is left with world set to null, as RemoveUnit needs.
            _unit.unitLinker.unitHandler.world = null;
        }

        if (_newWorld != null)
        {
            switch (_unit)
            {
                case Human human:
                    I.worldHumans[_newWorld].Add(human);
                    if (_newWorld == Config_Level.I.mainWorld)
                    {
                        OnHumanFaithChange(human, null, human.attributeHandler.currentFaith);
                    }
                    break;
                case Beast beast:
                    I.worldBeasts[_newWorld].Add(beast);
                    if (_newWorld == Config_Level.I.mainWorld)
                    {
                        worldBeastDict.AddItem(beast.config, beast);
                    }
                    break;
                case Building building:
                    I.worldBuildings[_newWorld].Add(building);
                    break;
                case ResourceNode resourceNode:
                    var list = I.worldResourceNodes[_newWorld];
                    // Records the slot before adding so that the swap-remove above can find the
                    // node without searching the list.
                    resourceNode.listIndex = list.Count;
                    list.Add(resourceNode);
                    if (_newWorld == Config_Level.I.mainWorld)
                    {
                        worldResourceNodeDict.AddItem(resourceNode.config, resourceNode);
                    }
                    break;
                case Derivant derivant:
                    I.worldDerivants[_newWorld].Add(derivant);
                    if (_newWorld == Config_Level.I.mainWorld)
                    {
                        worldDerivantDict.AddItem(derivant.config, derivant);
                    }
                    break;
                case Ship ship:
                    I.worldShips[_newWorld].Add(ship);
                    break;
                case Ritual ritual:
                    I.worldRituals[_newWorld].Add(ritual);
                    break;
            }

            _unit.unitLinker.unitHandler.world = _newWorld;
            // The time of entering a world is stored as whole hours, cut down from the float
            // hourTime.
            _unit.unitLinker.unitHandler.enterWorldHourTime = (int)Level.I.hourTime;
            // Here the old position is null and the pivot is the new position. In the old-world
            // call above, the pivot was passed as the old position instead.
            Map.I.ChangePos(_newWorld, _unit, null, _unit.unitLinker.GetPivotPos());
        }
        // The event and UnitChange fire in every case, even when the old and new world are both
        // null.
        _unit.unitLinker.Invoke(UnitEventType.WorldChange);
        _unit.unitLinker.UnitChange();
    }

    /// <summary>
    /// Raises intimacy in both directions for every pair. For example, 4 humans give 6 pairs and 12
    /// updates.
    /// </summary>
    public void OnHumanCoCreated(List<Human> _humans)
    {
        // b starts at a + 1, so each pair is visited once and no human is paired with itself. A
        // list of 0 or 1 humans changes nothing.
        for (int a = 0; a < _humans.Count; a++)
        {
            for (int b = a + 1; b < _humans.Count; b++)
            {
                _humans[a].socialBehaviorHandler.GetOrCreateRelationship(_humans[b]).ModifyCultivateIntimacy(Config_Level.I.coCreatedIntimacy);
                _humans[b].socialBehaviorHandler.GetOrCreateRelationship(_humans[a]).ModifyCultivateIntimacy(Config_Level.I.coCreatedIntimacy);
            }
        }
    }

    /// <summary>
    /// Moves a human between entries of the main-world faith index. ChangeWorld passes null as the
    /// last faith on entering and null as the current faith on leaving, so either side may be null.
    /// </summary>
    public void OnHumanFaithChange(Human _human, Config_Faith _lastFaith, Config_Faith _currentFaith)
    {
        if (_lastFaith != null)
        {
            I.worldFaithHumanDict.RemoveItem(_lastFaith, _human);
        }
        if (_currentFaith != null)
        {
            I.worldFaithHumanDict.AddItem(_currentFaith, _human);
        }
    }
    
    /// <summary>
    /// Refreshes the status of views for humans in the faith index, for main-world derivants and
    /// for the faith-point buildings of every society. Human and derivant entries without a view
    /// are skipped.
    /// </summary>
    public void RefreshUnitViewType()
    {
        foreach (var faithHumanList in UnitControl.I.worldFaithHumanDict)
        {
            foreach (Human faithHuman in faithHumanList.Value)
            {
                if(faithHuman.unitViewHandler.unitView != null)faithHuman.unitViewHandler.unitView.RefreshStatus();
            }
        }
        
        foreach (Derivant derivant in UnitControl.I.worldDerivants[Config_Level.I.mainWorld])
        {
            if(derivant.unitViewHandler.unitView != null)derivant.unitViewHandler.unitView.RefreshStatus();
        }

        foreach (Society society in SocietyControl.I.societies)
        {
            foreach (Building faithPointBuilding in society.societyLinker.getFaithPointBuildings)
            {
                faithPointBuilding.unitViewHandler.unitView.RefreshStatus();
            }
        }
    }
    
    public UnitBase GetPresetHuman(Config_PresetHuman _presetHuman)
    {
        // Returns null for a config that has no spawned preset human.
        return I.presetHumanDict.GetValueOrDefault(_presetHuman);
    }

    /// <summary>
    /// Resolves an id to its unit by the range it falls in. Each kind's counter starts at a
    /// multiple of UNIT_MAX_COUNT and grows upward, so a human id lies between 10000000 and the
    /// current humanIdCounter, a beast id between 20000000 and beastIdCounter, and so on. The
    /// checks must stay in ascending order of the starting multiples, because each one only tests
    /// the upper bound. An id above ritualIdCounter throws, and an id inside a range but absent
    /// from its dictionary returns null.
    /// </summary>
    public UnitBase IdToUnit(int _id)
    {
        // For example, with humanIdCounter at 10000300, id 20000005 fails this check and is looked
        // up in beastDict, provided beastIdCounter is at least that high.
        if (_id <= I.humanIdCounter)
        {
            return I.humanDict.GetValueOrDefault(_id);
        }
        if (_id <= I.beastIdCounter)
        {
            return I.beastDict.GetValueOrDefault(_id);
        }
        if (_id <= I.buildingIdCounter)
        {
            return I.buildingDict.GetValueOrDefault(_id);
        }
        if (_id <= I.resourceNodeIdCounter)
        {
            return I.resourceNodeDict.GetValueOrDefault(_id);
        }
        if (_id <= I.derivantIdCounter)
        {
            return I.derivantDict.GetValueOrDefault(_id);
        }
        if (_id <= I.shipIdCounter)
        {
            return I.shipDict.GetValueOrDefault(_id);
        }
        if (_id <= I.ritualIdCounter)
        {
            return I.ritualDict.GetValueOrDefault(_id);
        }
        throw new IndexOutOfRangeException();
    }

    #endregion

    #region 序列反序列化

    /// <summary>
    /// Save index written by Serialize and read by both load passes. Protobuf identifies fields by
    /// their ProtoMember numbers, so those numbers must stay fixed for existing saves to load.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public int humanIdCounter;
        [ProtoMember(2)] public int beastIdCounter;
        [ProtoMember(3)] public int buildingIdCounter;
        [ProtoMember(4)] public int resourceNodeIdCounter;
        [ProtoMember(5)] public int derivantIdCounter;
        [ProtoMember(6)] public int shipIdCounter;
        [ProtoMember(7)] public int ritualIdCounter;

        /// <summary>
        /// Humans are saved by id alone. Beasts, buildings, resource nodes and derivants also store
        /// their serialized config, because DeserializeId sets the config before Create.
        /// </summary>
        [ProtoMember(10)] public List<int>                                 humanDict                = new List<int>();
        [ProtoMember(11)] public List<SerializableData<int, string>>      beastDict                = new List<SerializableData<int, string>>();
        [ProtoMember(12)] public List<SerializableData<int, string>>      buildingDict             = new List<SerializableData<int, string>>();
        [ProtoMember(13)] public List<SerializableData<int, string>>      resourceNodeDict         = new List<SerializableData<int, string>>();
        [ProtoMember(14)] public List<SerializableData<int, string>>      derivantDict             = new List<SerializableData<int, string>>();
        /// <summary>
        /// Ships and rituals keep their full data in this file instead of in chunk files.
        /// </summary>
        [ProtoMember(15)] public List<SerializableKeyValue<int, Ship.Data>>     shipDict                 = new List<SerializableKeyValue<int, Ship.Data>>();
        [ProtoMember(16)] public List<SerializableKeyValue<int, Ritual.Data>>    ritualDict               = new List<SerializableKeyValue<int, Ritual.Data>>();

        /// <summary>
        /// World lists and main-world indexes are saved as serialized config keys that map to unit
        /// ids in list order.
        /// </summary>
        [ProtoMember(20)] public List<SerializableKeyValue<string, List<int>>> worldHumans         = new List<SerializableKeyValue<string, List<int>>>();
        [ProtoMember(21)] public List<SerializableKeyValue<string, List<int>>> worldBeasts         = new List<SerializableKeyValue<string, List<int>>>();
        [ProtoMember(22)] public List<SerializableKeyValue<string, List<int>>> worldBuildings      = new List<SerializableKeyValue<string, List<int>>>();
        [ProtoMember(23)] public List<SerializableKeyValue<string, List<int>>> worldResourceNodes = new List<SerializableKeyValue<string, List<int>>>();
        [ProtoMember(24)] public List<SerializableKeyValue<string, List<int>>> worldDerivants      = new List<SerializableKeyValue<string, List<int>>>();
        [ProtoMember(25)] public List<SerializableKeyValue<string, List<int>>> worldShips          = new List<SerializableKeyValue<string, List<int>>>();
        [ProtoMember(26)] public List<SerializableKeyValue<string, List<int>>> worldRituals        = new List<SerializableKeyValue<string, List<int>>>();
        [ProtoMember(30)] public List<SerializableKeyValue<string, List<int>>> worldFaithHumanDict     = new List<SerializableKeyValue<string, List<int>>>();
        [ProtoMember(31)] public List<SerializableKeyValue<string, List<int>>> worldBeastDict          = new List<SerializableKeyValue<string, List<int>>>();
        [ProtoMember(32)] public List<SerializableKeyValue<string, List<int>>> worldResourceNodeDict   = new List<SerializableKeyValue<string, List<int>>>();
        [ProtoMember(33)] public List<SerializableKeyValue<string, List<int>>> worldDerivantDict       = new List<SerializableKeyValue<string, List<int>>>();
        /// <summary>
        /// Tickers are saved whole, so their progress carries over and is restored on load.
        /// </summary>
        [ProtoMember(40)] public DynamicListTicker                             humanTicker;
        [ProtoMember(41)] public DynamicListTicker                              beastTicker;
        [ProtoMember(42)] public DynamicListTicker                              buildingTicker;
        [ProtoMember(43)] public DynamicListTicker                              resourceNodeTicker;
        [ProtoMember(44)] public DynamicListTicker                              derivantTicker;
        [ProtoMember(45)] public DynamicListTicker                              shipTicker;
        [ProtoMember(46)] public DynamicListTicker                              ritualTicker;
        [ProtoMember(50)] public DynamicListTicker                              activeBuildingTicker;
        [ProtoMember(51)] public DynamicListTicker                              activeResourceNodeTicker;
        [ProtoMember(60)] public List<SerializableKeyValue<string, int>>        presetHumanDict        = new List<SerializableKeyValue<string, int>>();
        /// <summary>
        /// Active sets are saved as ids, with the activation hour kept for the dictionary entries.
        /// </summary>
        [ProtoMember(70)] public List<SerializableKeyValue<int, float>>               activeBuildingDict     = new List<SerializableKeyValue<int, float>>();
        [ProtoMember(72)] public List<int>                                            activeBuildingList     = new List<int>();
        [ProtoMember(73)] public List<SerializableKeyValue<int, float>>               activeResourceNodeDict = new List<SerializableKeyValue<int, float>>();
        [ProtoMember(74)] public List<int>                                            activeResourceNodeList = new List<int>();
        [ProtoMember(75)] public List<SerializableKeyValue<string, int>>        beastMaxCountDict      = new List<SerializableKeyValue<string, int>>();
        [ProtoMember(80)] public List<int>                                            warUnits                  = new List<int>();
        [ProtoMember(81)] public List<int>                                            residentTipUnits          = new List<int>();
        [ProtoMember(82)] public List<int>                                            outscreenTipUnits         = new List<int>();
    }

    /// <summary>
    /// Saves units in chunk files per kind: 1000 humans, 5000 beasts, buildings and derivants, and
    /// 100000 resource nodes per file, named chunk_0, chunk_1 and so on. The main Data file keeps
    /// the ids and configs needed to recreate the objects before the chunks are read. Progress
    /// spans 0 to 0.8 for humans and then narrower bands for the other kinds.
    /// </summary>
    public IEnumerable<Progress> Serialize(string _parentDirName)
    {
        // This is an iterator, so nothing is written until it is enumerated, and the main Data
        // file is saved only at the very end, after every chunk. The caller must enumerate it to
        // completion for a full save.
        string dirName = Path.Combine(_parentDirName, "UnitControl");
        
        Data   data    = new Data();
        data.humanIdCounter               = humanIdCounter;
        data.beastIdCounter               = beastIdCounter;
        data.buildingIdCounter            = buildingIdCounter;
        data.resourceNodeIdCounter        = resourceNodeIdCounter;
        data.derivantIdCounter            = derivantIdCounter;
        data.shipIdCounter                = shipIdCounter;
        data.ritualIdCounter              = ritualIdCounter;
        // Chunks are written in humanDict enumeration order, and Deserialize reads them back by
        // count alone. The chunk sizes here must match the ones used on load.
        data.humanDict                    = humanDict.Keys.ToList();
        {
            List<KeyValuePair<int, Human>> humanList = humanDict.ToList();
            // For example, 2500 humans give chunk_0 and chunk_1 with 1000 each and chunk_2 with
            // 500.
            for (int i = 0; i < humanList.Count; i += CHUNK_SIZE_HUMAN)
            {
                List<SerializableKeyValue<int, Human.Data>> chunk = new List<SerializableKeyValue<int, Human.Data>>(CHUNK_SIZE_HUMAN);
                int                                          end   = Mathf.Min(i + CHUNK_SIZE_HUMAN, humanList.Count);
                for (int j = i; j < end; j++)
                {
                    var human = humanList[j];
                    chunk.Add(new SerializableKeyValue<int, Human.Data>(human.Key ,human.Value.Serialize()));
                    // Progress is reported per unit and mapped into this kind's band, 0 to 0.8 for
                    // humans, so the loading bar stays monotonic across kinds.
                    yield return new Progress((float)j / humanList.Count, Config_LocalizedText.I.load_SerializationHuman.Text.Text, false).MapTo(0f, 0.8f);
                }
                int chunkIndex = i / CHUNK_SIZE_HUMAN;
                yield return new Progress((float)end / humanList.Count, Config_LocalizedText.I.load_SerializationHuman.Text.Text, true).MapTo(0f, 0.8f);
                // Each chunk file is written after its completion progress is reported, and the
                // chunk index is the start offset divided by the chunk size.
                ProtoBufTool.SaveFile(Path.Combine(dirName, "Human", "chunk_" + chunkIndex), new SerializableData<List<SerializableKeyValue<int, Human.Data>>>(chunk));
            }
        }
        yield return new Progress(0.8f, Config_LocalizedText.I.load_SerializationHuman.Text.Text, true);
        // From here on, Data stores each unit's config next to its id, and the full unit data goes
        // into chunk files under the kind's own folder.
        data.beastDict = beastDict.Select(a => new SerializableData<int, string>(a.Key, a.Value.config.Serialize())).ToList();
        {
            List<KeyValuePair<int, Beast>> beastList = beastDict.ToList();
            for (int i = 0; i < beastList.Count; i += CHUNK_SIZE_NORMAL)
            {
                List<SerializableKeyValue<int, Beast.Data>> chunk = new List<SerializableKeyValue<int, Beast.Data>>(CHUNK_SIZE_NORMAL);
                int                                          end   = Mathf.Min(i + CHUNK_SIZE_NORMAL, beastList.Count);
                for (int j = i; j < end; j++)
                {
                    var beast = beastList[j];
                    chunk.Add(new SerializableKeyValue<int, Beast.Data>(beast.Key ,beast.Value.Serialize()));
                    yield return new Progress((float)j / beastList.Count, Config_LocalizedText.I.load_SerializationBeast.Text.Text, false).MapTo(0.8f, 0.85f);
                }
                yield return new Progress((float)end / beastList.Count, Config_LocalizedText.I.load_SerializationBeast.Text.Text, true).MapTo(0.8f, 0.85f);
                ProtoBufTool.SaveFile(Path.Combine(dirName, "Beast", "chunk_" + (i / CHUNK_SIZE_NORMAL)), new SerializableData<List<SerializableKeyValue<int, Beast.Data>>>(chunk));
            }
        }
        yield return new Progress(0.85f, Config_LocalizedText.I.load_SerializationBeast.Text.Text, true);
        data.buildingDict = buildingDict.Select(a => new SerializableData<int, string>(a.Key, a.Value.config.Serialize())).ToList();
        {
            List<KeyValuePair<int, Building>> buildingList = buildingDict.ToList();
            for (int i = 0; i < buildingList.Count; i += CHUNK_SIZE_NORMAL)
            {
                List<SerializableKeyValue<int, Building.Data>> chunk = new List<SerializableKeyValue<int, Building.Data>>(CHUNK_SIZE_NORMAL);
                int                                             end   = Mathf.Min(i + CHUNK_SIZE_NORMAL, buildingList.Count);
                for (int j = i; j < end; j++)
                {
                    var building = buildingList[j];
                    chunk.Add(new SerializableKeyValue<int, Building.Data>(building.Key ,building.Value.Serialize()));
                    yield return new Progress((float)j / buildingList.Count, Config_LocalizedText.I.load_SerializationBuilding.Text.Text, false).MapTo(0.85f, 0.86f);
                }
                yield return new Progress((float)end / buildingList.Count, Config_LocalizedText.I.load_SerializationBeast.Text.Text, true).MapTo(0.85f, 0.86f);
                ProtoBufTool.SaveFile(Path.Combine(dirName, "Building", "chunk_" + (i / CHUNK_SIZE_NORMAL)), new SerializableData<List<SerializableKeyValue<int, Building.Data>>>(chunk));
            }
        }
        yield return new Progress(0.86f, Config_LocalizedText.I.load_SerializationBuilding.Text.Text, true);
        data.resourceNodeDict = resourceNodeDict.Select(a => new SerializableData<int, string>(a.Key, a.Value.config.Serialize())).ToList();
        {
            List<KeyValuePair<int, ResourceNode>> resourceNodeList = resourceNodeDict.ToList();
            for (int i = 0; i < resourceNodeList.Count; i += CHUNK_SIZE_RESOURCE_NODE)
            {
                List<SerializableKeyValue<int, ResourceNode.Data>> chunk = new List<SerializableKeyValue<int, ResourceNode.Data>>(CHUNK_SIZE_RESOURCE_NODE);
                int                                                 end   = Mathf.Min(i + CHUNK_SIZE_RESOURCE_NODE, resourceNodeList.Count);
                for (int j = i; j < end; j++)
                {
                    var resourceNode = resourceNodeList[j];
                    chunk.Add(new SerializableKeyValue<int, ResourceNode.Data>(resourceNode.Key ,resourceNode.Value.Serialize()));
                    yield return new Progress((float)j / resourceNodeList.Count, Config_LocalizedText.I.load_SerializationBuilding.Text.Text, false).MapTo(0.86f, 0.88f);
                }
                yield return new Progress((float)end / resourceNodeList.Count, Config_LocalizedText.I.load_SerializationBeast.Text.Text, true).MapTo(0.86f, 0.88f);
                ProtoBufTool.SaveFile(Path.Combine(dirName, "ResourceNode", "chunk_" + (i / CHUNK_SIZE_RESOURCE_NODE)), new SerializableData<List<SerializableKeyValue<int, ResourceNode.Data>>>(chunk));
            }
        }
        yield return new Progress(0.88f, Config_LocalizedText.I.load_SerializationResourceNode.Text.Text, true);
        data.derivantDict = derivantDict.Select(a => new SerializableData<int, string>(a.Key, a.Value.config.Serialize())).ToList();
        {
            List<KeyValuePair<int, Derivant>> derivantList = derivantDict.ToList();
            for (int i = 0; i < derivantList.Count; i += CHUNK_SIZE_NORMAL)
            {
                List<SerializableKeyValue<int, Derivant.Data>> chunk = new List<SerializableKeyValue<int, Derivant.Data>>(CHUNK_SIZE_NORMAL);
                int                                             end   = Mathf.Min(i + CHUNK_SIZE_NORMAL, derivantList.Count);
                for (int j = i; j < end; j++)
                {
                    var derivant = derivantList[j];
                    chunk.Add(new SerializableKeyValue<int, Derivant.Data>(derivant.Key ,derivant.Value.Serialize()));
                    yield return new Progress((float)j / derivantList.Count, Config_LocalizedText.I.load_SerializationBuilding.Text.Text, false).MapTo(0.88f, 0.9f);
                }
                yield return new Progress((float)end / derivantList.Count, Config_LocalizedText.I.load_SerializationBeast.Text.Text, true).MapTo(0.88f, 0.9f);
                ProtoBufTool.SaveFile(Path.Combine(dirName, "Derivant", "chunk_" + (i / CHUNK_SIZE_NORMAL)), new SerializableData<List<SerializableKeyValue<int, Derivant.Data>>>(chunk));
            }
        }
        yield return new Progress(0.9f, Config_LocalizedText.I.load_SerializationResourceNode.Text.Text, true);
        // Ships and rituals are serialized whole into Data, not split into chunks.
        data.shipDict = shipDict.Select(a => new SerializableKeyValue<int, Ship.Data>(a.Key, a.Value.Serialize())).ToList();
        data.ritualDict = ritualDict.Select(a => new SerializableKeyValue<int, Ritual.Data>(a.Key, a.Value.Serialize())).ToList();
        // Each world list and index becomes a list of ids under its serialized config key, in the
        // current list order.
        data.worldHumans        = worldHumans.Select(a => new SerializableKeyValue<string,List<int>>(a.Key.Serialize(),a.Value.Select(d => d.unitHandler.id).ToList())).ToList();
        data.worldBeasts        = worldBeasts.Select(a => new SerializableKeyValue<string,List<int>>(a.Key.Serialize(),a.Value.Select(d => d.unitHandler.id).ToList())).ToList();
        data.worldBuildings     = worldBuildings.Select(a => new SerializableKeyValue<string,List<int>>(a.Key.Serialize(),a.Value.Select(d => d.unitHandler.id).ToList())).ToList();
        data.worldResourceNodes = worldResourceNodes.Select(a => new SerializableKeyValue<string,List<int>>(a.Key.Serialize(),a.Value.Select(d => d.unitHandler.id).ToList())).ToList();
        data.worldDerivants     = worldDerivants.Select(a => new SerializableKeyValue<string,List<int>>(a.Key.Serialize(),a.Value.Select(d => d.unitHandler.id).ToList())).ToList();
        data.worldShips         = worldShips.Select(a => new SerializableKeyValue<string,List<int>>(a.Key.Serialize(),a.Value.Select(d => d.unitHandler.id).ToList())).ToList();
        data.worldRituals       = worldRituals.Select(a => new SerializableKeyValue<string,List<int>>(a.Key.Serialize(),a.Value.Select(d => d.unitHandler.id).ToList())).ToList();
        data.worldFaithHumanDict    = worldFaithHumanDict.Select(a => new SerializableKeyValue<string,List<int>>(a.Key.Serialize(),a.Value.Select(d => d.unitHandler.id).ToList())).ToList();
        data.worldBeastDict    = worldBeastDict.Select(a => new SerializableKeyValue<string,List<int>>(a.Key.Serialize(),a.Value.Select(d => d.unitHandler.id).ToList())).ToList();
        data.worldResourceNodeDict    = worldResourceNodeDict.Select(a => new SerializableKeyValue<string,List<int>>(a.Key.Serialize(),a.Value.Select(d => d.unitHandler.id).ToList())).ToList();
        data.worldDerivantDict    = worldDerivantDict.Select(a => new SerializableKeyValue<string,List<int>>(a.Key.Serialize(),a.Value.Select(d => d.unitHandler.id).ToList())).ToList();
        // The live ticker objects are placed into Data, so their current state is what gets saved.
        data.humanTicker                  = humanTicker;
        data.beastTicker                  = beastTicker;
        data.buildingTicker               = buildingTicker;
        data.resourceNodeTicker           = resourceNodeTicker;
        data.derivantTicker               = derivantTicker;
        data.shipTicker                   = shipTicker;
        data.ritualTicker                 = ritualTicker;
        data.activeBuildingTicker            = activeBuildingTicker;
        data.activeResourceNodeTicker            = activeResourceNodeTicker;
        data.presetHumanDict               = presetHumanDict.Select(a => new SerializableKeyValue<string, int>(a.Key.Serialize(), a.Value.unitHandler.id)).ToList();
        // Null keys are skipped on save, so entries holding null are not written.
        data.activeBuildingDict     = activeBuildingDict.Where(a => a.Key != null).Select(a => new SerializableKeyValue<int, float>(a.Key.unitHandler.id, a.Value)).ToList();
        data.activeBuildingList     = activeBuildingList.Where(a => a != null).Select(a => a.unitHandler.id).ToList();
        data.activeResourceNodeDict = activeResourceNodeDict.Where(a => a.Key != null).Select(a => new SerializableKeyValue<int, float>(a.Key.unitHandler.id, a.Value)).ToList();
        data.activeResourceNodeList = activeResourceNodeList.Where(a => a != null).Select(a => a.unitHandler.id).ToList();
        data.beastMaxCountDict             = beastMaxCountDict.Select(a => new SerializableKeyValue<string, int>(a.Key.Serialize(), a.Value)).ToList();
        // The tip and war sets are stored by unit ID.
        data.warUnits                      = warUnits.Select(a => a.ID).ToList();
        data.residentTipUnits             = residentTipUnits.Select(a => a.ID).ToList();
        data.outscreenTipUnits            = outscreenTipUnits.Select(a => a.ID).ToList();

        ProtoBufTool.SaveFile(dirName, data);
        yield return new Progress(1f, Config_LocalizedText.I.load_SerializationDone.Text.Text, true);
    }
    
    /// <summary>
    /// Load pass one creates an empty unit of the right kind for every saved id, so that pass two
    /// can resolve cross-references through IdToUnit. The counters are restored at the end, which
    /// stops new spawns from reusing saved ids.
    /// </summary>
    public IEnumerable<Progress> DeserializeId(string _parentDirName)
    {
        // 流程1
        string dirName = Path.Combine(_parentDirName, "UnitControl");
        // Reads the same Data file that Deserialize reads again in pass two.
        var    data    = ProtoBufTool.LoadFile<Data>(dirName);

        int total = data.humanDict.Count;
        for (int i = 0; i < total; i++)
        {
            int   id    = data.humanDict[i];
            // Humans are created empty with only their id. Everything else comes from the chunks
            // in pass two.
            Human human = new Human();
            human.Create();
            human.unitHandler.id            = id;
            // The indexer overwrites an existing entry instead of throwing, so a repeated id keeps
            // the last shell created.
            humanDict[id]                   = human;
            yield return new Progress((float)i / total, Config_LocalizedText.I.load_NewHuman.Text.Text, false).MapTo(0, 0.5f);
        }
        yield return new Progress(0.5f, Config_LocalizedText.I.load_NewHumanDone.Text.Text, true);
        
        total = data.beastDict.Count;
        for (int i = 0; i < total; i++)
        {
            SerializableData<int, string> serializableData = data.beastDict[i];
            Beast                          beast            = new Beast();
            // As in the spawn methods, the config is set before Create.
            beast.config                   = serializableData.value2.Deserialize<Config_Beast>();
            beast.Create();
            beast.unitHandler.id           = serializableData.value1;
            beastDict[serializableData.value1] = beast;
            yield return new Progress((float)i / total, Config_LocalizedText.I.load_NewBeast.Text.Text, false).MapTo(0.5f, 0.6f);
        }
        yield return new Progress(0.6f, Config_LocalizedText.I.load_NewBeastDone.Text.Text, true);
        total = data.buildingDict.Count;
        for (int i = 0; i < total; i++)
        {
            SerializableData<int, string> serializableData = data.buildingDict[i];
            Building                       building         = new Building();
            building.config                      = serializableData.value2.Deserialize<Config_Building>();
            building.Create();
            building.unitHandler.id              = serializableData.value1;
            buildingDict[serializableData.value1] = building;
            yield return new Progress((float)i / total, Config_LocalizedText.I.load_NewBuildingDone.Text.Text, false).MapTo(0.6f, 0.65f);
        }
        yield return new Progress(0.65f, Config_LocalizedText.I.load_NewBuildingDone.Text.Text, true);
        total = data.resourceNodeDict.Count;
        for (int i = 0; i < total; i++)
        {
            SerializableData<int, string> serializableData = data.resourceNodeDict[i];
            ResourceNode                   resourceNode     = new ResourceNode();
            resourceNode.config = serializableData.value2.Deserialize<Config_ResourceNode>();
            resourceNode.Create();
            resourceNode.unitHandler.id             = serializableData.value1;
            resourceNodeDict[serializableData.value1] = resourceNode;
            yield return new Progress((float)i / total, Config_LocalizedText.I.load_NewResourceNodeDone.Text.Text, false).MapTo(0.65f, 0.7f);
        }
        yield return new Progress(0.7f, Config_LocalizedText.I.load_NewResourceNodeDone.Text.Text, true);
        total = data.derivantDict.Count;
        for (int i = 0; i < total; i++)
        {
            SerializableData<int, string> serializableData = data.derivantDict[i];
            Derivant                       derivant         = new Derivant();
            derivant.config                   = serializableData.value2.Deserialize<Config_Derivant>();
            derivant.Create();
            derivant.unitHandler.id           = serializableData.value1;
            derivantDict[serializableData.value1] = derivant;
            yield return new Progress((float)i / total, Config_LocalizedText.I.load_NewDerivantDone.Text.Text, false).MapTo(0.7f, 0.75f);
        }
        yield return new Progress(0.75f, Config_LocalizedText.I.load_NewDerivantDone.Text.Text, true);
        total = data.shipDict.Count;
        for (int i = 0; i < total; i++)
        {
            Ship ship = new Ship();
            // Ships and rituals restore what pass one needs from their full saved data through
            // their own DeserializeId.
            ship.DeserializeId(data.shipDict[i].value);
            int id = data.shipDict[i].key;
            ship.unitHandler.id           = id;
            shipDict[id] = ship;
            yield return new Progress((float)i / total, Config_LocalizedText.I.load_NewShip.Text.Text, false).MapTo(0.75f, 0.85f);
        }
        yield return new Progress(0.85f, Config_LocalizedText.I.load_NewShipDone.Text.Text, true);
        total = data.ritualDict.Count;
        for (int i = 0; i < total; i++)
        {
            Ritual ritual = new Ritual();
            ritual.DeserializeId(data.ritualDict[i].value);
            int id = data.ritualDict[i].key;
            ritual.unitHandler.id           = id;
            ritualDict[id] = ritual;
            yield return new Progress((float)i / total, Config_LocalizedText.I.load_NewRitual.Text.Text, false).MapTo(0.85f, 1f);
        }
        yield return new Progress(1f, Config_LocalizedText.I.load_NewRitualDone.Text.Text, true);
        
        humanIdCounter        = data.humanIdCounter;
        beastIdCounter        = data.beastIdCounter;
        buildingIdCounter     = data.buildingIdCounter;
        resourceNodeIdCounter = data.resourceNodeIdCounter;
        derivantIdCounter     = data.derivantIdCounter;
        shipIdCounter         = data.shipIdCounter;
        ritualIdCounter         = data.ritualIdCounter;
    }

    /// <summary>
    /// Load pass two fills in unit data from the chunk files and rebuilds every index by id.
    /// DeserializeId must run first, or the humanDict[key] lookups throw.
    /// </summary>
    public IEnumerable<Progress> Deserialize(string _parentDirName)
    {
        // 流程2
        string dirName = Path.Combine(_parentDirName, "UnitControl");
        var    data    = ProtoBufTool.LoadFile<Data>(dirName);
        
        int total = data.humanDict.Count;
        // Divides by 1000, the same value as CHUNK_SIZE_HUMAN used when saving. The two must stay
        // equal.
        int chunkCount = Mathf.CeilToInt((float)total / 1000);
        int loaded = 0;
        for (int chunkIndex = 0; chunkIndex < chunkCount; chunkIndex++)
        {
            var chunk = ProtoBufTool.LoadFile<SerializableData<List<SerializableKeyValue<int, Human.Data>>>>(Path.Combine(dirName, "Human", "chunk_" + chunkIndex));
            foreach (var serializableData in chunk.value1)
            {
                // The key must already exist in humanDict from pass one. Units are filled in chunk
                // order, which is the humanDict order at save time.
                humanDict[serializableData.key].Deserialize(serializableData.value);
                loaded++;
                yield return new Progress((float)loaded / total, Config_LocalizedText.I.load_DeserializedHuman.Text.Text, false).MapTo(0, 0.8f);
            }
            yield return new Progress((float)loaded / total, Config_LocalizedText.I.load_DeserializedHuman.Text.Text, true).MapTo(0, 0.8f);
        }
        yield return new Progress(0.8f, Config_LocalizedText.I.load_DeserializedHumanDone.Text.Text, true);
        total = data.beastDict.Count;
        // The other kinds compute chunk counts with the same constants that Serialize used.
        chunkCount = Mathf.CeilToInt((float)total / CHUNK_SIZE_NORMAL);
        loaded     = 0;
        for (int chunkIndex = 0; chunkIndex < chunkCount; chunkIndex++)
        {
            var chunk = ProtoBufTool.LoadFile<SerializableData<List<SerializableKeyValue<int, Beast.Data>>>>(Path.Combine(dirName, "Beast", "chunk_" + chunkIndex));
            foreach (var serializableData in chunk.value1)
            {
                // Each beast shell from pass one already has its config, and only its data is
                // filled here.
                beastDict[serializableData.key].Deserialize(serializableData.value);
                loaded++;
                yield return new Progress((float)loaded / total, Config_LocalizedText.I.load_DeserializedBeast.Text.Text, false).MapTo(0.8f, 0.85f);
            }
            yield return new Progress((float)loaded / total, Config_LocalizedText.I.load_DeserializedBeast.Text.Text, true).MapTo(0.8f, 0.85f);
        }
        yield return new Progress(0.85f, Config_LocalizedText.I.load_DeserializedBeastDone.Text.Text, true);
        total = data.buildingDict.Count;
        chunkCount = Mathf.CeilToInt((float)total / CHUNK_SIZE_NORMAL);
        loaded     = 0;
        for (int chunkIndex = 0; chunkIndex < chunkCount; chunkIndex++)
        {
            var chunk = ProtoBufTool.LoadFile<SerializableData<List<SerializableKeyValue<int, Building.Data>>>>(Path.Combine(dirName, "Building", "chunk_" + chunkIndex));
            foreach (var serializableData in chunk.value1)
            {
                buildingDict[serializableData.key].Deserialize(serializableData.value);
                loaded++;
                yield return new Progress((float)loaded / total, Config_LocalizedText.I.load_DeserializedBuilding.Text.Text, false).MapTo(0.85f, 0.88f);
            }
            yield return new Progress((float)loaded / total, Config_LocalizedText.I.load_DeserializedBuilding.Text.Text, true).MapTo(0.85f, 0.88f);
        }
        yield return new Progress(0.88f, Config_LocalizedText.I.load_DeserializedBuildingDone.Text.Text, true);
        total = data.resourceNodeDict.Count;
        chunkCount = Mathf.CeilToInt((float)total / CHUNK_SIZE_RESOURCE_NODE);
        loaded     = 0;
        for (int chunkIndex = 0; chunkIndex < chunkCount; chunkIndex++)
        {
            var chunk = ProtoBufTool.LoadFile<SerializableData<List<SerializableKeyValue<int, ResourceNode.Data>>>>(Path.Combine(dirName, "ResourceNode", "chunk_" + chunkIndex));
            foreach (var serializableData in chunk.value1)
            {
                resourceNodeDict[serializableData.key].Deserialize(serializableData.value);
                loaded++;
                yield return new Progress((float)loaded / total, Config_LocalizedText.I.load_DeserializedResourceNode.Text.Text, false).MapTo(0.88f, 0.91f);
            }
            yield return new Progress((float)loaded / total, Config_LocalizedText.I.load_DeserializedResourceNode.Text.Text, true).MapTo(0.88f, 0.91f);
        }
        yield return new Progress(0.91f, Config_LocalizedText.I.load_DeserializedResourceNodeDone.Text.Text, true);
        total = data.derivantDict.Count;
        chunkCount = Mathf.CeilToInt((float)total / CHUNK_SIZE_NORMAL);
        loaded     = 0;
        for (int chunkIndex = 0; chunkIndex < chunkCount; chunkIndex++)
        {
            var chunk = ProtoBufTool.LoadFile<SerializableData<List<SerializableKeyValue<int, Derivant.Data>>>>(Path.Combine(dirName, "Derivant", "chunk_" + chunkIndex));
            foreach (var serializableData in chunk.value1)
            {
                derivantDict[serializableData.key].Deserialize(serializableData.value);
                loaded++;
                yield return new Progress((float)loaded / total, Config_LocalizedText.I.load_DeserializedDerivant.Text.Text, false).MapTo(0.91f, 0.94f);
            }
            yield return new Progress((float)loaded / total, Config_LocalizedText.I.load_DeserializedDerivant.Text.Text, true).MapTo(0.91f, 0.94f);
        }
        yield return new Progress(0.94f, Config_LocalizedText.I.load_DeserializedDerivantDone.Text.Text, true);
        // Ships and rituals are filled straight from Data, since they have no chunk files.
        for (int i = 0; i < data.shipDict.Count; i++)
        {
            shipDict[data.shipDict[i].key].Deserialize(data.shipDict[i].value);
            yield return new Progress((float)i / data.shipDict.Count, Config_LocalizedText.I.load_DeserializedShip.Text.Text, false).MapTo(0.94f, 0.97f);
        }
        yield return new Progress(0.97f, Config_LocalizedText.I.load_DeserializedShipDone.Text.Text, true);
        for (int i = 0; i < data.ritualDict.Count; i++)
        {
            ritualDict[data.ritualDict[i].key].Deserialize(data.ritualDict[i].value);
            yield return new Progress((float)i / data.ritualDict.Count, Config_LocalizedText.I.load_DeserializedRitual.Text.Text, false).MapTo(0.97f, 1f);
        }
        yield return new Progress(1f, Config_LocalizedText.I.load_DeserializedRitualDone.Text.Text, true);
        // World lists are rebuilt from saved ids after all units exist. An id with no unit becomes
        // a null entry and is not dropped.
        worldHumans         = data.worldHumans.ToDictionary(i => i.key.Deserialize<Config_World>(), i => i.value?.Select(a => IdToUnit(a) as Human).ToList() ?? new List<Human>());
        // Only worlds present in the save become keys, replacing the dictionaries that Create
        // built.
        worldBeasts         = data.worldBeasts.ToDictionary(i => i.key.Deserialize<Config_World>(), i => i.value?.Select(a => IdToUnit(a) as Beast).ToList() ?? new List<Beast>());
        worldBuildings      = data.worldBuildings.ToDictionary(i => i.key.Deserialize<Config_World>(), i => i.value?.Select(a =>
        {
            // A building id that resolves to nothing is logged with the world's display name and
            // the id, and the null is still kept in the list.
            var pixelBuilding = IdToUnit(a) as Building;
            if (pixelBuilding == null)
            {
                Debug.LogError(i.key.Deserialize<Config_World>().DisplayName + a);
            }
            return pixelBuilding;
        }).ToList() ?? new List<Building>());
        worldResourceNodes  = data.worldResourceNodes.ToDictionary(i => i.key.Deserialize<Config_World>(), i => i.value?.Select(a => IdToUnit(a) as ResourceNode).ToList() ?? new List<ResourceNode>());
        worldDerivants      = data.worldDerivants.ToDictionary(i => i.key.Deserialize<Config_World>(), i => i.value?.Select(a => IdToUnit(a) as Derivant).ToList() ?? new List<Derivant>());
        worldShips          = data.worldShips.ToDictionary(i => i.key.Deserialize<Config_World>(), i => i.value?.Select(a => IdToUnit(a) as Ship).ToList() ?? new List<Ship>());
        worldRituals          = data.worldRituals.ToDictionary(i => i.key.Deserialize<Config_World>(), i => i.value?.Select(a => IdToUnit(a) as Ritual).ToList() ?? new List<Ritual>());
        // The main-world indexes likewise hold only keys present in the save, and ids that do not
        // resolve become null entries.
        worldFaithHumanDict     = data.worldFaithHumanDict.ToDictionary(i => i.key.Deserialize<Config_Faith>(), i => i.value?.Select(a => IdToUnit(a) as Human).ToList() ?? new List<Human>());
        worldBeastDict     = data.worldBeastDict.ToDictionary(i => i.key.Deserialize<Config_Beast>(), i => i.value?.Select(a => IdToUnit(a) as Beast).ToList() ?? new List<Beast>());
        // ResourceNode.listIndex is not reset here, so the saved list order must match the indices
        // stored in each node.
        worldResourceNodeDict     = data.worldResourceNodeDict.ToDictionary(i => i.key.Deserialize<Config_ResourceNode>(), i => i.value?.Select(a => IdToUnit(a) as ResourceNode).ToHashSet() ?? new HashSet<ResourceNode>());
        worldDerivantDict     = data.worldDerivantDict.ToDictionary(i => i.key.Deserialize<Config_Derivant>(), i => i.value?.Select(a => IdToUnit(a) as Derivant).ToList() ?? new List<Derivant>());
        // The saved ticker instances replace the current ones, so ticking resumes where it was at
        // save time.
        humanTicker                  = data.humanTicker;
        beastTicker                  = data.beastTicker;
        buildingTicker               = data.buildingTicker;
        resourceNodeTicker           = data.resourceNodeTicker;
        derivantTicker               = data.derivantTicker;
        shipTicker                   = data.shipTicker;
        ritualTicker                 = data.ritualTicker;
        activeBuildingTicker            = data.activeBuildingTicker;
        activeResourceNodeTicker            = data.activeResourceNodeTicker;
        // Preset humans are mapped back by config. Init's god-world placement is not repeated,
        // because world membership comes from the saved world lists.
        presetHumanDict                = data.presetHumanDict.ToDictionary(i => i.key.Deserialize<Config_PresetHuman>(), i => IdToUnit(i.value) as Human);
        // The dictionary and the list of each active set are rebuilt from their own saved ids.
        // LogicUpdate's expiry check expects every list entry to have a dictionary entry.
        activeBuildingDict             = data.activeBuildingDict.ToDictionary(a => IdToUnit(a.key) as Building, a => a.value);
        activeBuildingList             = data.activeBuildingList.Select(a => IdToUnit(a) as Building).ToList();
        activeResourceNodeDict         = data.activeResourceNodeDict.ToDictionary(a => IdToUnit(a.key) as ResourceNode, a => a.value);
        activeResourceNodeList         = data.activeResourceNodeList.Select(a => IdToUnit(a) as ResourceNode).ToList();
        // Beast caps are restored as saved rather than recomputed from the current map size.
        beastMaxCountDict      = data.beastMaxCountDict.ToDictionary(i => i.key.Deserialize<Config_Beast>(), i => i.value);
        // Sets are rebuilt through IdToUnit, so an id with no unit adds a single null member.
        warUnits               = data.warUnits.Select(a => IdToUnit(a)).ToHashSet();
        residentTipUnits       = data.residentTipUnits.Select(a => IdToUnit(a)).ToHashSet();
        outscreenTipUnits      = data.outscreenTipUnits.Select(a => IdToUnit(a)).ToHashSet();
    }

    #endregion
}
