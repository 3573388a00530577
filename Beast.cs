/*
 * Builds a beast unit from its config. It wires a unit linker and one handler per concern, and
 * runs per-day and per-cycle updates through the linker. It also saves and restores every handler
 * as one protobuf record. Create has to run before Deserialize, since Deserialize fills handlers
 * that Create builds.
 */
using ProtoBuf;
using System.Collections.Generic;
using UnityEngine;

public class Beast : UnitBase
{
    public Config_Beast config;
    
    public UnitHandler unitHandler;
    public AttributeHandler attributeHandler;
    public FeatureHandler featureHandler;
    public BuffHandler buffHandler;
    public UnitViewHandler unitViewHandler;
    public WarBehaviorHandler warBehaviorHandler;
    public SocialBehaviorHandler socialBehaviorHandler;
    public BeastBehaviorHandler beastBehaviorHandler;
    public MoveBehaviorHandler moveBehaviorHandler;
    public AnimalHandler animalHandler;
    /// <summary>
    /// Logical footprint comes straight from the config's block size.
    /// </summary>
    public Vector2Int LogicSize => config.blockSize;
    public void Create()
    {
        // The linker comes first because handler constructors register on it; AttributeHandler,
        // for one, writes itself onto the linker.
        unitLinker = new UnitLinker(this);
        unitHandler = new UnitHandler(this);
        attributeHandler = new AttributeHandler(this);
        featureHandler = new FeatureHandler(this);
        buffHandler = new BuffHandler(this);
        unitViewHandler = new UnitViewHandler(this);
        socialBehaviorHandler = new SocialBehaviorHandler(this);
        beastBehaviorHandler = new BeastBehaviorHandler(this);
        moveBehaviorHandler = new MoveBehaviorHandler(this);
        warBehaviorHandler = new WarBehaviorHandler(this);
        // The behavior handlers are built before the animal handler, which receives them in this
        // order: war, social, beast, move.
        animalHandler = new AnimalHandler(this, new List<IUnitBehaviorHandler>() { warBehaviorHandler, socialBehaviorHandler,beastBehaviorHandler, moveBehaviorHandler });
        // Config health and lifetime are written after the attribute handler is built, so its
        // starting hunger does not depend on them.
        attributeHandler.healthMax = config.health;
        attributeHandler.lifetime = config.lifetime;
        unitHandler.size = config.blockSize;
        // Spawn features are added when the Init event fires, not during Create.
        unitLinker.AddListener<(UnitBase unit, UnitBase captain)>(UnitEventType.Init, _ =>
        {
            foreach (var item in config.spawnFeatures)
            {
                featureHandler.TryAddFeafure(item);
            }
        });
    }
    public void OnDayUpdate()
    {
        // Each day ages the beast by one, which also refreshes its age stage, before the linker's
        // daily update.
        attributeHandler.RawAttributeModify(AttributeType.Age, 1, AttributeModifySourceType.None);
        unitLinker.DayUpdate();
    }
    public void CycleUpdate()
    {
        unitLinker.CycleUpdate();
        // The linker always updates each cycle, but behaviors run only while the beast is alive.
        if (unitHandler.LifeStatus == LifeStatus.Alive)
        {
            animalHandler.CycleUpdate_Alive();
        }
    }
    public override string ToString()
    {
        return unitLinker.GetFullName();
    }
    /// <summary>
    /// Protobuf record holding one member per handler; the numbers decide how saved data maps to
    /// fields.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public UnitHandler.Data unitHandler;
        [ProtoMember(2)]
        public AttributeHandler.Data attributeHandler;
        [ProtoMember(3)]
        public FeatureHandler.Data featureHandler;
        [ProtoMember(4)]
        public BuffHandler.Data buffHandler;
        [ProtoMember(5)]
        public UnitViewHandler.Data unitViewHandler;
        [ProtoMember(6)]
        public WarBehaviorHandler.Data warBehaviorHandler;
        [ProtoMember(7)]
        public SocialBehaviorHandler.Data socialBehaviorHandler;
        [ProtoMember(8)]
        public BeastBehaviorHandler.Data beastBehaviorHandler;
        [ProtoMember(9)]
        public MoveBehaviorHandler.Data moveBehaviorHandler;
        [ProtoMember(10)]
        public AnimalHandler.Data animalHandler;
    }
    public Beast.Data Serialize()
    {
        return new Data()
        {
            unitHandler = unitHandler.Serialize(),
            attributeHandler = attributeHandler.Serialize(),
            featureHandler = featureHandler.Serialize(),
            buffHandler=buffHandler.Serialize(),
            unitViewHandler = unitViewHandler.Serialize(),
            warBehaviorHandler = warBehaviorHandler.Serialize(),
            socialBehaviorHandler = socialBehaviorHandler.Serialize(),
            beastBehaviorHandler = beastBehaviorHandler.Serialize(),
            moveBehaviorHandler = moveBehaviorHandler.Serialize(),
            animalHandler = animalHandler.Serialize()
        };
    }
    public void Deserialize(Data data)
    {
        unitHandler.Deserialize(data.unitHandler);
        attributeHandler.Deserialize(data.attributeHandler);
        featureHandler.Deserialize(data.featureHandler);
        buffHandler.Deserialize(data.buffHandler);
        unitViewHandler.Deserialize(data.unitViewHandler);
        warBehaviorHandler.Deserialize(data.warBehaviorHandler);
        socialBehaviorHandler.Deserialize(data.socialBehaviorHandler);
        beastBehaviorHandler.Deserialize(data.beastBehaviorHandler);
        moveBehaviorHandler.Deserialize(data.moveBehaviorHandler);
        animalHandler.Deserialize(data.animalHandler);
        // Runs last, once every handler has been restored.
        unitLinker.OnAfterDeserialize();
    }
}
