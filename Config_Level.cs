/*
 * Holds the tuning numbers and asset references for a level's simulation as a Unity
 * ScriptableObject, reached through a static instance property. Something outside this class must
 * assign that property before anything reads it. Time runs in three units, logic ticks, hours and
 * days, and derived properties convert between them. The small serializable classes hold the
 * entries of the inspector lists. HumanStateTime is a protobuf-serialized struct that splits a
 * day's hours among work, entertainment and social time, and treats whatever is left of
 * Config_Level.I.hourToDay as rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameModules.SoundModule;
using Sirenix.OdinInspector;
using ProtoBuf;

[CreateAssetMenu(menuName = "Config/Level")]
public class Config_Level : ScriptableObject
{
    static Config_Level m_i;
    public static Config_Level I {
        get => m_i;
        set => m_i = value;
    }
    [ConfigEnum]
    public Config_World emptyWorld;
    [ConfigEnum]
    public Config_World godWorld;
    [ConfigEnum]
    public Config_World mainWorld;
    [ConfigEnum]
    public Config_World deadWorld;
    public Config_Biome waterBiome;

    /// <summary>
    /// Field initializers only seed a newly created asset. An existing asset keeps its serialized
    /// values, so changing a default here does not retune assets that already exist. MinAttribute
    /// clamps only values entered in the Inspector, not values set from code.
    /// </summary>
    [MinAttribute(0.5f)]
    public float realTimeToHour = 1;
    [MinAttribute(1)]
    public int logicToHour = 30;
    [MinAttribute(1)]
    public int hourToDay = 24;
    public int levelBeginHour = 8;
    /// <summary>
    /// Hours covered by one logic tick. Using 1.0f forces float division: with the default
    /// logicToHour of 30, this gives 1/30 ≈ 0.0333 rather than the integer result 0.
    /// </summary>
    public float LogicHour => 1.0f/logicToHour;
    /// <summary>
    /// Logic ticks in one day. With the defaults this is 30 × 24 = 720. It is an int product, so it
    /// follows any change to either field immediately.
    /// </summary>
    public int LogicToDay => logicToHour * hourToDay;
    /// <summary>
    /// Real time per logic tick. It divides a float by an int, so the result stays fractional: 1 /
    /// 30 ≈ 0.0333 with the defaults. Doubling realTimeToHour doubles this value, which slows the
    /// simulation relative to real time.
    /// </summary>
    public float RealTimeToLogic => realTimeToHour / logicToHour;
    public float transportCycleHour = 0.5f;
    [MinAttribute(1)]
    public float mapUpdateCycleHour = 10;
    public float activeMapUpdateCycleHour = 0.1f;
    public float mapGridUpdateCycleHour = 0.5f;
    public float mapLandUpdateCycleHour = 3f;
    /// <summary>
    /// Growth rate per hour. The very small default means a value only changes noticeably after
    /// many simulated hours.
    /// </summary>
    public float growResourceNodeEachHour = 0.0001f;
    public int gridSize = 16;
    public float mixMapPointDuration = 3;
    public float mixMapPointRatio = 0.3f;
    public float errorBiomeLostHealthRatio = 0.2f;

    [MinAttribute(0.1f)]
    public float societyUpdateCycleHour = 1;
    [MinAttribute(0.1f)]
    public float societyTryCreateCycleHour = 24;
    public int societyGuardExpand = 1;
    public int createSocietyIntimacy = 10;
    public int societyConnectDistance = 20;
    public int societyCreateFamilyCount = 10;
    public int societyBreakFamilyCount = 5;
    public int joinSocietyIntimacy = 5;
    public int leaveSocietyIntimacy = -5;
    public int cityDoorMinGenWidth = 6;
    public int cityDoorMaxGenWidth = 20;
    public float cityWallBuildCompleteRatio = 0.7f;
    public float giveUpSocietyHour = 24;
    public float forgetGiveUpSocietyHour = 120;
    public float taskCdHour = 42;
    public float taskResetRandomHour = 5;
    public int firstTechNodeInterval = 12;
    public int techNodeRefreshInterval = 6;
    public float techNodeSelectMaxRatio = 0.5f;
    public float techNodeSelectRandomHour = 5;
    public float techNodeSelectHourMultiply = 2;

    public float wildHouseRatio = 0.5f;

    public float roadRecoverSpeed = 1;
    public float roadCreateCycleHour = 24;
    public float roadUpdateCycleHour = 24;

    [MinAttribute(0.1f)]
    public float familyUpdateCycleHour = 6;

    public int bridgeDistance = 20;
    public int bridgeCheckUnit = 5;

    public float buildingDayHealthModifyRatio = 0.1f;

    public int buidlingUpkeepDay = 5;
    public float buildingUpkeepCostRatio = 0.1f;

    public float geneticRandomProp = 0.3f;

    public float superShortActionDuration = 0.04f;
    public float shortActionDuration = 0.1f;
    public float normalActionDuration = 0.3f;
    public float longActionDuration = 1f;
    public float superLongActionDuration = 3f;

    public float hungryEffectHour = 2;

    public float hungryCostEachHour = 2;

    public float maxBeastEachSize = 0.001f;

    public float dyingHour = 12;

    public float shipDayHealthModifyRatio = 0.2f;
    public int boardingDistance = 3;

    public int humanHourSpeed = 2;
    public Vector2Int humanSize = Vector2Int.one;
    public int humanAttackPower = 10;
    public float humanPregnancyProb = 0.3f;
    public int humanPregnancyHour = 24;
    public int humanLifetime = 30;
    public int humanSameSpeciesIntimacy = 31;
    public float restHealHealthRatioEachHour = 0.05f;
    public float restCoupleSocialBehaviorTimes = 1;
    public float giveUpOccupationHour = 12;
    public float forgetGiveUpOccupationHour = 120;
    public float behaviorDiscontForAllRatio = 0.95f;
    public float relationshipForgetUpdateCycleHour = 12;
    public float intimacyRecoverValueEachHour = 0.5f;
    public float relationshipForgetHour = 48;
    public float moodHealValueEachHour = 1;

    public int specialRelationshipIntimacyAddition = 10;
    public int coCreatedIntimacy = 20;
    public int socialMaxDistance = 15;
    public int socialWaitDistance = 5;
    public int socialTryMaxHourDuration = 12;
    public int differentFaithIntimacyAddition = -10;
    public int sameFaithIntimacyAddition = 10;

    public float maxForce = 20;
    public float forceDamageThreshold = 2;
    public float damageToForce = 1;
    public float forceReduceHour = 0.5f;
    public float forceReduceRatio = 0.5f;
    public float forceReduceValue = 1;

    public float troopRecruitRatio = 0.2f;
    public float troopDisbandRatio = 0.2f;
    public int troopDisbandCount = 20;
    public int troopBattleHour = 24;
    public int troopRestHour = 24;
    public int troopFreeActionRange = 10;
    public int troopForceFollowLeaderRange = 20;
    public int troopFollowGiveUpWarHour = 24;
    public int troopAttackGiveUpWarTimes = 12;

    public float wisdomScoreEffectToTroopRecruitCount = 1.5f;

    public float societySocialEffectRatio = 0.001f;
    public int cantSettleDownIntimacyAddition = -100;
    public int cantExpandIntimacyAddition = -30;
    public int warForgetAttackBlacklistHour = 24;
    public int differentFaithSocietyIntimacyAddition = -60;
    public int sameFaithSocietyIntimacyAddition =  30;


    public int troopInvadeMoodModifyValue = 3;

    public int priceUpdateHour = 24;
    public float tradePriceRatio = 5;
    public int tradeMinCount = 10;
    public float tradeInvestmentRatio = 0.5f;
    public float tradeMaxRatio = 0.1f;
    public float tradeSingleTimeMinRatio = 0.2f;
    public int tradeSingleTimeMinCount = 10;
    public int tradeCoolDownHour = 24;
    public int tradeMoodModifyValue = -5;

    public float buildingConsumptionTax = 0.2f;
    public int residentAreaBasePrice = 500;
    public float buildingPriceRatio = 0.3f;

    public float cameraSmoothTime = 7;
    public float cameraMoveSpeed = 5;
    public float audioListenerRatio = 0.5f;

    public float cameraMinDistance = 5f;
    public float cameraThumbDistance = 1000f;
    public float outlineMinDistance = 100f;
    public float outlineMaxDistance = 1000f;
    public float outlineMinRatio = 0.3f;
    public float outlineMaxRatio = 1f;
    public int emptyFaithDevotion = 30;
    public int templeFailtureEachHuman = 20;
    public int prayAddFaithDevotion = 10;
    public int prayAddFaithPoint = 5;
    public int prayAddFaithPointEachDevotionLevel = 2;
    public int prayAddHappiness = 20;

    [MinAttribute(0.01f)]
    public float abilityUpdateCycleHour = 0.1f;
    [MinAttribute(0.01f)]
    public float taskUpdateCycleHour = 0.1f;

    public int faithPointViewMaxCount = 5;
    public float godPowerRecoverSpeed = 0.02f;
    public float godPowerMaxValue = 10f;
    public int abilitySelectOptionCount = 3;
    public int artifactSelectOptionCount = 3;
    public int abilityResetCount = 1;
    public int taskResetCount = 1;
    public int initalAbilitySelectTimes = 1;


    public float lightOnIntensity = 0.5f;
    public Vector2 shadowDistanceRange = new Vector2(100, 800);

    /// <summary>
    /// Curve-based weights that are kept together with the other intention curves below, such as
    /// buyEquipmentIntention, useElixirIntention and holdGatheringIntention.
    /// </summary>
    public AnimationCurveMultiply buildBuildingIntention;
    public AnimationCurveMultiply upgradeBuildingIntention;
    public AnimationCurveMultiply buildCityWallIntention;
    public AnimationCurveMultiply upgradeCityWallIntention;
    public AnimationCurveMultiply buildingAreaBuyIntention;
    public AnimationCurveMultiply buildingAreaSellIntention;
    public AnimationCurveMultiply houseBuildIntention;
    public AnimationCurveMultiply houseUpgradeIntention;
    public AnimationCurveMultiply eatComfortRatio;
    public AnimationCurveMultiply useMedicantIntention;
    public AnimationCurveMultiply useAidKitIntention;

    [ConfigEnum]
    public Config_Building wallHorizontalTurretConfig;
    [ConfigEnum]
    public Config_Building wallHorizontalDoorConfig;
    [ConfigEnum]
    public Config_Building wallHorizontalAisleConfig;
    [ConfigEnum]
    public Config_Building wallVerticalTurretConfig;
    [ConfigEnum]
    public Config_Building wallVerticalDoorConfig;
    [ConfigEnum]
    public Config_Building wallVerticalAisleConfig;
    public int initialTechNodeWeight;
    public int maxShowTechNodeWeight;
    /// <summary>
    /// Weights stored as a plain list of ints. Its relationship to initialTechNodeWeight and
    /// maxShowTechNodeWeight is decided by the code that reads it.
    /// </summary>
    public List<int> techNodeWeight;
    public SoundEffectConfig techNodeSelectSound;
    /// <summary>
    /// Unity serializes List&lt;T&gt; of serializable types but not dictionaries. For the same
    /// reason, the lookups further down are stored as lists of key-value pairs.
    /// </summary>
    public List<TilemapData> tilemapDatas;

    public GameObject societyViewPrefab;
    public List<CityConfig> cityConfigs;

    [ConfigEnum]
    public Config_Unit humanUnitConfig;
    [ConfigEnum]
    public Config_Unit beastUnitConfig;
    [ConfigEnum]
    public Config_Unit resouceNodeUnitConfig;
    [ConfigEnum]
    public Config_Unit buildingUnitConfig;
    [ConfigEnum]
    public Config_Unit derivantUnitConfig;
    [ConfigEnum]
    public Config_Unit shipUnitConfig;

    [ConfigEnum]
    public Config_Unit ritualUnitConfig;
    public List<FoodData> foodDatas;
    [ConfigEnum]
    public Config_SocialBehavior sexBehavior;
    [ConfigEnum]
    public Config_SocialBehavior marryBehavior;
    public List<PregnancyPair> pregnancyPairs;
    public List<Config_Gender> pregnancyGenders;
    public List<PregnancyPair> homosexPregnancyPairs;
    public List<Config_Gender> homosexPregnancyGenders;

    public List<Config_Gender> animalGenders;
    [ConfigEnum]
    public Config_Buff pregnancyBuff;

    [ConfigEnum]
    public Config_Hungry starveHungry;
    public EntriesPackage<TriggerEffectType> createSocietyEffectEntries;

    public EntriesPackage<TriggerEffectType> starveEffectEntries;

    public EntriesPackage<TriggerEffectType> satietyEffectEntries;
    [ConfigEnum]
    public Config_Gender emptyGender;
    [ConfigEnum]
    public Config_Health warningHealth;
    [ConfigEnum]
    public Config_Health treatHealth;
    [ConfigEnum]
    public Config_Ship shipConfig;

    /// <summary>
    /// Three ValueModifier fields declared in one statement. They are serialized separately, as if
    /// each were declared on its own line.
    /// </summary>
    public ValueModifier childDamageModifier, childArmorModifier, childMoveSpeedModifier;
    /// <summary>
    /// One schedule per age. Each entry pairs a Config_Age with the HumanStateTime it applies to.
    /// </summary>
    public List<HumanStateTimeAllocation> timeAllocations;
    public Vector2Int humanBirthCountRange;
    [ConfigEnum]
    public Config_Hungry humanEatFoodHungry;
    public Config_LastName bastardName;
    public EscapeData humanEscapeData;
    [ConfigEnum]
    public Config_SocialBehavior restCoupleSocialBehavior;
    public Config_Occupation defaultOccupation;
    [ConfigEnum]
    public Config_Health cantWorkHealth;
    public List<SpeciesIntimacyData> speciesIntimacyDatas;
    [ConfigEnum]
    public Config_SocialBehavior attackBehavior;
    [ConfigEnum]
    public Config_SocialBehavior treatBehavior;
    [ConfigEnum]
    public Config_SocialBehavior firstAidBehavior;
    [ConfigEnum]
    public Config_SocialBehavior redemptionBehavior;
    [ConfigEnum]
    public Config_SocialBehavior animalTrainBehavior;
    [ConfigEnum]
    public Config_SocialBehavior troopRecruitBehavior;
    [ConfigEnum]
    public Config_Health troopRestHealth;
    public AnimationCurveMultiply buyEquipmentIntention;

    public float cameraZoomSpeed;
    public float cameraDistance_1;
    public float cameraDistance_2;
    public float cameraDistance_3;
    public float cameraDistance_4;
    public float cameraDistance_5;
    [ConfigEnum]
    public List<Config_World> controlWorlds;
    [ConfigEnum]
    public List<Config_World> readableWorlds;

    public Vector2Int paganInitalMoneyRange;
    /// <summary>
    /// Resource and amount pairs kept as a list, because Unity cannot serialize a Dictionary.
    /// Duplicate keys are not rejected here, so any merging is left to the code that reads the
    /// list.
    /// </summary>
    public List<SerializableKeyValue<Config_Resource, int>> paganInitalResources;
    [ConfigEnum]
    public Config_FaithDevotion paganInitalFaithDevotion;
    public Vector2Int initalHumanInitalMoneyRange;
    public List<SerializableKeyValue<Config_Resource, int>> initalHumanInitalResources;

    [ConfigEnum]
    public Config_PersonalBehavior prayBehavior;

    [ConfigEnum]
    public Config_Faith emptyFaith;
    [ConfigEnum]
    public Config_Faith defaultPaganismFaith;
    public Config_Buff templeFailureBuff;
    public Config_Building fieldTemple;
    public Config_Building plainTemple;
    public Config_Buff prayCoolDownBuff;
    public GrowthValue proficiencyUpgradeValue;

    public SoundEffectConfig winSound;
    public SoundEffectConfig lostSound;
    public SoundEffectConfig upgradeSkillSound;
    public SoundEffectConfig useGodAbilitySound;

    public Config_Text selfRelationTitle;
    public List<RelationshipSetting> specialRelationshipTitles;
    public Config_Buff cultivationLevelBuff;
    public AnimationCurveMultiply useElixirIntention;
    public AnimationCurveMultiply holdGatheringIntention;
    public Config_Buff erysipelasBuff;
    public int banTechNodeLayer;
    public List<Config_TechNode> banTechNodes;
    /// <summary>
    /// Upgrades only the three effect packages, in the order create-society, satiety, starve. The
    /// Debug.Log call marks each run in the console. No other field of the asset is touched.
    /// </summary>
    public void Upgrade()
    {
        Debug.Log("Upgrade");
        createSocietyEffectEntries.Entries.Upgrade();
        satietyEffectEntries.Entries.Upgrade();
        starveEffectEntries.Entries.Upgrade();
    }
}
/// <summary>
/// Inspector-editable entry in timeAllocations that binds an age config to the daily schedule used
/// at that age.
/// </summary>
[Serializable]
public class HumanStateTimeAllocation
{
    [ConfigEnum]
    public Config_Age age;
    public HumanStateTime humanStateTime;
}

/// <summary>
/// The ProtoMember numbers are the protobuf wire tags. Saved data identifies fields by these
/// numbers, so renumbering or reusing a tag would make earlier saves decode into the wrong fields.
/// RestTime and the Without* properties are computed, not stored.
/// </summary>
[Serializable]
[ProtoContract]
public struct HumanStateTime
{
    [ProtoMember(1)]
    public int workTime;
    [ProtoMember(2)]
    public int entertainmentTime;
    [ProtoMember(3)]
    public int socialTime;
    /// <summary>
    /// Serialized as field 4. The + operator does not copy this flag, so the result of adding two
    /// schedules always has isFamilyOwner set to false.
    /// </summary>
    [ProtoMember(4)]
    public bool isFamilyOwner;
    /// <summary>
    /// Rest is the remainder of the day. For example, 24 − 8 work − 4 entertainment − 2 social =
    /// 10. There is no clamp, so if the three times add up to more than hourToDay the result is
    /// negative. The singleton is read on every access, so a change to hourToDay takes effect at
    /// once.
    /// </summary>
    public int RestTime => Config_Level.I.hourToDay - workTime - entertainmentTime - socialTime;
    /// <summary>
    /// The check uses &lt;= 0 rather than == 0 because Modify can push a time below zero, and a
    /// negative time also counts as having none.
    /// </summary>
    public bool WithoutWork => workTime <= 0;
    public bool WithoutEntertainment => entertainmentTime <= 0;
    public bool WithoutSocial => socialTime <= 0;
    /// <summary>
    /// Adds the two schedules field by field and clamps each sum at zero. For example, work 8 +
    /// (−10) gives −2, which becomes 0. This lets the right-hand side act as a signed adjustment
    /// without producing negative times.
    /// </summary>
    public static HumanStateTime operator +(HumanStateTime _time1, HumanStateTime _time2) => new HumanStateTime()
    {
        workTime = Mathf.Max(0, _time1.workTime + _time2.workTime),
        entertainmentTime = Mathf.Max(0, _time1.entertainmentTime + _time2.entertainmentTime),
        socialTime = Mathf.Max(0, _time1.socialTime + _time2.socialTime),
    };
    /// <summary>
    /// Adds the value in place with no clamp, unlike the + operator, so a time can go negative
    /// here. Any state type other than Work, Entertainment or Social falls through the switch and
    /// changes nothing. Because this is a struct, calling Modify on a copy, such as a value
    /// returned by a property or a List indexer, leaves the original unchanged.
    /// </summary>
    public void Modify(HumanStateType _stateType, int _value)
    {
        switch (_stateType)
        {
            case HumanStateType.Work:
                workTime += _value;
                break;
            case HumanStateType.Entertainment:
                entertainmentTime += _value;
                break;
            case HumanStateType.Social:
                socialTime += _value;
                break;
        }
    }
}

/// <summary>
/// Food choices for the units matched by unitSelector. foods and hungryFoods are kept as two
/// separate lists so the two cases can offer different choices.
/// </summary>
[Serializable]
public class FoodData
{
    public UnitSelector unitSelector;
    public List<Food> foods;
    public List<Food> hungryFoods;
}

/// <summary>
/// Fixed intimacy value for one source and target unit-selector pair. The entries are collected in
/// speciesIntimacyDatas.
/// </summary>
[Serializable]
public class SpeciesIntimacyData
{
    public UnitSelector sourceUnit;
    public UnitSelector targetUnit;
    public int intimacy;
}

/// <summary>
/// A pair of genders used by pregnancyPairs and homosexPregnancyPairs.
/// </summary>
[Serializable]
public class PregnancyPair
{
    /// <summary>
    /// The attribute on a multi-variable field declaration applies to every variable in it, so both
    /// gender1 and gender2 are marked ConfigEnum.
    /// </summary>
    [ConfigEnum]
    public Config_Gender gender1, gender2;
}

/// <summary>
/// Per-city settings stored in cityConfigs. buildGridCount defaults to 6, while
/// residentLivabilityMultiply has no initializer and starts at 0 in a newly created entry.
/// </summary>
[Serializable]
public class CityConfig
{
    public int buildGridCount = 6;
    public float residentLivabilityMultiply;

}
/// <summary>
/// A title together with per-gender special relationships. The entries in noRelationshipWithSelf
/// are kept in a separate list from the general relationships.
/// </summary>
[Serializable]
public class RelationshipSetting
{
    public Config_Text title;
    public List<SerializableKeyValue<Config_Gender, SpecialRelationship>> relationships;
    public List<SerializableKeyValue<Config_Gender, SpecialRelationship>> noRelationshipWithSelf;
}
