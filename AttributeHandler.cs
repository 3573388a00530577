/*
 * Keeps a unit's stored attribute numbers (hunger, age, lifetime, health, strength, charm, wisdom,
 * happiness and devotion to each faith) and exposes modified readings of them. Each public reading
 * passes the stored number through the modifier that the holder's unit linker keeps for that
 * attribute type. The Raw methods read or write the stored number directly and then flag combat
 * power as stale. Level readings map a clamped value to a config entry. A devotion change can
 * switch the unit's faith, which for humans halves the devotion to every other faith. Serialize
 * and Deserialize copy the stored fields to and from a protobuf record.
 */
using ProtoBuf;
using UnityEngine;
public class AttributeHandler
{
    public const int MAX_ATTRIBUTE_VALUE = 10000; // 属性最大值。
    public UnitBase holder;
    public int hungry;
    public int age;
    public int health;
    public int healthMax;
    /// <summary>
    /// Null until ChangeFaith or Deserialize sets it; IsEmptyFaith treats null the same as the
    /// empty-faith config.
    /// </summary>
    public Config_Faith currentFaith;
    public Config_Age currentAge;
    /// <summary>
    /// Works out the age stage lazily on first read. The currentAge field itself can still be null
    /// before that, so read through this property.
    /// </summary>
    public Config_Age CurrentAge
    {
        get
        {
            if (currentAge==null)
            {
                UpdateAge();
            }
            return currentAge;
        }
    }
    /// <summary>
    /// Stored starting values. Lifetime starts at 1, and the Lifetime reading is floored at 1 as
    /// well.
    /// </summary>
    public int lifetime=1;
    public int strength=50;
    public int charm=50;
    public int wisdom=50;
    public int happiness=50;
    /// <summary>
    /// One slot per faith config, indexed by Config_Faith.index. The size is fixed from the faith
    /// table when the handler is built, and Deserialize replaces the whole array.
    /// </summary>
    public int[] faithDevotions = new int[ConfigTables.I.faiths.Count];
    /// <summary>
    /// Registers itself on the holder's unit linker, so the linker must already exist. Hunger
    /// starts at GetAttributeMaxValue(Hungry), which falls to the default case and gives
    /// GeneralMaxValue, 100.
    /// </summary>
    public AttributeHandler(UnitBase _holder)
    {
        holder = _holder;
        holder.unitLinker.attributeHandler = this;
        hungry = GetAttributeMaxValue(AttributeType.Hungry);
    }
    // 更新年龄配置。
    public void UpdateAge()
    {
        // Looks up the stage from the linker's general lifetime together with the modified
        // Lifetime and Age, so modifiers on either can shift the stage.
        var age_ = ConfigTables.I.GetAge(holder.unitLinker.GetGeneralLifeTime(), Lifetime, Age);
        // The event and the unit-change call fire only when the stage actually differs, so
        // repeated calls at the same age do nothing.
        if (currentAge != age_)
        {
            currentAge = age_;
            holder.unitLinker.Invoke(UnitEventType.AgeConfigChange);
            holder.unitLinker.UnitChange();
        }
    }
    /// <summary>
    /// Each reading below fetches the linker's modifier for its type, creating it if absent, and
    /// applies it to the stored field; the stored field is left as is.
    /// </summary>
    public int Hungry => holder.unitLinker.calculateAttributeDict.GetValueOrCreate(AttributeType.Hungry).Modify(hungry);
    public int Age => holder.unitLinker.calculateAttributeDict.GetValueOrCreate(AttributeType.Age).Modify(age);
    /// <summary>
    /// The modified lifetime never reads below 1, even when modifiers or raw edits push it lower.
    /// </summary>
    public int Lifetime => Mathf.Max(1, holder.unitLinker.calculateAttributeDict.GetValueOrCreate(AttributeType.Lifetime).Modify(lifetime));
    public int Health => holder.unitLinker.calculateAttributeDict.GetValueOrCreate(AttributeType.Health).Modify(health);
    public int HealthMax => holder.unitLinker.calculateAttributeDict.GetValueOrCreate(AttributeType.HealthMax).Modify(healthMax);
    public int Strength => holder.unitLinker.calculateAttributeDict.GetValueOrCreate(AttributeType.Strength).Modify(strength);
    public int Charm => holder.unitLinker.calculateAttributeDict.GetValueOrCreate(AttributeType.Charm).Modify(charm);
    public int Wisdom => holder.unitLinker.calculateAttributeDict.GetValueOrCreate(AttributeType.Wisdom).Modify(wisdom);
    public int Happiness => holder.unitLinker.calculateAttributeDict.GetValueOrCreate(AttributeType.Happiness).Modify(happiness);
    /// <summary>
    /// Stored devotion, without any modifier, at the faith's index.
    /// </summary>
    public int GetFaithDevotion(Config_Faith _faithConfig) => faithDevotions[_faithConfig.index];
    /// <summary>
    /// 通用最大值，多数属性使用此做最大值。
    /// </summary>
    public int GeneralMaxValue => 100;
    /// <summary>
    /// 生存率，当前值占最大值的百分比。
    /// </summary>
    public int HealthPercent => (int)(Mathf.Clamp01((float)Health / HealthMax) * GeneralMaxValue);
    /// <summary>
    /// Level configs are keyed by the modified value clamped into 0..GeneralMaxValue, so a reading
    /// of 130 picks entry 100 and -5 picks entry 0.
    /// </summary>
    public Config_Hungry HungryConfig => ConfigTables.I.hungryDict[Mathf.Clamp(Hungry, 0, GeneralMaxValue)];
    /// <summary>
    /// HealthPercent is already within 0..100: for example, Health 30 of HealthMax 120 gives 0.25,
    /// times 100 = 25, the key used here.
    /// </summary>
    public Config_Health HealthConfig => ConfigTables.I.healthDict[HealthPercent];
    public Config_Strength StrengthConfig => ConfigTables.I.strengthDict[Mathf.Clamp(Strength, 0, GeneralMaxValue)];
    public Config_Charm CharmConfig => ConfigTables.I.charmDict[Mathf.Clamp(Charm, 0, GeneralMaxValue)];
    public Config_Wisdom WisdomConfig => ConfigTables.I.wisdomDict[Mathf.Clamp(Wisdom, 0, GeneralMaxValue)];
    public Config_Happiness HappinessConfig => ConfigTables.I.happinessDict[Mathf.Clamp(Happiness, 0, GeneralMaxValue)];
    /// <summary>
    /// Stored devotion is clamped into the faith devotion range from the config table before the
    /// lookup.
    /// </summary>
    public Config_FaithDevotion GetFaithDevotionConfig(Config_Faith _faithConfig) => ConfigTables.I.faithDevotionDict[Mathf.Clamp(GetFaithDevotion(_faithConfig), ConfigTables.I.faithDevotionRange.x, ConfigTables.I.faithDevotionRange.y)];
    public bool IsEmptyFaith => currentFaith == null || currentFaith.isEmpty;
    /// <summary>
    /// 直接根据属性类型进行属性修改，不会有属性修饰符,_source是产生影响的来源类型。
    /// 尽可能使用引用的方式在AttributeHandler以外的部分对属性进行访问。
    /// 通过Get（GetAttributeValue）和Set（ModifyAttribute）方法时，可能会根据上下文对属性值产生修饰。
    /// 不同属性类型有不同的单位，请查询配置表右侧的单位情况。
    /// </summary>
    /// <param name="_type">要改变的属性类型</param>
    /// <param name="_value">改变的值</param>
    public void RawAttributeModify(AttributeType _type, int _value, AttributeModifySourceType _source = AttributeModifySourceType.None)
    {
        // Each case adds _value to the stored field. Most cases clamp to 0..GetAttributeMaxValue,
        // which reads modified values: health 90 + 20 with a modified HealthMax of 100 stores 100.
        switch (_type)
        {
            case AttributeType.Age:
                // Age has only a floor of 0, not the Lifetime maximum. The stage is refreshed at
                // once, and the achievement check uses the modified Age.
                age = Mathf.Max(age + _value, 0);
                UpdateAge();
                if (holder is Human human && Age >= Config_Achievement.I.oldHumanAgeRequest)
                {
                    SteamManager.UnlockAchievement(Config_Achievement.I.oldHumanAchievementKey);
                }
                break;
            case AttributeType.Lifetime:
                // Lifetime is not clamped here, although its reading is floored at 1.
                lifetime += _value;
                break;
            case AttributeType.Health:
                var oldHealth = health;
                health = Mathf.Clamp(health + _value, 0, GetAttributeMaxValue(_type));
                var newHealth = health;
                // Heal fires whenever health did not drop, so a zero change also fires it,
                // including one absorbed by the clamp at the maximum. A drop fires nothing here.
                if (oldHealth <= newHealth)
                {
                    holder.unitLinker.Invoke(UnitEventType.Heal, _source);
                }
                break;
            case AttributeType.Charm:
                charm = Mathf.Clamp(charm + _value, 0, GetAttributeMaxValue(_type));
                break;
            case AttributeType.Happiness:
                happiness = Mathf.Clamp(happiness + _value, 0, GetAttributeMaxValue(_type));
                break;
            case AttributeType.Strength:
                strength = Mathf.Clamp(strength + _value, 0, GetAttributeMaxValue(_type));
                break;
            case AttributeType.Wisdom:
                wisdom = Mathf.Clamp(wisdom + _value, 0, GetAttributeMaxValue(_type));
                break;
            case AttributeType.Hungry:
                hungry = Mathf.Clamp(hungry + _value, 0, GetAttributeMaxValue(_type));
                break;
            case AttributeType.FamilyMoney:
                // Money lives on the holder's family, not on this handler, and is not clamped; the
                // holder needs a family for this case.
                holder.Family.money += _value;
                break;
            case AttributeType.HealthMax:
                // Lowering HealthMax does not lower the stored health, so health can sit above the
                // new maximum until the next Health change clamps it.
                healthMax = Mathf.Clamp(healthMax + _value, 0, GetAttributeMaxValue(_type));
                break;
            default:
                // Types without a stored field throw, and the stale flag below is then skipped.
                throw new System.NotImplementedException();
        }
        // Runs after every handled change so the linker can decide whether cached battle power
        // depends on this type.
        holder.unitLinker.MarkBattlePowerStaleIfAttributeAffectsCombat(_type);
    }

