/*
 * Carries one typed argument for an event entry and keeps its value in whichever backing field
 * valueType points at. Enum arguments are stored as a number in intValue, and config or sprite
 * assets as an object in soValue, each read back through a property that casts to the wanted type.
 * Selector, checker, collection, count and probability arguments each keep a field of their own.
 * Arguments that are whole entry lists are not held here at all: refKey names them, and the
 * Entries properties find them in the EntryRefs dictionary supplied from outside. Upgrade writes
 * the matching view back into its field and passes on into referenced lists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using GameModules.SoundModule;

/// <summary>
/// One typed argument of an event entry. Only the storage for valueType is meaningful; the typed
/// properties are views over shared backing fields.
/// </summary>
[Serializable]
public class Parameter
{
    public string label;
    /// <summary>
    /// This is the game's own ValueType enum, not System.ValueType, because a type in the global
    /// namespace is found before the types that using directives import. It picks the backing field
    /// and the one view that hold the real value. Changing it moves nothing, so the value stored
    /// for the old type is reread through the new one.
    /// </summary>
    [HideInInspector] public ValueType valueType;

    /// <summary>
    /// Lookup for nested entry lists keyed by refKey; it must be set before any Entries property is
    /// read, or those reads throw.
    /// </summary>
    public Dictionary<string, EntryRefs> EntryRefs { get; set; }
    
    /// <summary>
    /// Only the Entries properties of this class read it, and a key that is not in the dictionary
    /// makes them return null. EntryRefs is a property, so Unity's serializer does not save it with
    /// the other fields, and it stays null after loading until code assigns it.
    /// </summary>
    public string refKey;
    /// <summary>
    /// Backs every enum view below. A number with no named member still casts without error, so a
    /// stale value reads as an unnamed enum value rather than failing.
    /// </summary>
    public int intValue;
    public float floatValue;
    public string strValue;
    public Vector2Int v2iValue;
    public GameObject gameObject;
    /// <summary>
    /// Backs Sprite, GodAbility, Artifact, WorkBehavior and PaganAbility as well as the ConfigEnum
    /// views, so whichever of them was set last is what all of them see.
    /// </summary>
    [HideInInspector] public UnityEngine.Object soValue;
    
    /// <summary>
    /// Every enum-typed property reads and writes the same intValue, so changing valueType
    /// reinterprets the number rather than clearing it.
    /// </summary>
    public AttributeType AttributeType
    {
        get => (AttributeType)intValue;
        set => intValue = (int)value;
    }
    public HumanStateType HumanStateType
    {
        // Example: with intValue 2 stored as a CompareType, switching valueType to HumanStateType
        // makes this read (HumanStateType)2, whichever member that is.
        get => (HumanStateType)intValue;
        set => intValue = (int)value;
    }
    public CompareType CompareType
    {
        get => (CompareType)intValue;
        set => intValue = (int)value;
    }
    public DamageSourceType DamageSourceType
    {
        get => (DamageSourceType)intValue;
        set => intValue = (int)value;
    }
    public AttributeModifySourceType AttributeModifySourceType
    {
        get => (AttributeModifySourceType)intValue;
        set => intValue = (int)value;
    }
    public EffectSourceType EffectSourceType
    {
        get => (EffectSourceType)intValue;
        set => intValue = (int)value;
    }
    public SpecialRelationship SpecialRelationship
    {
        get => (SpecialRelationship)intValue;
        set => intValue = (int)value;
    }
    public BiomeFlag BiomeFlag
    {
        get => (BiomeFlag)intValue;
        set => intValue = (int)value;
    }
    public FoodType FoodType
    {
        get => (FoodType)intValue;
        set => intValue = (int)value;
    }
    /// <summary>
    /// All config properties share soValue; a getter returns null when the stored object is of
    /// another type, so only the property matching valueType shows a value.
    /// </summary>
    [ConfigEnum]
    public Config_Feature Feature
    {
        get => soValue as Config_Feature;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Buff Buff
    {
        get => soValue as Config_Buff;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Beast Beast
    {
        get => soValue as Config_Beast;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Derivant Derivant
    {
        get => soValue as Config_Derivant;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_SocialBehavior SocialBehavior
    {
        get => soValue as Config_SocialBehavior;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_PersonalBehavior PersonalBehavior
    {
        get => soValue as Config_PersonalBehavior;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_World World
    {
        get => soValue as Config_World;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Intimacy Intimacy
    {
        get => soValue as Config_Intimacy;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_NaturalDisaster NaturalDisaster
    {
        get => soValue as Config_NaturalDisaster;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_God God
    {
        get => soValue as Config_God;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_PresetHuman PresetHuman
    {
        get => soValue as Config_PresetHuman;
        set => soValue = value;
    }
    public Config_GodAbility GodAbility
    {
        get => soValue as Config_GodAbility;
        set => soValue = value;
    }
    public Config_Artifact Artifact
    {
        get => soValue as Config_Artifact;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Building Building
    {
        get => soValue as Config_Building;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Occupation Occupation
    {
        get => soValue as Config_Occupation;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Gathering Gathering
    {
        get => soValue as Config_Gathering;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Faith Faith
    {
        get => soValue as Config_Faith;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Resource Resource
    {
        get => soValue as Config_Resource;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Gender Gender
    {
        get => soValue as Config_Gender;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Supply Supply
    {
        get => soValue as Config_Supply;
        set => soValue = value;
    }
    public Config_WorkBehavior WorkBehavior
    {
        get => soValue as Config_WorkBehavior;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Happiness Happiness
    {
        get => soValue as Config_Happiness;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Age Age
    {
        get => soValue as Config_Age;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Recipe Recipe
    {
        get => soValue as Config_Recipe;
        set => soValue = value;
    }
    [ConfigEnum]
    public SoundEffectConfig Sound
    {
        get => soValue as SoundEffectConfig;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_BuildingArea BuildingArea
    {
        get => soValue as Config_BuildingArea;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Ritual Ritual
    {
        get => soValue as Config_Ritual;
        set => soValue = value;
    }
    [ConfigEnum]
    public Config_Skill Skill
    {
        get => soValue as Config_Skill;
        set => soValue = value;
    }
    
    /// <summary>
    /// Sprite is not a config type but shares soValue the same way. A stored sprite reads as null
    /// through every config view, and a stored config reads as null here.
    /// </summary>
    public Sprite Sprite
    {
        get => soValue as Sprite;
        set => soValue = value;
    }
    
    public Config_PaganAbility PaganAbility
    {
        get => soValue as Config_PaganAbility;
        set => soValue = value;
    }

    /// <summary>
    /// Unlike the enum and asset views, each of these has its own field, so switching valueType
    /// leaves an earlier selector or collection in place. Upgrade never reads or rewrites them.
    /// </summary>
    public UnitSelector unitSelector;
    public UnitChecker unitChecker;
    public UnitCollection unitCollection;
    public SocietyCollection societyCollection;
    public CellSelector cellSelector;
    public CellCollection cellCollection;
    public GridChecker gridChecker;
    public GridCollection gridCollection;
    public SocietySelector societySelector;
    public SocietyChecker societyChecker;
    public UnitCount unitCount;
    public SocietyCount societyCount;
    public GlobalCount globalCount;
    public Prob prob;
    public UnitProb unitProb;
    public UnitCondition unitCondition;
    public ValueModifier valueModifier;

    /// <summary>
    /// True for value types whose data lives in another entry list reached through refKey instead
    /// of in this parameter.
    /// </summary>
    public bool IsRefType => valueType is ValueType.Entries_EffectToUnit or ValueType.Entries_EffectToSociety
        or ValueType.Entries_EffectToGlobal or ValueType.Entries_UnitTriggerTiming
        or ValueType.Entries_SocietyTriggerTiming or ValueType.Entries_GlobalTriggerTiming
        or ValueType.Entries_OnceEffectToUnit or ValueType.Entries_OnceEffectToCell or ValueType.Entries_OnceEffectToSociety
        or ValueType.Entries_OnceEffectToGlobal;
    
    /// <summary>
    /// Null when refKey has no entry in EntryRefs.
    /// </summary>
    public Entries<EffectToUnitType> EffectToUnitEntries => EntryRefs.GetValueOrDefault(refKey)?.effectToUnitEntries;
    /// <summary>
    /// All ten views look up the same refKey and differ only in which list of the found EntryRefs
    /// they return, so valueType decides which one is meant. IsRefType is true for exactly the ten
    /// valueTypes these views serve, and Upgrade has a case for each of them.
    /// </summary>
    public Entries<EffectToSocietyType> EffectToSocietyEntries => EntryRefs.GetValueOrDefault(refKey)?.effectToSocietyEntries;
    public Entries<EffectToGlobalType> EffectToGlobalEntries => EntryRefs.GetValueOrDefault(refKey)?.effectToGlobalEntries;
    public Entries<UnitTriggerTimingType> UnitTriggerTimingEntries => EntryRefs.GetValueOrDefault(refKey)?.unitTriggerTimingEntries;
    public Entries<SocietyTriggerTimingType> SocietyTriggerTimingEntries => EntryRefs.GetValueOrDefault(refKey)?.societyTriggerTimingEntries;
    public Entries<GlobalTriggerTimingType> GlobalTriggerTimingEntries => EntryRefs.GetValueOrDefault(refKey)?.globalTriggerTimingEntries;
    public Entries<OnceEffectToUnitType> OnceEffectToUnitEntries => EntryRefs.GetValueOrDefault(refKey)?.onceEffectToUnitEntries;
    public Entries<OnceEffectToCellType> OnceEffectToCellEntries => EntryRefs.GetValueOrDefault(refKey)?.onceEffectToCellEntries;
    public Entries<OnceEffectToSocietyType> OnceEffectToSocietyEntries => EntryRefs.GetValueOrDefault(refKey)?.onceEffectToSocietyEntries;
    public Entries<OnceEffectToGlobalType> OnceEffectToGlobalEntries => EntryRefs.GetValueOrDefault(refKey)?.onceEffectToGlobalEntries;
   
    /// <summary>
    /// Writes each typed view back to its backing field, so the stored data is in its current form.
    /// For reference types it recurses into the referenced entry list; for other types it does
    /// nothing.
    /// </summary>
    public void Upgrade()
    {
        // Only the case for the current valueType runs. For the enum and asset cases, calling
        // twice gives the same result as calling once: the enum casts never change the number, and
        // the first asset pass leaves either a matching object or null.
        switch (valueType)
        {
            // Casting to the enum and back leaves the int the same.
            case ValueType.AttributeType:
                intValue = (int)AttributeType;
                break;
            case ValueType.HumanStateType:
                intValue = (int)HumanStateType;
                break;
            case ValueType.CompareType:
                intValue = (int)CompareType;
                break;
            case ValueType.DamageSourceType:
                intValue = (int)DamageSourceType;
                break;
            // Assigning through the typed getter turns soValue into null when the stored object is
            // not of the expected type.
            case ValueType.Feature:
                // Because the old reference is dropped, changing valueType and then calling
                // Upgrade loses the earlier asset for good. When the object already matches, the
                // same object is stored back.
                soValue = Feature;
                break;
            case ValueType.Buff:
                soValue = Buff;
                break;
            case ValueType.Beast:
                soValue = Beast;
                break;
            case ValueType.SocialBehavior:
                soValue = SocialBehavior;
                break;
            case ValueType.PersonalBehavior:
                soValue = PersonalBehavior;
                break;
        
            case ValueType.World:
                soValue = World;
                break;
            case ValueType.Intimacy:
                soValue = Intimacy;
                break;
            case ValueType.NaturalDisaster:
                soValue = NaturalDisaster;
                break;
            case ValueType.God:
                soValue = God;
                break;
            case ValueType.GodAbility:
                soValue = GodAbility;
                break;
            case ValueType.Building:
                soValue = Building;
                break;
            case ValueType.Occupation:
                soValue = Occupation;
                break;
            case ValueType.Gathering:
                soValue = Gathering;
                break;
            case ValueType.Faith:
                soValue = Faith;
                break;
            case ValueType.Resource:
                soValue = Resource;
                break;
            // A missing reference is skipped rather than treated as an error.
            case ValueType.Entries_EffectToUnit:
                // The ?. covers only a refKey with no entry, so Upgrade on a reference type still
                // needs EntryRefs assigned first. What happens inside the referenced list is left
                // to that list's own Upgrade.
                EffectToUnitEntries?.Upgrade();
                break;
            case ValueType.Entries_EffectToSociety:
                EffectToSocietyEntries?.Upgrade();
                break;
            case ValueType.Entries_OnceEffectToUnit:
                OnceEffectToUnitEntries?.Upgrade();
                break;
            case ValueType.Entries_OnceEffectToCell:
                OnceEffectToCellEntries?.Upgrade();
                break;
            case ValueType.Entries_UnitTriggerTiming:
                UnitTriggerTimingEntries?.Upgrade();
                break;
            case ValueType.Entries_SocietyTriggerTiming:
                SocietyTriggerTimingEntries?.Upgrade();
                break;
            case ValueType.Entries_GlobalTriggerTiming:
                GlobalTriggerTimingEntries?.Upgrade();
                break;
            case ValueType.Entries_EffectToGlobal:
                EffectToGlobalEntries?.Upgrade();
                break;
            case ValueType.Entries_OnceEffectToGlobal:
                OnceEffectToGlobalEntries?.Upgrade();
                break;
            case ValueType.Entries_OnceEffectToSociety:
                OnceEffectToSocietyEntries?.Upgrade();
                break;
        }
    }
}
