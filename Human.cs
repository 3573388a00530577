/*
 * A human unit built from many per-concern handlers, each created in Create with a reference to
 * this unit and reached through a shared UnitLinker. Create also registers linker listeners: on
 * Init a unit with no faith gets a default one, on Kill a human victim raises the kill count,
 * notifies the commander's war units and may trigger food plunder, and on Born a set of features
 * is checked for an achievement. CycleUpdate ticks the linker and, while the unit is alive, feeds
 * it from its family's food and runs the alive update; OnDayUpdate ages it by one. Serialize and
 * Deserialize map every handler to a protobuf Data object, and Deserialize needs Create to have
 * run first because it loads state into the existing handlers.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

public class Human : UnitBase
{
    /// <summary>
    /// Counts kills of Human targets only; the Kill listener raises it and it is saved as protobuf
    /// field 1.
    /// </summary>
    public int killHumanCount;

    public Config_LastName lastName;

    public Config_FirstName firstName;

    public UnitHandler unitHandler;

    public AnimalHandler animalHandler;

    public AttributeHandler attributeHandler;

    public SocietyHandler societyHandler;

    public FeatureHandler featureHandler;

    public BuffHandler buffHandler;

    public UnitViewHandler unitViewHandler;

    public OccupationHandler occupationHandler;

    public WorkHandler workHandler;

    public DiaryHandler diaryHandler;

    public PersonalBehaviorHandler personalBehaviorHanlder;

    public SkillBehaviorHandler skillBehaviorHandler;

    public WarBehaviorHandler warBehaviorHandler;

    public TradeBehaviorHandler tradeBehaviorHandler;

    public SocialBehaviorHandler socialBehaviorHandler;

    public HumanBehaviorHandler humanBehaviorHandler;

    public MoveBehaviorHandler moveBehaviorHandler;

    public Config_PresetHuman presetHuman;

    public override Vector2Int LogicSize => Config_Level.I.humanSize;

    /// <summary>
    /// Each access builds a new list from the couple relationships, so adding to or removing from
    /// the result leaves the relationships unchanged.
    /// </summary>
    public System.Collections.Generic.List<Human> Couples =>
        socialBehaviorHandler.coupleRelationships.Select(x => x.Human).ToList();

    public System.Collections.Generic.List<Human> Children =>
        socialBehaviorHandler.childRelationships.Select(x => x.Human).ToList();

    /// <summary>
    /// Null when there is no parent relationship; Parent_1 is likewise null when there are fewer
    /// than two.
    /// </summary>
    public Human Parent_0 =>
        socialBehaviorHandler.parentRelationships.Count > 0 ? socialBehaviorHandler.parentRelationships[0].Human : null;

    public Human Parent_1 =>
        socialBehaviorHandler.parentRelationships.Count > 1 ? socialBehaviorHandler.parentRelationships[1].Human : null;

    public System.Collections.Generic.List<Human> Parents =>
       socialBehaviorHandler.parentRelationships.Select(x => x.Human).ToList();   

    /// <summary>
    /// Every handler is constructed before AnimalHandler, so the seven behavior handlers it
    /// receives are already set rather than null; the listeners are registered only after all
    /// handlers exist.
    /// </summary>
    public void Create()
    {
        unitLinker = new UnitLinker(this);
        unitHandler = new UnitHandler(this);
        occupationHandler = new OccupationHandler(this);
        attributeHandler = new AttributeHandler(this);
        societyHandler = new SocietyHandler(this);
        featureHandler = new FeatureHandler(this);
        buffHandler = new BuffHandler(this);
        unitViewHandler = new UnitViewHandler(this);
        workHandler = new WorkHandler(this);
        diaryHandler = new DiaryHandler(this);
        personalBehaviorHanlder = new PersonalBehaviorHandler(this);
        skillBehaviorHandler = new SkillBehaviorHandler(this);
        warBehaviorHandler = new WarBehaviorHandler(this);
        tradeBehaviorHandler = new TradeBehaviorHandler(this);
        socialBehaviorHandler = new SocialBehaviorHandler(this);
        humanBehaviorHandler = new HumanBehaviorHandler(this);
        moveBehaviorHandler = new MoveBehaviorHandler(this);
        animalHandler = new AnimalHandler(this, new()
        {
            personalBehaviorHanlder,
            skillBehaviorHandler,
            warBehaviorHandler,
            tradeBehaviorHandler,
            socialBehaviorHandler,
            humanBehaviorHandler,
            moveBehaviorHandler
        });

        // 默认情感值
        unitLinker.AddListener<(UnitBase _this, UnitBase _original)>(UnitEventType.Init, _ =>
        {
            // Only a unit that has no faith yet gets the configured empty faith at the configured
            // devotion; an existing faith is kept.
            if (attributeHandler.currentFaith == null)
            {
                attributeHandler.ModifyFaithDevotion(Config_Level.I.emptyFaith, Config_Level.I.emptyFaithDevotion);
            }
        });

        // 监听杀人，增加战功
        unitLinker.AddListener<UnitBase>(UnitEventType.Kill, (_target) =>
        {
            // 杀人
            if (_target is Human)
            {
                killHumanCount++;
                // The pattern both skips a null handler and binds a local that hides the field of
                // the same name, so the handler read here is the linker's.
                if (unitLinker.warBehaviorHandler is WarBehaviorHandler warBehaviorHandler)
                {
                    // Each unit returned for the commander's war receives TroopKill with the
                    // victim, so a kill is credited to the whole troop.
                    foreach (var unitInWar in warBehaviorHandler.CommanderUnit.unitLinker.warBehaviorHandler
                                 .GetAllWarUnits())
                    {
                        unitInWar.unitLinker.Invoke(UnitEventType.TroopKill, _target);
                    }
                }

                // 掠夺对应势力
                if (_target.Society != null)
                {
                    // Each entry is rolled on its own: the value is the chance and the key is the
                    // count passed to Plunder, so two entries that both succeed cause two
                    // plunders.
                    foreach (var prob_resource in unitLinker.plunderFoodProbDict)
                    {
                        if (RandomExtend.Random(Level.I.levelRandom, prob_resource.Value))
                        {
                            // The filter restricts plunder to food resources in the victim's
                            // society.
                            Plunder(_target.Society, prob_resource.Key, (a) => a.isFood);
                        }
                    }
                }
            }
        });

        // 单位出世
        unitLinker.AddListener(UnitEventType.Born, () =>
        {
            // Returns at the first requested feature that is missing or not in effect, so the
            // achievement unlocks only when every one is in effect; an empty request list unlocks
            // it at once.
            foreach (var featureRequest in Config_Achievement.I.heraFeatureRequests)
            {
                var feature = unitLinker.featureHandler.GetFeature(featureRequest);
                // The property pattern matches both a null feature and one whose IsEffect is
                // false.
                if (feature is not { IsEffect: true })
                {
                    return;
                }
            }

            SteamManager.UnlockAchievement(Config_Achievement.I.heraSuperHumanAchievementKey);
        });
    }

    /// <summary>
    /// The linker updates on every call, even for a unit that is not alive; eating and the alive
    /// update run only while LifeStatus is Alive.
    /// </summary>
    public void CycleUpdate()
    {
        unitLinker.CycleUpdate();
        if (unitHandler.LifeStatus == LifeStatus.Alive)
        {
            TryEatFoods();
            animalHandler.CycleUpdate_Alive();
        }
    }

    /// <summary>
    /// Runs only while the hunger score is at or below the configured threshold. It picks the
    /// single food with the best cost effectiveness, then buys one unit at a time from the family
    /// until the hunger deficit is covered or the family runs out.
    /// </summary>
    public void TryEatFoods()
    {
        // 饥饿状态
        if (attributeHandler.HungryConfig.score <= Config_Level.I.humanEatFoodHungry.score)
        {
            // Without a family there is neither stock nor money to pay with, so the unit does not
            // eat.
            Family family = unitLinker.GetFamily();
            if (family == null)
            {
                return;
            }

            Society society = family.society;
            // Money is read once and used only to score foods; eating below does not change this
            // local.
            int money = family.money;
            #region 获取最性价比的食物

            Config_Resource findResource = null;
            // Starting at MinValue lets the first available food win; the strict comparison keeps
            // the earlier food on ties.
            var findCostEffectiveness = float.MinValue;
            foreach (Config_Resource resource in ConfigTables.I.foodResources)
            {
                var marketPrice = 1;
                if (society != null)
                {
                    // With a society, availability and price come from its market for that
                    // resource; without one, from the family's own stock at base price.
                    var rate = society.resourceMarkets[resource.index];
                    if (rate.existingQuantity <= 0)
                    {
                        continue;
                    }

                    marketPrice = rate.GetBuyPrice();
                }
                else
                {
                    if (family.resourceDict.GetValueOrDefault(resource) <= 0)
                    {
                        continue;
                    }

                    marketPrice = resource.basePrice;
                }

                var effectiveness = resource.GetFoodCostEffectiveness(money, marketPrice);
                if (effectiveness > findCostEffectiveness)
                {
                    findCostEffectiveness = effectiveness;
                    findResource = resource;
                }
            }

            #endregion

            if (findResource == null)
            {
                return;
            }

            #region 单位默认补齐所有饥饿值

            var maxHungry =
                attributeHandler.GetAttributeMaxValue(AttributeType.Hungry);
            var currentHungry = attributeHandler.Hungry;
            var foodNutrition = findResource.foodNutrition;
            // Guards the division below against zero and stops foods that give no nutrition from
            // being eaten.
            if (foodNutrition <= 0)
            {
                return;
            }

            // The number of units needed to fill hunger; for example a deficit of 60 with
            // nutrition 20 gives 3.
            var allCount = (maxHungry - currentHungry) / foodNutrition;
            if (allCount <= 0)
            {
                return;
            }

            #endregion

            // A single-unit cost reused on every pass, so each iteration checks and charges
            // exactly one item.
            var totalCost = new System.Collections.Generic.List<SerializableKeyValue<Config_Resource, int>>()
                { new(findResource, 1) };
            int i;
            // Stops at the first unit the family cannot afford; afterwards i holds the number
            // eaten.
            for (i = 0; i < allCount; i++)
            {
                if (!family.CheckResources(totalCost))
                {
                    break;
                }

                family.CostResources(totalCost);
                EatFood(findResource);
            }

            // The log is written only when something was eaten, with the count as sub-text "0" and
            // the food name as "1".
            if (i > 0)
            {
                LocalizeText textData = Config_LocalizedText.I.logEatManyFood.Text;
                textData.AddSubText("0", new LocalizeText() { content = i.ToString() });
                textData.AddSubText("1", findResource.DisplayName);
                unitLinker.animalHandler?.LogEvent(textData);
            }
        }
    }

    /// <summary>
    /// Adds the food's nutrition to hunger and its comfort to happiness, then raises Eat; it
    /// charges nothing, so callers pay beforehand.
    /// </summary>
    public void EatFood(Config_Resource _resource)
    {
        attributeHandler.RawAttributeModify(AttributeType.Hungry, _resource.foodNutrition
            , AttributeModifySourceType.None);
        attributeHandler.RawAttributeModify(AttributeType.Happiness, _resource.foodComfortLevel
            , AttributeModifySourceType.None);

        unitLinker.Invoke(UnitEventType.Eat, _resource);
    }

    public void OnDayUpdate()
    {
        // Age rises by one per day before the linker's own day update runs.
        attributeHandler.RawAttributeModify(AttributeType.Age, 1
            , AttributeModifySourceType.None);
        unitLinker.DayUpdate();
    }

    /// <summary>
    /// Takes up to _count items across the target's markets in random order, draining each before
    /// moving on. For example, with a count of 5 and markets holding 3 and 4, it takes 3 from the
    /// first in order and 2 from the next. This unit is added to the target's guardUnits even when
    /// nothing was taken.
    /// </summary>
    public void Plunder(Society _target, int _count, System.Func<Config_Resource, bool> _filter = null)
    {
        // Null markets and empty markets are skipped; a null filter accepts every resource.
        var shuffleResources = _target.resourceMarkets.Where(a =>
                a != null && (_filter?.Invoke(a.resource) ?? true) && a.existingQuantity > 0)
            .GetNewShuffleList(Level.I.levelRandom);

        var remainCount = _count;
        foreach (var resourceRate in shuffleResources)
        {
            // Never more than the market holds or than is still owed.
            var getCount = Mathf.Min(resourceRate.existingQuantity, remainCount);
            resourceRate.GetOut(getCount);
            remainCount -= getCount;
            // The goods go into the plunderer's family stock, when it has a family.
            unitLinker.GetFamily()?.GetResources(
                new()
                {
                    new(resourceRate.resource, getCount)
                }, unitLinker.GetCenterViewPos());
            // The event carries the resource and the amount taken from this market.
            unitLinker.Invoke(UnitEventType.Plunder, (resourceRate.resource, getCount));

            if (remainCount <= 0)
            {
                break;
            }
        }

        // Runs after the loop, whether it ended early or took nothing.
        _target.guardUnits.Add(this);
    }

    #region Core

    /// <summary>
    /// Names and the preset are stored as config strings and are null when unset; every handler
    /// must already exist.
    /// </summary>
    public Data Serialize()
    {
        var data = new Data
        {
            killHumanCount = killHumanCount,
            lastName = lastName?.Serialize(),
            firstName = firstName?.Serialize(),
            unitHandler = unitHandler.Serialize(),
            attributeHandler = attributeHandler.Serialize(),
            societyHandler = societyHandler.Serialize(),
            featureHandler = featureHandler.Serialize(),
            buffHandler = buffHandler.Serialize(),
            unitViewHandler = unitViewHandler.Serialize(),
            occupationHandler = occupationHandler.Serialize(),
            workHandler = workHandler.Serialize(),
            diaryHandler = diaryHandler.Serialize(),
            personalBehaviorHanlder = personalBehaviorHanlder.Serialize(),
            skillBehaviorHandler = skillBehaviorHandler.Serialize(),
            warBehaviorHandler = warBehaviorHandler.Serialize(),
            tradeBehaviorHandler = tradeBehaviorHandler.Serialize(),
            socialBehaviorHandler = socialBehaviorHandler.Serialize(),
            humanBehaviorHandler = humanBehaviorHandler.Serialize(),
            moveBehaviorHandler = moveBehaviorHandler.Serialize(),
            animalHandler = animalHandler.Serialize(),
            presetHuman = presetHuman?.Serialize()
        };

        return data;
    }

    /// <summary>
    /// Each handler loads its own part; OnAfterDeserialize is called last, once every handler has
    /// its state.
    /// </summary>
    public void Deserialize(Data data)
    {
        killHumanCount = data.killHumanCount;
        lastName = ConfigExtend.Deserialize<Config_LastName>(data.lastName);
        firstName = ConfigExtend.Deserialize<Config_FirstName>(data.firstName);
        unitHandler.Deserialize(data.unitHandler);
        attributeHandler.Deserialize(data.attributeHandler);
        societyHandler.Deserialize(data.societyHandler);
        featureHandler.Deserialize(data.featureHandler);
        buffHandler.Deserialize(data.buffHandler);
        unitViewHandler.Deserialize(data.unitViewHandler);
        occupationHandler.Deserialize(data.occupationHandler);
        workHandler.Deserialize(data.workHandler);
        diaryHandler.Deserialize(data.diaryHandler);
        personalBehaviorHanlder.Deserialize(data.personalBehaviorHanlder);
        skillBehaviorHandler.Deserialize(data.skillBehaviorHandler);
        warBehaviorHandler.Deserialize(data.warBehaviorHandler);
        tradeBehaviorHandler.Deserialize(data.tradeBehaviorHandler);
        socialBehaviorHandler.Deserialize(data.socialBehaviorHandler);
        humanBehaviorHandler.Deserialize(data.humanBehaviorHandler);
        moveBehaviorHandler.Deserialize(data.moveBehaviorHandler);
        animalHandler.Deserialize(data.animalHandler);
        presetHuman = ConfigExtend.Deserialize<Config_PresetHuman>(data.presetHuman);

        unitLinker.OnAfterDeserialize();
    }

    /// <summary>
    /// Field numbers identify values in saved data; 14 is not used here, and renumbering a field
    /// would make older saves load into the wrong member.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public int killHumanCount;

        [ProtoMember(2)]
        public string lastName;

        [ProtoMember(3)]
        public string firstName;

        [ProtoMember(4)]
        public UnitHandler.Data unitHandler;

        [ProtoMember(5)]
        public AttributeHandler.Data attributeHandler;

        [ProtoMember(6)]
        public SocietyHandler.Data societyHandler;

        [ProtoMember(7)]
        public FeatureHandler.Data featureHandler;

        [ProtoMember(8)]
        public BuffHandler.Data buffHandler;

        [ProtoMember(9)]
        public UnitViewHandler.Data unitViewHandler;

        [ProtoMember(10)]
        public OccupationHandler.Data occupationHandler;

        [ProtoMember(11)]
        public WorkHandler.Data workHandler;

        [ProtoMember(12)]
        public DiaryHandler.Data diaryHandler;

        [ProtoMember(13)]
        public PersonalBehaviorHandler.Data personalBehaviorHanlder;

        [ProtoMember(15)]
        public SkillBehaviorHandler.Data skillBehaviorHandler;

        [ProtoMember(16)]
        public WarBehaviorHandler.Data warBehaviorHandler;

        [ProtoMember(17)]
        public TradeBehaviorHandler.Data tradeBehaviorHandler;

        [ProtoMember(18)]
        public SocialBehaviorHandler.Data socialBehaviorHandler;

        [ProtoMember(19)]
        public HumanBehaviorHandler.Data humanBehaviorHandler;

        [ProtoMember(20)]
        public MoveBehaviorHandler.Data moveBehaviorHandler;

        [ProtoMember(21)]
        public AnimalHandler.Data animalHandler;

        [ProtoMember(22)]
        public string presetHuman;
    }

    #endregion
}
