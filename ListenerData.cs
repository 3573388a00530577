/*
 * Holds one listener's callback, condition, chance and trigger flags together with the context it
 * refers to: units, a building, a society and config entries. Serialize keeps only the trigger
 * flag and context, storing units and societies as ids (0 when null) and configs as strings; the
 * callback, condition, chance and notRequiredTrigger are not saved. Deserialize turns the ids back
 * into objects through UnitControl and SocietyControl.
 */
using ProtoBuf;

public class ListenerData
{
    /// <summary>
    /// Not part of Data, so the callback is not kept by Serialize.
    /// </summary>
    public System.Delegate callback;

    public EntriesPackage<ArcConditionType> condition;

    public float prob;

    public bool notRequiredTrigger;

    public bool isTriggered;

    public UnitBase container;

    public Building buildingNearby;

    public Config_Biome biome;

    public float hourTime;

    public Config_SocialBehavior socialBehavior;

    public Config_Occupation occupation;

    public Config_GodAbility ability;

    public UnitBase unit;

    public Society society;

    public UnitBase triggerUnit;

    public Society triggerSociety;

    public Config_God triggerGod;

    public Config_Occupation triggerOccupation;

    public Data Serialize()
    {
        // The nearby building is saved by its unitHandler id, while other units use ID; every
        // missing reference becomes 0.
        Data data = new Data
        {
            isTriggered = isTriggered,
            container = container?.ID ?? 0,
            buildingNearby = buildingNearby?.unitHandler?.id ?? 0,
            biome = biome?.Serialize(),
            hourTime = hourTime,
            socialBehavior = socialBehavior?.Serialize(),
            occupation = occupation?.Serialize(),
            ability = ability?.Serialize(),
            unit = unit?.ID ?? 0,
            society = society?.id ?? 0,
            triggerUnit = triggerUnit?.ID ?? 0,
            triggerSociety = triggerSociety?.id ?? 0,
            triggerGod = triggerGod?.Serialize(),
            triggerOccupation = triggerOccupation?.Serialize()
        };
        return data;
    }

    public void Deserialize(Data data)
    {
        isTriggered = data.isTriggered;
        container = UnitControl.I.IdToUnit(data.container);
        // The as cast gives null when the id resolves to a unit that is not a Building.
        buildingNearby = UnitControl.I.IdToUnit(data.buildingNearby) as Building;
        biome = ConfigExtend.Deserialize<Config_Biome>(data.biome);
        hourTime = data.hourTime;
        socialBehavior = ConfigExtend.Deserialize<Config_SocialBehavior>(data.socialBehavior);
        occupation = ConfigExtend.Deserialize<Config_Occupation>(data.occupation);
        ability = ConfigExtend.Deserialize<Config_GodAbility>(data.ability);
        unit = UnitControl.I.IdToUnit(data.unit);
        society = SocietyControl.IdToSociety(data.society);
        triggerUnit = UnitControl.I.IdToUnit(data.triggerUnit);
        triggerSociety = SocietyControl.IdToSociety(data.triggerSociety);
        triggerGod = ConfigExtend.Deserialize<Config_God>(data.triggerGod);
        triggerOccupation = ConfigExtend.Deserialize<Config_Occupation>(data.triggerOccupation);
    }

    /// <summary>
    /// Protobuf field numbers identify each value in saved data, so changing them would break older
    /// saves.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public bool isTriggered;

        [ProtoMember(2)] public int container;

        [ProtoMember(3)] public int buildingNearby;

        [ProtoMember(4)] public string biome;

        [ProtoMember(5)] public float hourTime;

        [ProtoMember(6)] public string socialBehavior;

        [ProtoMember(7)] public string occupation;

        [ProtoMember(8)] public string ability;

        [ProtoMember(9)] public int unit;

        [ProtoMember(10)] public int society;

        [ProtoMember(11)] public int triggerUnit;

        [ProtoMember(12)] public int triggerSociety;

        [ProtoMember(13)] public string triggerGod;

        [ProtoMember(14)] public string triggerOccupation;
    }
}
