/*
 * Describes which units to select by kind, world, flags, faith, features, buffs and other config
 * references. By default it selects all basic types, body sizes and food habits, in the main world
 * only. Only Worlds holds logic: it turns the worldType flags into a list of world configs.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UnitSelector
{
    [UnityEngine.Header("种类")]
    public UnitBasicType basicType = UnitBasicType.All;
    public BodySizeType bodySizeType = BodySizeType.All;
    public FoodHabitType foodHabitType = FoodHabitType.All;
    public WorldType worldType = WorldType.Main;
    [UnityEngine.Header("要求")]
    public  bool isRequest;
    public UnitFlag unitFlag ;
    public UnitFlag_2 unitFlag_2 ;
    [ConfigEnum]
    public Config_Faith faith;
    [ConfigEnum]
    public Config_Faith notFaith;
    [ConfigEnum]
    public List<Config_Feature> features;
    [ConfigEnum]
    public List<Config_Feature> featuresOr;
    [ConfigEnum]
    public List<Config_Feature> notFeatures;
    [ConfigEnum]
    public List<Config_Buff> buffs;
    [ConfigEnum]
    public List<Config_Buff> buffsOr;
    [ConfigEnum]
    public List<Config_Buff> notBuffsAnd;
    [ConfigEnum]
    public List<Config_Buff> notMaxBuffs;
    [ConfigEnum]
    public Config_PresetHuman presetHuman;
    [ConfigEnum]
    public List<Config_Age> ageOr;
    [ConfigEnum]
    public Config_Building building;
    [ConfigEnum]
    public List<Config_Building> buildingOr;
    [ConfigEnum]
    public Config_Derivant derivant;
    [ConfigEnum]
    public List<Config_Ritual> ritualOr;
    [ConfigEnum]
    public List<Config_Occupation> occupationsOr;
    [ConfigEnum]
    public List<Config_Beast> beastOr;


    /// <summary>
    /// Cache for Worlds. It is not serialized, so it is built again on first read after loading.
    /// </summary>
    [NonSerialized]
    public List<Config_World> worlds;
    public List<Config_World> Worlds
    {
        get
        {
            // The list is built once on first read and then reused, so changing worldType later
            // does not update it. Worlds are added in the order Main, Dead, Empty, God: with Main
            // and God set, the list is mainWorld then godWorld.
            if(worlds == null)
            {
                worlds = new List<Config_World>();
                if (worldType.HasFlag(WorldType.Main))
                {
                    worlds.Add(Config_Level.I.mainWorld);
                }
                if (worldType.HasFlag(WorldType.Dead))
                {
                    worlds.Add(Config_Level.I.deadWorld);
                }
                if (worldType.HasFlag(WorldType.Empty))
                {
                    worlds.Add(Config_Level.I.emptyWorld);
                }
                if (worldType.HasFlag(WorldType.God))
                {
                    worlds.Add(Config_Level.I.godWorld);
                }
            }
            return worlds;
        }
    }
}
