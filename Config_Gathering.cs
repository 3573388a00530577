/*
 * Config_Gathering is a gathering asset that adds unlock rules, target checking, duration, range,
 * type, a personal behavior, a blackboard, resource needs and effect entries to the detail config.
 * Its referenced details list the personal behavior first, and its blackboard reads values from
 * the blackboard key list.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[CreateAssetMenu(menuName = "Config/Gathering")]
public class Config_Gathering : Config_Detail, IBlackboard
{
    public bool isTechLock = false;
    public Sprite icon;

    public bool isNeedTarget;
    public UnitChecker unitChecker;

    public int duration = 24; // 持续时间
    public int effectRange = 10; // 影响范围大小

    public GatheringType type;
    [ConfigEnum] public Config_PersonalBehavior personalBehavior;
    public List<SerializableKeyValue<string, float>> blackboard;

    public List<SerializableKeyValue<Config_Resource, int>> needResources;

    public EntriesPackage<TriggerEffectType> effectEntries = new();

    public override List<Config_Detail> RefDetails
    {
        get
        {
            // Putting personalBehavior first makes it the first detail found in the reference
            // walk. A null behavior is skipped by GetRefDetails.
            List<Config_Detail> refDetails = new();
            refDetails.Add(personalBehavior);
            refDetails.AddRange(base.RefDetails);
            return refDetails;
        }
    }

    /// <summary>
    /// A tech-locked gathering needs a society whose unlock list holds it, so a null society leaves
    /// it locked.
    /// </summary>
    public bool IsUnlock(Society _society) => !isTechLock || (_society != null && _society.societyLinker.unlockGatherings.Contains(this));

    //升级方法
    public void Upgrade()
    {
        Debug.Log("Upgrade");
        effectEntries.Entries.Upgrade();
    }



    protected override string I2GroupName => "Gathering";

    float? IBlackboard.GetInitialValue_Float(string _key)
    {
        // A missing key yields 0 instead of null, so blackboard formatting always has a number.
        return blackboard.Find(a => a.key == _key)?.value ?? 0f;
    }

    ValueModifier IBlackboard.GetModifier(string _key)
    {
        return new ValueModifier();
    }
}
