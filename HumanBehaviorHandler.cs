/*
 * Drives a human unit's daily routine and its cultivation. Event hooks registered in the
 * constructor recompute the day's hour budget (CalculateStateTime), pick the state for the current
 * hour (CheckState) and swap the active cycle behavior through SwitchHourState; Execute then runs
 * that behavior's OnUpdate each tick. stateSwitchDatas is the shared schedule: CalculateStateTime
 * writes it and CheckState reads it. Cultivation turns progress into buff layers and, at max
 * layers, schedules a delayed TryBreakthrough, while TryUseElixir feeds Cultivation once per day.
 * Serialize and Deserialize map this state to and from a protobuf Data object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HumanBehaviorHandler : IUnitBehaviorHandler
{
    //易变
    public UnitBase holder;
    /// <summary>
    /// Rebuilt on every read. The fixed order (null, rest, work, social, entertainment) is how
    /// currentCycleBehavior is saved as an index, so index 0 means no active behavior and
    /// reordering breaks existing saves.
    /// </summary>
    public List<IState> StateList
    {
        get
        {
            List<IState> val = new();
            val.Add(null);
            val.Add(restCycleBehavior);
            val.Add(workCycleBehavior);
            val.Add(socialCycleBehavior);
            val.Add(entertainmentCycleBehavior);
            return val;
        }
    }
    public HumanCycleBehavior_Rest restCycleBehavior;
    public HumanCycleBehavior_Work workCycleBehavior;
    public HumanCycleBehavior_Social socialCycleBehavior;
    public HumanCycleBehavior_Entertainment entertainmentCycleBehavior;
    public HumanCycleUnitBehavior_Rest restUnitBehavior;
    /// <summary>
    /// Receives OnUpdate from Execute; null after a switch to HumanStateType.None.
    /// </summary>
    public IState currentCycleBehavior;
    public int lastHour = -1;//当前刷新的时间
    /// <summary>
    /// Hour budgets for today; restHour is whatever is left of the day after the other three.
    /// </summary>
    public int restHour;
    public int workHour;
    public int entertainmentHour;
    public int socialHour;

    public bool isGrowUp = false;
    /// <summary>
    /// Base hours for the current age, refreshed on AgeConfigChange; its Without* flags zero the
    /// matching budget.
    /// </summary>
    public HumanStateTime curAgeStateTime;
    /// <summary>
    /// Per-day offsets, rerolled only by CalculateStateTime(true).
    /// </summary>
    public HumanStateTime todayRandomStateTime;//当日随机
    public HumanStateTime GetStateTime()
    {
        // Sum of the age base, the unit's own hours and today's offsets; CalculateStateTime reads
        // work, entertainment and social hours from it.
        return curAgeStateTime + holder.unitLinker.humanStateTime + todayRandomStateTime;
    }
    public HumanStateType currentStateType;
    /// <summary>
    /// Schedule after rest: key is the state, value the hour it starts. CalculateStateTime replaces
    /// these zeros and shuffles the order each day.
    /// </summary>
    public List<SerializableKeyValue<HumanStateType, int>> stateSwitchDatas = new()
    {
          new SerializableKeyValue<HumanStateType,int>(HumanStateType.Social,0),
          new SerializableKeyValue<HumanStateType,int>(HumanStateType.Entertainment,0),
          new SerializableKeyValue<HumanStateType,int>(HumanStateType.Work,0)
    };
    /// <summary>
    /// Set by CheckState from the hours left in the current state.
    /// </summary>
    public int maxBehaviorDistance;
    public int giveUpSocietyOfRest;
    public int giveUpSocietyOfWork;
    //修仙相关
    public float cultivationValue;
    /// <summary>
    /// Set while a breakthrough is scheduled so Cultivation does not queue a second one; cleared by
    /// TryBreakthrough.
    /// </summary>
    public bool isTryingBreakthrough;
    public ValueModifier cultivationSpeed = new ValueModifier();
    /// <summary>
    /// Cultivation speed and breakthrough rate apply their modifiers to a base of 0, while the
    /// elixir effects below start from 1.
    /// </summary>
    public float CultivationSpeed => cultivationSpeed.Modify(0);
    public ValueModifier breakthroughRate = new ValueModifier();
    public float BreakthroughRate => breakthroughRate.Modify(0);
    //丹药
    public ValueModifier elixirPositiveEffect = new ValueModifier();
    public float ElixirPositiveEffect => elixirPositiveEffect.Modify(1);
    public ValueModifier elixirNegativeEffect = new ValueModifier();
    public float ElixirNegativeEffect => elixirNegativeEffect.Modify(1);
    /// <summary>
    /// Share of maxLayer kept when a breakthrough fails.
    /// </summary>
    public float cultivationKeepRatio;
    /// <summary>
    /// While positive, Cultivation and TryUseElixir do nothing.
    /// </summary>
    public int stopCultivationCounter;
    /// <summary>
    /// While positive, a failed breakthrough skips the side-effect event.
    /// </summary>
    public int stopBreakthroughFailSideEffectCounter;

    public HumanBehaviorHandler(UnitBase _holder)
    {
        holder = _holder;
        restCycleBehavior = new HumanCycleBehavior_Rest(this);
        workCycleBehavior = new HumanCycleBehavior_Work(this);
        socialCycleBehavior = new HumanCycleBehavior_Social(this);
        entertainmentCycleBehavior = new HumanCycleBehavior_Entertainment(this);
        currentCycleBehavior = restCycleBehavior;
        restUnitBehavior = new HumanCycleUnitBehavior_Rest(this);
        // Registers itself on the linker so other handlers can reach it.
        holder.unitLinker.humanBehaviorHandler = this;
        holder.unitLinker.AddListener<bool>(UnitEventType.SpawnInMainWorld, (_isInit) =>
        {
            // Entering the main world rolls a fresh schedule, as on a new day.
            CalculateStateTime(true);
        });
        holder.unitLinker.AddListener(UnitEventType.WorldChange, () =>
        {
            // Switching to None exits the active behavior and leaves none until CheckState picks a
            // state again.
            SwitchHourState(HumanStateType.None);
        });
        holder.unitLinker.AddListener(UnitEventType.PassHour, () =>
        {
            // Keeps today's offsets and order but reapplies current modifiers, so switch hours can
            // move during the day.
            CalculateStateTime(false);
        });
        holder.unitLinker.AddListener(UnitEventType.DayUpdate, () =>
        {
            CalculateStateTime(true);
            // Forcing None first makes CheckState below always run OnExit and OnEnter and fire
            // EnterHumanState, even when the type is unchanged, e.g. Rest at the start of the day.
            SwitchHourState(HumanStateType.None);
            CheckState();
            TryUseElixir();
        });
        holder.unitLinker.AddListener(UnitEventType.AgeConfigChange, () =>
        {
            curAgeStateTime = Config_Level.I.timeAllocations.Find(a => a.age == holder.AttributeHandler.CurrentAge).humanStateTime;
            // Grow-up happens once, the first time the age score reaches 0 or more; the view is
            // refreshed to show it.
            if (!isGrowUp && holder.AttributeHandler.CurrentAge.score >= 0)
            {
                isGrowUp = true;
                holder.unitLinker.RefreshView();
            }
            LocalizeText log_enter = Config_LocalizedText.I.logEnter.Text;
            log_enter.AddSubText("0", holder.AttributeHandler.CurrentAge.DisplayName);
            holder.unitLinker.animalHandler?.LogEvent(log_enter);
            if (holder.World == Config_Level.I.mainWorld)
            {
                Family family = holder.unitLinker.GetFamily();
                // An age that makes the unit a family owner moves a non-parent out into a new
                // one-member family in the same society; the society is read before GrowUpLeave
                // runs.
                if (curAgeStateTime.isFamilyOwner && !family.IsParent(holder))
                {
                    Society society = holder.unitLinker.GetSociety();
                    family.GrowUpLeave(holder);
                    SocietyControl.CreateFamily(new List<UnitBase> { holder }, new List<UnitBase> { }, society);
                }
                if (curAgeStateTime.WithoutWork)
                {
                    holder.unitLinker.occupationHandler?.CancelOccupation();
                }
            }
        });
        // CheckState reads the stateSwitchDatas that CalculateStateTime rewrites on the same
        // PassHour event.
        holder.unitLinker.AddListener(UnitEventType.PassHour, () =>
        {
            CheckState();
        });
    }
    void IUnitBehaviorHandler.Update() { }
    ExecutePriority IUnitBehaviorHandler.ExecutePriority { get => ExecutePriority.Low; }
    ExecuteStatus IUnitBehaviorHandler.Execute()
    {
        // Per-tick work is delegated to the active behavior; the handler never reports completion.
        currentCycleBehavior?.OnUpdate();
        return ExecuteStatus.Running;
    }
    private void CheckState()
    {
        // Picks the last entry whose start hour has passed, or Rest if none has. With starts Work
        // 14, Social 20, Entertainment 22 and hour 21, two entries pass, so the state is Social
        // and count is 2.
        int hour = (int)Level.I.hourInDay;
        var stateType = HumanStateType.Rest;
        int count = 0;
        foreach (var hourToState in stateSwitchDatas)
        {
            if (hour >= hourToState.value)
            {
                stateType = hourToState.key;
                count++;
            }
        }
        SwitchHourState(stateType);
        int lastHour;
        // count indexes the next switch; once all have passed, the state runs to the end of the
        // day. In the example the next start is 22, leaving 1 hour.
        if (count >= stateSwitchDatas.Count)
        {
            lastHour = Config_Level.I.hourToDay - (int)Level.I.hourInDay;
        }
        else
        {
            lastHour = stateSwitchDatas[count].value - (int)Level.I.hourInDay;
        }
        // Half the distance covered in the remaining hours, truncated; speed 4 per hour with 1
        // hour left gives 2.
        maxBehaviorDistance = (int)(holder.unitLinker.GetHourSpeed() * lastHour / 2f);
    }
    private void SwitchHourState(HumanStateType _stateType)
    {
        // Same type is a no-op, so OnExit and OnEnter run only on a real change.
        if (currentStateType == _stateType) return;
        currentStateType = _stateType;
        // The event fires before the old behavior exits.
        holder.unitLinker.Invoke(UnitEventType.EnterHumanState, currentStateType);
        // None and any unmapped type leave no active behavior.
        IState cycleBehavior = null;
        switch (_stateType)
        {
            case HumanStateType.Rest:
                cycleBehavior = restCycleBehavior;
                break;
            case HumanStateType.Work:
                cycleBehavior = workCycleBehavior;
                break;
            case HumanStateType.Social:
                cycleBehavior = socialCycleBehavior;
                break;
            case HumanStateType.Entertainment:
                cycleBehavior = entertainmentCycleBehavior;
                break;
        }
        currentCycleBehavior?.OnExit();
        currentCycleBehavior = cycleBehavior;
        currentCycleBehavior?.OnEnter();
    }
    private void CalculateStateTime(bool _isInit)
    {
        // A new day rerolls the offsets and reshuffles which state follows rest; later calls reuse
        // both.
        if (_isInit)
        {
            todayRandomStateTime = new HumanStateTime()
            {
                workTime = Level.I.levelRandom.Range(-1, 2),
                entertainmentTime = Level.I.levelRandom.Range(-1, 2),
                socialTime = Level.I.levelRandom.Range(-1, 2)
            };
            stateSwitchDatas = stateSwitchDatas.Shuffle(Level.I.levelRandom);
        }
        HumanStateTime stateTime = GetStateTime();
        // Work hours pass through the occupation's modifier, plus the workplace's employee
        // modifier when there is one.
        workHour = curAgeStateTime.WithoutWork ? 0 : stateTime.workTime;
        OccupationHandler workHandler = holder.unitLinker.occupationHandler;
        ValueModifier workHourModifier = workHandler.CurrentOccupation.workHourModifier;
        if (workHandler.workHouse != null)
        {
            workHourModifier += workHandler.workHouse.unitLinker.buildingEmployeeWorkHour;
        }
        workHour = workHourModifier.Modify(workHour);
        entertainmentHour = curAgeStateTime.WithoutEntertainment ? 0 : stateTime.entertainmentTime;
        socialHour = curAgeStateTime.WithoutSocial ? 0 : stateTime.socialTime;
        // Rest takes the remainder, so the four budgets sum to hourToDay.
        restHour = Config_Level.I.hourToDay - workHour - entertainmentHour - socialHour;

        // Accumulates start hours: each entry starts when the previous state ends, and the first
        // follows rest. With hourToDay 24, work 6, social 2, entertainment 2 (rest 14) and order
        // Work, Social, Entertainment, the starts are 14, 20 and 22, and the last state runs until
        // the day ends.
        int lastHour = 0;
        for (int i = 0; i < stateSwitchDatas.Count; i++)
        {
            var a = i == 0 ? HumanStateType.Rest : stateSwitchDatas[i - 1].key;
            switch (a)
            {
                case HumanStateType.Rest:
                    lastHour += restHour;
                    break;
                case HumanStateType.Work:
                    lastHour += workHour;
                    break;
                case HumanStateType.Entertainment:
                    lastHour += entertainmentHour;
                    break;
                case HumanStateType.Social:
                    lastHour += socialHour;
                    break;
            }
            stateSwitchDatas[i].value = lastHour;
        }
    }
    /// <summary>
    /// True when any active feature carries the spiritual-root flag; TryUseElixir requires it.
    /// </summary>
    public bool WithSpiritualRoot => holder.unitLinker.featureHandler.features.Any(a => a.IsEffect && a.config.featureFlag == FeatureFlag.SpiritualRoot);
    public void Cultivation(float _duration)
    {
        // Also blocks the calls TryUseElixir makes.
        if (stopCultivationCounter > 0) return;
        cultivationValue += CultivationSpeed * _duration;
        // Whole units become buff layers and the fraction is kept: 0.7 plus 0.5 per hour over 2
        // hours gives 1.7, so 1 layer is added and 0.7 remains. Exactly 1 does not convert until
        // it is exceeded.
        if (cultivationValue > 1)
        {
            holder.unitLinker.buffHandler.AttachBuff(new Buff(Config_Level.I.cultivationLevelBuff), (int)cultivationValue);
            cultivationValue %= 1;
            // A pending attempt still collects layers but does not start a second one.
            if (isTryingBreakthrough) return;
            if (holder.unitLinker.buffHandler.GetBuff(Config_Level.I.cultivationLevelBuff).IsMaxLayer)
            {
                Feature taoistStateFeature = holder.unitLinker.featureHandler.features.Find(a => a.config.featureFlag == FeatureFlag.TaoistState);
                // Attempts only with no stage yet or with a stage that has a successor; at the
                // last stage, layers stay at max.
                if (taoistStateFeature == null || taoistStateFeature.config.nextFeature != null)
                {
                    LocalizeText log_tryBreakthrough = Config_LocalizedText.I.logTryBreakthrough.Text;
                    holder.unitLinker.animalHandler?.LogEvent(log_tryBreakthrough);
                    holder.unitLinker.unitViewHandler.TriggerAnimEvent(AnimEventType.AcceptPower, null, 1);
                    float time = 1;
                    isTryingBreakthrough = true;
                    // The attempt is scheduled after time; the busy counter raised below is paired
                    // with the unlock action queued with the same delay.
                    InvokeActionControl.I.Invoke(time, InvokeAction.CreateTryBreakthroughAction(holder as Human));
                    holder.unitLinker.moveBehaviorHandler.busyCounter++;
                    InvokeActionControl.I.Invoke(time, InvokeAction.CreateUnlockBusyKeyAction(holder));
                }
            }
        }
    }
    public void TryBreakthrough()
    {
        // Cleared first so Cultivation may schedule again whatever the outcome.
        isTryingBreakthrough = false;
        if (Level.I.levelRandom.Random(BreakthroughRate))
        {
            // Success wipes all cultivation layers and advances the stage; a unit with no stage
            // gets the base stage from the feature table.
            holder.unitLinker.buffHandler.RemoveBuffs(a => a.config == Config_Level.I.cultivationLevelBuff);
            Config_Feature nextCultiStateFeature = holder.unitLinker.featureHandler.features.Find(a => a.config.featureFlag == FeatureFlag.TaoistState)?.config?.nextFeature;
            nextCultiStateFeature ??= ConfigTables.I.features.FirstOrDefault(a => a.isBaseFeature && a.featureFlag == FeatureFlag.TaoistState);
            Config_Feature config = nextCultiStateFeature;
            LocalizeText log = Config_LocalizedText.I.logBreakthroughSuccuss.Text;
            log.AddSubText("0", config.DisplayName);
            holder.unitLinker.animalHandler?.LogEvent(log);
            holder.unitLinker.featureHandler.TryAddFeafure(config);
            if (config == Config_Achievement.I.deityStageFeature)
            {
                SteamManager.UnlockAchievement(Config_Achievement.I.deityStageAchievementKey);
            }
        }
        else
        {
            // Failure removes the share not kept, truncated: maxLayer 10 with keep ratio 0.25
            // removes 7 layers and leaves 3.
            holder.unitLinker.buffHandler.RemoveBuff(Config_Level.I.cultivationLevelBuff, (int)(Config_Level.I.cultivationLevelBuff.maxLayer * (1 - cultivationKeepRatio)));
            LocalizeText log = Config_LocalizedText.I.logBreakthroughFail.Text;
            holder.unitLinker.animalHandler?.LogEvent(log);
            holder.unitLinker.Invoke(UnitEventType.BreakthroughFail);
            if (stopBreakthroughFailSideEffectCounter <= 0)
            {
                holder.unitLinker.Invoke(UnitEventType.BreakthroughFail_SideEffect);
            }
        }
        // Fired after either outcome.
        holder.unitLinker.Invoke(UnitEventType.AfterTryBreakthrough);
    }
    public void TryUseElixir()
    {
        // Needs a society for market prices, cultivation not stopped and a spiritual root.
        if (holder.Society == null) return;
        if (stopCultivationCounter > 0) return;
        if (!WithSpiritualRoot) return;
        // Null when the unit has no stage, which then matches elixirs whose requirement is null.
        Config_Feature taoistState = holder.unitLinker.featureHandler.features.Find(a => a.config.featureFlag == FeatureFlag.TaoistState)?.config;
        // Elixirs for the current stage are tried in table order. The first one the family owns
        // and the roll accepts is used, then the loop stops, so at most one is used per call.
        foreach (var config in ConfigTables.I.elixirResources.Where(a => a.taoistStateRequest == taoistState))
        {
            List<SerializableKeyValue<Config_Resource, int>> resources = new List<SerializableKeyValue<Config_Resource, int>> { new SerializableKeyValue<Config_Resource, int>(config, 1) };
            if (holder.Family.CheckResources(resources))
            {
                // Price relative to family money feeds the intention curve; the float division
                // gives infinity rather than throwing when money is 0.
                float priceProportion = (float)holder.Society.resourceMarkets[config.index].GetBuyPrice() / holder.Family.money;
                float isUse = Config_Level.I.useElixirIntention.Evaluate(new float[] { priceProportion });
                if (Level.I.levelRandom.Random(isUse))
                {
                    holder.Family.CostResources(resources);
                    LocalizeText log = Config_LocalizedText.I.logUseElixir.Text;
                    log.AddSubText("0", config.DisplayName);
                    holder.unitLinker.animalHandler?.LogEvent(log);
                    // Runs Cultivation for the elixir's duration scaled by the positive effect,
                    // which can itself schedule a breakthrough, then adds erysipelas layers scaled
                    // by the negative effect and truncated.
                    Cultivation(config.cultivationHourDuration * ElixirPositiveEffect);
                    int totalLayer = (int)(config.erysipelasLayer * ElixirNegativeEffect);
                    holder.unitLinker.buffHandler.AttachBuff(new Buff(Config_Level.I.erysipelasBuff), totalLayer);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Save format. ProtoMember numbers identify fields in stored data, so existing numbers must
    /// stay as they are.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)]
        public bool isGrowUp;
        [ProtoBuf.ProtoMember(2)]
        public HumanCycleBehavior_Rest.Data restCycleBehavior;
        [ProtoBuf.ProtoMember(3)]
        public HumanCycleBehavior_Work.Data workCycleBehavior;
        [ProtoBuf.ProtoMember(4)]
        public HumanCycleBehavior_Social.Data socialCycleBehavior;
        [ProtoBuf.ProtoMember(5)]
        public HumanCycleBehavior_Entertainment.Data entertainmentCycleBehavior;
        [ProtoBuf.ProtoMember(6)]
        public HumanCycleUnitBehavior_Rest.Data restUnitBehavior;
        /// <summary>
        /// Index into StateList, with 0 meaning no active behavior.
        /// </summary>
        [ProtoBuf.ProtoMember(7)]
        public int currentCycleBehavior;
        [ProtoBuf.ProtoMember(8)]
        public HumanStateTime curAgeStateTime;
        [ProtoBuf.ProtoMember(9)]
        public HumanStateTime todayRandomStateTime;
        [ProtoBuf.ProtoMember(10)]
        public HumanStateType currentStateType;
        [ProtoBuf.ProtoMember(11)]
        public int restHour;
        [ProtoBuf.ProtoMember(12)]
        public int workHour;
        [ProtoBuf.ProtoMember(13)]
        public int entertainmentHour;
        [ProtoBuf.ProtoMember(14)]
        public int socialHour;
        [ProtoBuf.ProtoMember(15)]
        public List<SerializableKeyValue<HumanStateType, int>> stateSwitchDatas = new();
        [ProtoBuf.ProtoMember(16)]
        public int maxBehaviorDistance;
        [ProtoBuf.ProtoMember(17)]
        public int giveUpSocietyOfRest;
        [ProtoBuf.ProtoMember(18)]
        public int giveUpSocietyOfWork;
        [ProtoBuf.ProtoMember(19)]
        public float cultivationValue;
        [ProtoBuf.ProtoMember(20)]
        public bool isTryingBreakthrough;
    }
    /// <summary>
    /// Modifiers, the stop counters and cultivationKeepRatio are not written. The schedule list is
    /// stored by reference, so the Data shares the handler's list until it is written.
    /// </summary>
    public Data Serialize()
    {
        Data data = new()
        {
            isGrowUp = isGrowUp,
            restCycleBehavior = restCycleBehavior.Serialize(),
            workCycleBehavior = workCycleBehavior.Serialize(),
            socialCycleBehavior = socialCycleBehavior.Serialize(),
            entertainmentCycleBehavior = entertainmentCycleBehavior.Serialize(),
            restUnitBehavior = restUnitBehavior.Serialize(),
            currentCycleBehavior = StateList.IndexOf(currentCycleBehavior),
            curAgeStateTime = curAgeStateTime,
            todayRandomStateTime = todayRandomStateTime,
            currentStateType = currentStateType,
            restHour = restHour,
            workHour = workHour,
            entertainmentHour = entertainmentHour,
            socialHour = socialHour,
            stateSwitchDatas = stateSwitchDatas,
            maxBehaviorDistance = maxBehaviorDistance,
            giveUpSocietyOfRest = giveUpSocietyOfRest,
            giveUpSocietyOfWork = giveUpSocietyOfWork,
            cultivationValue = cultivationValue,
            isTryingBreakthrough = isTryingBreakthrough
        };
        return data;
    }

    /// <summary>
    /// Restores fields only: no OnEnter and no events run, and it relies on the sub-behaviors the
    /// constructor created. currentCycleBehavior resolves through StateList, so the saved index
    /// must match its order.
    /// </summary>
    public void Deserialize(Data data)
    {
        isGrowUp = data.isGrowUp;
        currentCycleBehavior = StateList[data.currentCycleBehavior];
        curAgeStateTime = data.curAgeStateTime;
        todayRandomStateTime = data.todayRandomStateTime;
        currentStateType = data.currentStateType;
        restHour = data.restHour;
        workHour = data.workHour;
        entertainmentHour = data.entertainmentHour;
        socialHour = data.socialHour;
        // The saved list itself becomes the live schedule.
        stateSwitchDatas = data.stateSwitchDatas;
        maxBehaviorDistance = data.maxBehaviorDistance;
        restCycleBehavior.Deserialize(data.restCycleBehavior);
        workCycleBehavior.Deserialize(data.workCycleBehavior);
        socialCycleBehavior.Deserialize(data.socialCycleBehavior);
        entertainmentCycleBehavior.Deserialize(data.entertainmentCycleBehavior);
        restUnitBehavior.Deserialize(data.restUnitBehavior);
        giveUpSocietyOfRest = data.giveUpSocietyOfRest;
        giveUpSocietyOfWork = data.giveUpSocietyOfWork;
        cultivationValue = data.cultivationValue;
        isTryingBreakthrough = data.isTryingBreakthrough;
    }
}
