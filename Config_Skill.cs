/*
 * Skill configuration: cooldown in hours, request and trigger entries, animation event and prefab,
 * effects, sounds with delays, and effect entries for the target and the source.
 */
using GameModules.SoundModule;
using UnityEngine;

/// <summary>
/// 技能需要花费，对应生效技能
/// </summary>
[CreateAssetMenu(menuName = "Config/Skill")]
public class Config_Skill : Config_Detail
{
    public float cdHour = 12;

    public EntriesPackage<SkillRequestType> requestEntriesPackage;

    public EntryPackage<SkillTriggerType> triggerEntriesPackage;

    public AnimEventType animEvent;

    public GameObject animPrefab;
    public float fxDelay = 0;
    public GameObject triggerFX;

    public GameObject triggerFXToTarget;

    public float fxRange = 0;

    public SoundEffectConfig triggerSound;

    public SoundEffectConfig triggerSoundToTarget;

    public float delay = 0;
    /// <summary>
    /// Effects are split by recipient, with one package for the target and one for the source.
    /// </summary>
    public EntriesPackage<TriggerEffectType> effectToTargetEntries;

    public EntriesPackage<TriggerEffectType> effectToSourceEntries;

}
