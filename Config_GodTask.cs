/*
 * Defines a god task asset: its level range, required abilities, pagan conflicts, society
 * conditions, and a goal whose target grows with level through GrowthValue. GetGoalValue shifts
 * the task level so that minLevel maps to growth step 1, and GoalValues tabulates this up to level
 * 5. The remaining methods are editor checks and I2 term export.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/GodTask")]
public class Config_GodTask : Config_Detail
{
    [TextArea] public string eventDescription;
    [Min(1)] public int minLevel = 1;
    public int limitDay;
    public bool needAbility;
    [ConfigEnum]
    public List<Config_GodAbility> abilityRequest;
    public bool conflictPaganAbility;
    [ConfigEnum]
    public List<Config_PaganAbility> conflictPaganAbilities;
    public bool conflictPaganEvent;
    [ConfigEnum]
    public List<Config_PaganEvent> conflictPaganEvents;
    public SocietySelector societyRequest;

    public EntriesPackage<GodTaskRequestType> requestEntriesPackage;
    public LocalizeText EventDescription => new() { content = I2FieldPrefix + nameof(eventDescription) };
    
    public EntryPackage<GodTaskTargetSocietyType> targetSocietyEntryPackage;
    public EntryPackage<GodTaskGoalType> goalEntryPackage;
    public GrowthValue goalValue;

    public int GetGoalValue(int _level)
    {
        // Example: with minLevel 2, level 4 asks for growth step 3.
        return goalValue.GetValue(_level - minLevel + 1);
    }

    public  Dictionary<int,int> GoalValues
    {
        get
        {
            Dictionary<int,int> dic = new Dictionary<int, int>();
            // The upper bound is fixed at 5, so a minLevel above 5 gives an empty table.
            var maxLevel = 5;
            for (int i = minLevel;i<=maxLevel ;i++)
            {
                dic.Add(i, GetGoalValue(i));
            }

            return dic;
        }
    }


    public void Upgrade()
    {
        Debug.Log("Upgrade");
        // Upgrades every request entry first and the goal entry after them.
        foreach (var entry in requestEntriesPackage.entries)
        {
            entry.Upgrade();
        }
        goalEntryPackage.Entry.Upgrade();
    }

    public void Check()
    {
        // Logs an error unless the description contains both fixed text markers.
        if (description.Contains("在")&&description.Contains("天内"))
        {
            
        }
        else
        {
            Debug.Log("Error", this);
        }
    }

    public void CheckSocietyRequest()
    {
        Debug.Log(TaskControl.I.IsTaskPass(PlayerControl.I.CurrentReadable as Society,this));
    }

    protected override string I2GroupName => "GodTask";

    public override List<I2Data> I2Datas
    {
        get
        {
            List<I2Data> list = base.I2Datas;
            list.Add(new I2Data(I2FieldPrefix + nameof(eventDescription), eventDescription));
            return list;
        }
    }
}

[Serializable]
public class GrowthValue
{
    public enum GrowthType
    {
        None,
        Linear,
        Power,
    }
    public GrowthType type;
    //点数
    public int baseValue;
    //加值
    public float addition;
    //幂指数
    public float power;

    /// <summary>
    /// Linear adds the addition once per level above 1, Power multiplies the base by power raised
    /// to (level - 1), and None returns baseValue. Example: base 10 gives 15 at level 3 with
    /// addition 2.5, and 40 at level 3 with power 2.
    /// </summary>
    public int GetValue(int _level)
    {
        switch (type)
        {
            case GrowthType.Linear:
                return Mathf.RoundToInt(baseValue + addition * (_level - 1));
            case GrowthType.Power:
                return Mathf.RoundToInt(baseValue * Mathf.Pow(power, _level - 1));
        }

        return baseValue;
    }
}