    /// <summary>
    /// 直接获取原始属性值，不会有属性修饰符。除非你知道自己在做什么，否则永远不要使用此方法。
    /// </summary>
    public int GetRawAttributeValue(AttributeType _type)
    {
        // Returns the stored numbers. FamilyMoney has no modifier either way, so it matches
        // GetAttributeValue.
        switch (_type)
        {
            case AttributeType.Age:
                return age;
            case AttributeType.Lifetime:
                return lifetime;
            case AttributeType.Health:
                return health;
            case AttributeType.HealthMax:
                return healthMax;
            case AttributeType.Charm:
                return charm;
            case AttributeType.Happiness:
                return happiness;
            case AttributeType.Strength:
                return strength;
            case AttributeType.Wisdom:
                return wisdom;
            case AttributeType.Hungry:
                return hungry;
            case AttributeType.FamilyMoney:
                return holder.Family.money;
            default:
                throw new System.NotImplementedException();
        }
    }
    /// <summary>
    /// Overwrites the value without clamping and without the Heal event. Only Age refreshes the
    /// stage, and combat power is flagged stale as in RawAttributeModify.
    /// </summary>
    public void SetRawAttributeValue(AttributeType _type, int _value)
    {
        switch (_type)
        {
            case AttributeType.Age:
                age = _value;
                UpdateAge();
                break;
            case AttributeType.Lifetime:
                lifetime = _value;
                break;
            case AttributeType.Health:
                health = _value;
                break;
            case AttributeType.HealthMax:
                healthMax = _value;
                break;
            case AttributeType.Charm:
                charm = _value;
                break;
            case AttributeType.Happiness:
                happiness = _value;
                break;
            case AttributeType.Strength:
                strength = _value;
                break;
            case AttributeType.Wisdom:
                wisdom = _value;
                break;
            case AttributeType.Hungry:
                hungry = _value;
                break;
            case AttributeType.FamilyMoney:
                holder.Family.money = _value;
                break;
            default:
                throw new System.NotImplementedException();
        }
        holder.unitLinker.MarkBattlePowerStaleIfAttributeAffectsCombat(_type);
    }
    /// <summary>
    /// 直接根据属性类型获得属性值，包括属性修饰符。
    /// </summary>
    /// <param name="_type">要获得的属性类型</param>
    public int GetAttributeValue(AttributeType _type)
    {
        // Same cases as the raw getter, but each goes through its modified property; FaithDevotion
        // and other types throw.
        switch (_type)
        {
            case AttributeType.Age:
                return Age;
            case AttributeType.Lifetime:
                return Lifetime;
            case AttributeType.Health:
                return Health;
            case AttributeType.HealthMax:
                return HealthMax;
            case AttributeType.Charm:
                return Charm;
            case AttributeType.Happiness:
                return Happiness;
            case AttributeType.Strength:
                return Strength;
            case AttributeType.Wisdom:
                return Wisdom;
            case AttributeType.Hungry:
                return Hungry;
            case AttributeType.FamilyMoney:
                return holder.Family.money;
            default:
                throw new System.NotImplementedException();
        }
    }
    /// <summary>
    /// 通过属性类型获取其最大值，最大值是体现在属性定义上的。
    /// </summary>
    /// <param name="_type">要获得的属性类型</param>
    public int GetAttributeMaxValue(AttributeType _type)
    {
        // Age is capped by the modified Lifetime and Health by the modified HealthMax, while
        // HealthMax is effectively uncapped. Every other type, Lifetime included, returns 100.
        switch (_type)
        {
            case AttributeType.Age:
                return Lifetime;
            case AttributeType.Lifetime:
                return GeneralMaxValue;
            case AttributeType.Health:
                return HealthMax;
            case AttributeType.HealthMax:
                return int.MaxValue;
            default:
                return GeneralMaxValue;
        }
    }
    public void ModifyFaithDevotion(Config_Faith _faith, int _value, bool _ignoreFaithAcceptance = false)
    {
        // Only humans hold devotion; any other holder returns with nothing changed.
        if (!(holder is Human human)) return;
        var index = _faith.index;
        // 如果不是无信仰，则需要根据单位属性来修饰数值。
        if (!_faith.isEmpty && !_ignoreFaithAcceptance)
        {
            // The unit's faith-acceptance modifier scales the change. Calls with
            // _ignoreFaithAcceptance take the raw amount.
            _value = holder.unitLinker.faithAcceptance.Modify(_value);
        }
        var newValue = faithDevotions[index] + _value;
        var range = ConfigTables.I.faithDevotionRange;
        // The stored devotion stays within the configured range, whatever the size of the change.
        faithDevotions[index] = Mathf.Clamp(newValue, range.x, range.y);
        var maxFaith = currentFaith;
        // Picks the faith with the highest devotion. The current faith counts 0.1 lower, so on a
        // tie another faith wins; among other tied faiths the lowest index wins because the
        // comparison is strict. Example: devotions [40, 60, 60] with current index 1 score 40,
        // 59.9 and 60, so index 2 is chosen.
        var maxFaithValue = float.MinValue;
        for (int i = 0; i < faithDevotions.Length; i++)
        {
            float faithValue = faithDevotions[i];
            if (currentFaith!=null && i == currentFaith.index)
            {
                faithValue -= 0.1f;
            }
            if (faithValue>maxFaithValue)
            {
                maxFaithValue = faithValue;
                maxFaith=ConfigTables.I.faiths[i];
            }
        }
        // ChangeFaith runs only when the winner differs from the faith already held.
        if (maxFaith != currentFaith)
        {
            ChangeFaith(maxFaith);
        }
    }
    /// <summary>
    /// Can also be called directly to force a faith regardless of devotion totals.
    /// </summary>
    public void ChangeFaith(Config_Faith _newFaith)
    {
        if (holder is Human human)
        {
            // Only human changes in the main world are reported to UnitControl.
            if (holder.World == Config_Level.I.mainWorld)
            {
                UnitControl.I.OnHumanFaithChange(holder as Human, currentFaith, _newFaith);
            }
            if (human.presetHuman == Config_Achievement.I.jesusPreset && _newFaith == Config_Achievement.I.olympionFaith)
            {
                SteamManager.UnlockAchievement(Config_Achievement.I.jesusTurnOlympionAchievementKey);
            }
        }
        // No log on the first assignment, when there was no previous faith. The log goes through
        // the animal handler only when one exists.
        if(currentFaith!=null)
        {
            var logContent = Config_LocalizedText.I.logFaithChange.Text;
            logContent.AddSubText("OldFaith", currentFaith.DisplayName);
            logContent.AddSubText("NewFaith", _newFaith.DisplayName);
            holder.unitLinker.animalHandler?.LogEvent(logContent);
        }
        var oldFaith=currentFaith;
        // Must be set before the loop, which skips the new faith's index.
        currentFaith = _newFaith;
        if (holder is Human)
        {
            for (int i = 0; i < faithDevotions.Length; i++)
            {
                if (i != currentFaith.index)
                {
                    // Shifting right halves each other devotion, rounding toward negative
                    // infinity: 7 becomes 3 and -7 becomes -4.
                    faithDevotions[i] >>= 1;
                }
            }
        }
        // The payload is the (old, new) tuple; old is null on a first assignment.
        holder.unitLinker.Invoke(UnitEventType.FaithChange, (oldFaith,_newFaith));
        holder.unitLinker.unitViewHandler.RefreshStatus();
        holder.unitLinker.UnitChange();
        if (holder is Human&&currentFaith.IsOlympion)
        {
            Level.I.CompleteGuide(GuideType.TurnFaithHuman);
        }
    }
    /// <summary>
    /// Protobuf record of the stored fields. Member numbers decide how saved data maps to fields,
    /// and faith and age configs are kept as strings.
    /// </summary>
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int hungry;
        [ProtoMember(2)]
        public int age;
        [ProtoMember(3)]
        public int lifetime = 1;
        [ProtoMember(4)]
        public int health;
        [ProtoMember(5)]
        public int healthMax;
        [ProtoMember(6)]
        public int strength = 50;
        [ProtoMember(7)]
        public int charm = 50;
        [ProtoMember(8)]
        public int wisdom = 50;
        [ProtoMember(9)]
        public int happiness = 50;
        [ProtoMember(10)]
        public string currentFaith;
        [ProtoMember(11)]
        public int[] faithDevotions;
        [ProtoMember(12)]
        public string currentAge;
    }
    /// <summary>
    /// The devotion array reference is shared with the record, not copied, so later edits to this
    /// handler show up in a record not yet written out.
    /// </summary>
    public AttributeHandler.Data Serialize()
    {
        return new AttributeHandler.Data()
        {
            hungry = hungry,
            age = age,
            lifetime = lifetime,
            health = health,
            healthMax = healthMax,
            strength = strength,
            charm = charm,
            wisdom = wisdom,
            happiness = happiness,
            currentFaith = currentFaith?.Serialize(),
            faithDevotions = faithDevotions,
            currentAge = currentAge?.Serialize()
        };
    }
    /// <summary>
    /// Adopts the record's devotion array and sets the age stage directly. It calls neither
    /// UpdateAge nor ChangeFaith, so no events fire.
    /// </summary>
    public void Deserialize(AttributeHandler.Data data)
    {
        hungry = data.hungry;
        age = data.age;
        lifetime = data.lifetime;
        health = data.health;
        healthMax = data.healthMax;
        strength = data.strength;
        charm = data.charm;
        wisdom = data.wisdom;
        happiness = data.happiness;
        currentFaith = data.currentFaith.Deserialize <Config_Faith>();
        faithDevotions = data.faithDevotions;
        currentAge =data.currentAge.Deserialize <Config_Age>();
    }
}
