/*
 * Defines one pagan event: a trigger description, a faith, trigger and follow-up requirements, a
 * weight and an earliest level hour, and the abilities it runs. TriggerEvent wraps it in a
 * PaganEvent, using the configured faith or, when none is set, a random pagan faith of the level,
 * and triggers that event. Name and description get the faith's name as the Faith sub text. The
 * trigger description is localized under the same field prefix that I2Datas exports.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/PaganEvent")]
public class Config_PaganEvent : Config_Detail
{
    [TextArea] public string triggerDescription;
    public Sprite icon;
    public Config_Faith faith;
    public int order;

    public EntriesPackage<RequestType> triggerRequestEntriesPackage;
    
    public List<PaganEventAbility> paganEventAbilities;

    public float minLevelHour;
    public float weight = 1;

    public List<Config_PaganAbility> requestAbilities; //技能要求技能

    public EntriesPackage<RequestType>
        requestEntriesPackage; //课题要求
    public PaganEventSpecialFlag specialFlag;

    /// <summary>
    /// Holds only the localization key; the raw triggerDescription text is exported as that key's
    /// source text in I2Datas.
    /// </summary>
    public virtual LocalizeText TriggerDescription => new LocalizeText { content = I2FieldPrefix + "triggerDescription"};

    public Detail GetMainDetail(Config_Faith _faith)
    {
        return GetMainDetail(GetDisplayName(_faith).Text, GetDescription(_faith).Text);
    }

    public LocalizeText GetDisplayName(Config_Faith _faith)
    {
        LocalizeText displayName = DisplayName;
        displayName.AddSubText("Faith", _faith.DisplayName);
        return displayName;
    }
    
    public LocalizeText GetDescription(Config_Faith _faith)
    {
        LocalizeText description = Description;
        description.AddSubText("Faith", _faith.DisplayName);
        return description;
    }
    
    protected override string I2GroupName => "PaganEvent";
    public override List<I2Data> I2Datas
    {
        get
        {
            var i2Datas = base.I2Datas;
            // Uses the same key as TriggerDescription, so the two must keep the same prefix and
            // suffix.
            i2Datas.Add(new I2Data(I2FieldPrefix + "triggerDescription", triggerDescription));
            return i2Datas;
        }
    }

    public void TriggerEvent()
    {
        // When faith is unset, the faith is drawn with the level's random source, so two triggers
        // may use different faiths.
        PaganEvent paganEvent = new PaganEvent(this, faith ?? Level.I.processNodeData.paganFaiths.Random(Level.I.levelRandom));
        
        paganEvent.TriggerEvent();
    }

    public void Upgrade()
    {
        
    }
}

/// <summary>
/// One ability of an event: a trigger entry with a unit animation, effect and sound, then a delay
/// range with its own effect and sound, and the effect entries it runs.
/// </summary>
[System.Serializable]
public class PaganEventAbility
{
    public EntryPackage<PaganEventTriggerType> triggerEntry;

    public AnimEventType triggerUnitAnim;
    public GameObject triggerUnitFX;
    public GameModules.SoundModule.SoundEffectConfig triggerSound;
    
    public Vector2 triggerDelayRange;
    public GameObject triggerDelayUnitFX;
    public GameModules.SoundModule.SoundEffectConfig triggerDelaySound;
    public EntriesPackage<TriggerEffectType> effectEntries;
}
