/*
 * A buff asset: display, stacking, duration, contagion and a list of abilities. Buffs form level
 * chains through lastLevelBuff and nextLevelBuff; Level and BaseBuff walk lastLevelBuff back until
 * they reach a buff with isBaseBuff set. HourDuration and GetModifier first look in
 * AbilityControl.AbilityLinker dictionaries for runtime adjustments and fall back to the
 * configured values. RefreshRef refreshes lower levels first, then finds this buff's successor in
 * ConfigTables.I.buffs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Buff")]
public class Config_Buff : Config_Detail, IBlackboard
{
    public Sprite icon;
    public UnitSelector unitSelector;
    /// <summary>
    /// 负面状态 
    /// 不能从身上移除除非有驱散效果
    /// 同样可以通过驱散效果让人主动接受
    /// </summary>
    public bool isNegative;

    /// <summary>
    /// 增益状态
    /// 不能从身上移除
    /// 
    /// 触发竞技场暂停，首次获取时
    /// 触发味不起作用，移除味不起作用
    /// 
    /// 触发奖励点显示 
    /// 触发是否分数特效
    /// </summary>
    public bool isPositive;

    public bool isResidentShow = true;

    public bool isDeadRemove = true;


    public int maxLayer;
    public float layerSize;
    public MergeType mergeType;
    public DurationType durationType;
    /// <summary>
    /// 最好大于1
    /// </summary>
    [Min(0.1f)]
    public float hourDuration;

    /// <summary>
    /// 特效生命长度使用时间
    /// </summary>
    public GameObject fxLifeTime;
    public bool fxLifeFollowViewPos;
    public bool fxSizeIgnoreViewSize;
    public Vector2 fxLifeTimePivot;


    /// <summary>
    /// 基础BUFF才会显示在UI上
    /// 并且不会在移除时触发BUFF
    /// </summary>
    public bool isBaseBuff;
    //实际上只有base才会
    public Config_Buff lastLevelBuff;
    public Config_Buff nextLevelBuff;

    public bool canBeTreat;
    public BuffFlag buffFlag;

    public int level;
    public ContagiousType contagiousType;
    public float contagiousProb;
    /// <summary>
    /// Defaults to 1 hour.
    /// </summary>
    public int contagiousHour = 1;
    public float contagiousRange;

    public List<SerializableKeyValue<string, float>> modifiableValue;
    public List<BuffAbility> abilities;

    public float HourDuration
    {
        get
        {
            // A modifier registered for this buff transforms the configured hours; otherwise the
            // raw value is returned.
            if(AbilityControl.AbilityLinker.buffDuration.TryGetValue(this,out var ma))
            {
                return ma.Modify(hourDuration);
            }
            return hourDuration;
        }
    }
    public int Level
    {
        get
        {
            // Counts steps back to the base buff: a base buff gives 1, and a buff whose
            // lastLevelBuff is the base gives 2. Every non-base buff must reach a base buff
            // through lastLevelBuff.
            int x = 1;
            var curBuff = this;
            while(!curBuff.isBaseBuff)
            {
                x++;
                curBuff = curBuff.lastLevelBuff;
            }
            return x;
        }
    }
    public Config_Buff BaseBuff
    {
        get
        {
            var curBuff = this;
            while (!curBuff.isBaseBuff)
            {
                curBuff = curBuff.lastLevelBuff;
            }
            return curBuff;
        }
    }

    public override LocalizeText Description
    {
        get
        {
            // c numbers the placeholders; each section appends "{c}" to content and registers its
            // sub text under the same key.
            var c = 0;
            LocalizeText t = new LocalizeText();
            t.content += $"{{{c}}}";
            t.AddSubText(c.ToString(), base.Description);
            c++;
            // Only timed buffs show a duration.
            if (durationType == DurationType.Temp)
            {
                var temT = Config_LocalizedText.I.buffDuraction.Text;
                // With "0.#", 2.0 hours prints as "2" and 1.5 as "1.5".
                temT.AddSubText("0", new LocalizeText() { content = HourDuration.ToString("0.#") });
                t.content += $"{Config_LocalizedText.I.uiComma}{{{c}}}";
                t.AddSubText(c.ToString(), temT);
                c++;
            }
            var layerT = Config_LocalizedText.I.buffLayer.Text;

            layerT.AddSubText("0", new LocalizeText() { content = maxLayer.ToString() });
            // The layer placeholder appears in content only when maxLayer is above 1. For example,
            // a Temp buff with maxLayer 3 yields "{0}{comma}{1}{comma}{2}".
            t.content += maxLayer > 1 ? $"{Config_LocalizedText.I.uiComma}{{{c}}}" : $"";
            t.AddSubText(c.ToString(), layerT);
            c++;
            
            return t;
        }
    }

    public void Upgrade()
    {
        Debug.Log("Upgrade");
        // Upgrades each ability's trigger entry and effect entries.
        foreach(var ab in abilities)
        {
            ab.triggerEntry.Entry.Upgrade();

            ab.effectEntries.Entries.Upgrade();
        }
    }

    public void RefreshRef()
    {
        if(lastLevelBuff != null)
        {
            // The recursion refreshes lower levels before this one.
            lastLevelBuff.RefreshRef();
        }

        // Find returns the first buff whose lastLevelBuff is this one, or null if there is none.
        nextLevelBuff = ConfigTables.I.buffs.Find(a => a.lastLevelBuff == this);
    }


    float? IBlackboard.GetInitialValue_Float(string _key)
    {
        foreach (var keyPair in modifiableValue)
        {
            if (keyPair.key == _key)
            {
                return keyPair.value;
            }
        }
        return null;
    }
    ValueModifier IBlackboard.GetModifier(string _key)
    {
        // Modifiers are keyed by the pair of this buff and the value key; a missing pair yields an
        // empty ValueModifier.
        var dict = AbilityControl.AbilityLinker.buffModifierDict;
        if(dict.TryGetValue((this,_key),out var mod))
        {
            return mod;
        }
        else
        {
            return new ValueModifier();
        }
    }
    protected override string I2GroupName => "Buff";
}

/// <summary>
/// One buff ability: buff and unit counts, a trigger part (triggerEffect with a unit checker, a
/// trigger entry and effect entries) and a state part (stateEffect with a state entry).
/// </summary>
[System.Serializable]
public class BuffAbility
{
    public BuffCount buffCount;
    public UnitCount unitCount;

    public bool triggerEffect;

    public UnitChecker unitChecker;
    public EntryPackage<BuffTriggerType> triggerEntry;
    public EntriesPackage<TriggerEffectType> effectEntries;

    public bool stateEffect;
    public EntryPackage<BuffStateType> buffStateEntry;
}
