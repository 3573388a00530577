/*
 * A unit that builds its handlers, adds spawn features and unlocks achievements from its Init and
 * AfterDead events, advances them on each cycle and day, and saves or restores them through a
 * protobuf Data snapshot. Set config before Create, because Create reads its health, lifetime and
 * spawn features. Call Create before CycleUpdate, OnDayUpdate, Serialize or Deserialize, because
 * those use the handlers it builds. Deserialize looks up source by ID and calls
 * unitLinker.OnAfterDeserialize only after every handler has been restored.
 */
using ProtoBuf;

public class Derivant : UnitBase
{
    /// <summary>
    /// The Init listener reads this field, not its tuple argument, so it must be assigned before
    /// Init fires. It is saved as its ID, or 0 when null.
    /// </summary>
    public UnitBase source;
    public Config_Derivant config;
    public UnitHandler unitHandler;
    public AnimalHandler animalHandler;
    public UnitViewHandler unitViewHandler;
    public AttributeHandler attributeHandler;
    public FeatureHandler featureHandler;
    public BuffHandler buffHandler;


    public SkillBehaviorHandler skillBehaviorHandler;
    public WarBehaviorHandler warBehaviorHandler;
    public PetBehaviorHandler petBehaviorHandler;
    public SocialBehaviorHandler socialBehaviorHandler;
    public MoveBehaviorHandler moveBehaviorHandler;



    public void Create()
    {
        // unitLinker is built before the handlers and before the listeners below are registered on
        // it.
        unitLinker = new(this);
        unitHandler = new(this);
        unitViewHandler = new(this);
        attributeHandler = new(this);
        featureHandler = new(this);
        buffHandler = new(this);

        skillBehaviorHandler = new(this);
        warBehaviorHandler = new(this);
        petBehaviorHandler = new(this);
        socialBehaviorHandler = new(this);
        moveBehaviorHandler = new(this);

        // The five behavior handlers must already exist here, because animalHandler receives them
        // in this list order.
        animalHandler = new(this, new()
        {
            skillBehaviorHandler,
            warBehaviorHandler,
            petBehaviorHandler,
            socialBehaviorHandler,
            moveBehaviorHandler
        });

        // Health cap and lifetime are set from config once, at creation.
        attributeHandler.healthMax = config.health;
        attributeHandler.lifetime = config.lifetime;

        // The event argument is ignored. Every spawn feature in config is tried on Init, then the
        // achievement unlocks when this derivant's config is the mummy config and its source
        // derivant's config is the ahPuch config.
        unitLinker.AddListener<(UnitBase source, UnitBase spawner)>(UnitEventType.Init, _ =>
        {
            foreach (var feature in config.spawnFeatures)
            {
                featureHandler.TryAddFeafure(feature);
            }

            if (source is Derivant sourceDerivant)
            {
                if (sourceDerivant.config == Config_Achievement.I.ahPuchDerivant && config == Config_Achievement.I.mummyDerivant)
                {
                    SteamManager.UnlockAchievement(Config_Achievement.I.ahPuchMummyAchievementKey);
                }
            }
        });

        // Deaths whose damage source is Natural unlock nothing. Each check compares this unit's
        // config reference with an achievement config.
        unitLinker.AddListener<(DamageSourceType damageSourceType, UnityEngine.Vector3 position)>(UnitEventType.AfterDead, args =>
        {
            if (args.damageSourceType != DamageSourceType.Natural)
            {
                if (Config_Achievement.I.killAhPuchDerivant == config)
                {
                    SteamManager.UnlockAchievement(Config_Achievement.I.killAhPuchAchievementKey);
                }

                if (Config_Achievement.I.killValkyrieDerivant == config)
                {
                    SteamManager.UnlockAchievement(Config_Achievement.I.killValkyrieAchievementKey);
                }
            }
        });
    }

    /// <summary>
    /// The linker updates every cycle, but animal behaviors run only while the unit is Alive.
    /// </summary>
    public void CycleUpdate()
    {
        unitLinker.CycleUpdate();

        if(unitHandler.LifeStatus == LifeStatus.Alive)
        {
            animalHandler.CycleUpdate_Alive();
        }

    }

    public void OnDayUpdate()
    {
        // Age rises by 1 before unitLinker.DayUpdate runs, so anything it triggers sees the new
        // age.
        attributeHandler.RawAttributeModify(AttributeType.Age, 1, AttributeModifySourceType.None);
        unitLinker.DayUpdate();
    }

    /// <summary>
    /// The numbers 1 to 12 are the protobuf field tags. Changing or reusing one stops existing
    /// saves from loading into the right field.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int source;

        [ProtoMember(2)]
        public UnitHandler.Data unitHandler;

        [ProtoMember(3)]
        public UnitViewHandler.Data unitViewHandler;

        [ProtoMember(4)]
        public AttributeHandler.Data attributeHandler;

        [ProtoMember(5)]
        public FeatureHandler.Data featureHandler;

        [ProtoMember(6)]
        public BuffHandler.Data buffHandler;


        [ProtoMember(7)]
        public SkillBehaviorHandler.Data skillBehaviorHandler;

        [ProtoMember(8)]
        public WarBehaviorHandler.Data warBehaviorHandler;

        [ProtoMember(9)]
        public PetBehaviorHandler.Data petBehaviorHandler;

        [ProtoMember(10)]
        public SocialBehaviorHandler.Data socialBehaviorHandler;

        [ProtoMember(11)]
        public MoveBehaviorHandler.Data moveBehaviorHandler;

        [ProtoMember(12)]
        public AnimalHandler.Data animalHandler;
    }

    /// <summary>
    /// Every handler must be non-null, so Create must have run first. source is stored as its ID,
    /// or 0 when there is none.
    /// </summary>
    public Data Serialize()
    {
        return new Data()
        {
            source = source?.ID ?? 0,

            unitHandler = unitHandler.Serialize(),
            unitViewHandler = unitViewHandler.Serialize(),
            attributeHandler = attributeHandler.Serialize(),
            featureHandler = featureHandler.Serialize(),
            buffHandler = buffHandler.Serialize(),

            skillBehaviorHandler = skillBehaviorHandler.Serialize(),
            warBehaviorHandler = warBehaviorHandler.Serialize(),
            petBehaviorHandler = petBehaviorHandler.Serialize(),
            socialBehaviorHandler = socialBehaviorHandler.Serialize(),
            moveBehaviorHandler = moveBehaviorHandler.Serialize(),
            animalHandler = animalHandler.Serialize()
        };
    }

    public void Deserialize(Data data)
    {
        // source is resolved from the saved ID through UnitControl, so the unit with that ID has
        // to be registered for the lookup to find it.
        source = UnitControl.I.IdToUnit(data.source);

        unitHandler.Deserialize(data.unitHandler);
        unitViewHandler.Deserialize(data.unitViewHandler);
        attributeHandler.Deserialize(data.attributeHandler);
        featureHandler.Deserialize(data.featureHandler);
        buffHandler.Deserialize(data.buffHandler);

        skillBehaviorHandler.Deserialize(data.skillBehaviorHandler);
        warBehaviorHandler.Deserialize(data.warBehaviorHandler);
        petBehaviorHandler.Deserialize(data.petBehaviorHandler);
        socialBehaviorHandler.Deserialize(data.socialBehaviorHandler);
        moveBehaviorHandler.Deserialize(data.moveBehaviorHandler);

        animalHandler.Deserialize(data.animalHandler);

        // Runs after every handler is restored, so the linker sees the complete loaded state.
        unitLinker.OnAfterDeserialize();
    }
}
