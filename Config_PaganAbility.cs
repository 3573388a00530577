/*
 * Defines one pagan ability: its faith, passive abilities, conflicts, prerequisites and counter
 * settings. AddAbility registers it with the invasion control and refreshes the level HUD's round
 * data. Effect builds a standalone PaganAbility and schedules each passive ability on the current
 * readable unit without registering it. Both use the configured faith, or a random pagan faith of
 * the level when none is set. Name and description get the faith's name as the Faith sub text.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/PaganAbility")]
public class Config_PaganAbility : Config_Detail
{
    public Sprite icon;
    public Config_Faith faith;
    public int order;
    public List<PassiveAbility> passiveAbilities;
    public List<Config_PaganAbility> conflictAbilities;

    public bool withCounter;
    public UnitSelector counterUnitSelecter;

    public List<Config_PaganAbility> requestAbilities;
    public List<Config_PaganAbility> requestAbilitiesOr;
    public PaganAbilitySpecialFlag specialFlag;
    
    public void AddAbility()
    {
        // When faith is unset, a faith is drawn with the level's random source, so repeated calls
        // may pick different faiths.
        PaganInvadeControl.I.AddPaganAbility(this, faith ?? Level.I.processNodeData.paganFaiths.Random(Level.I.levelRandom));

        UIManager.Instance.GetView<UI_LevelHud>().UpdateRoundInvadeData();
    }

    //不整活的话，这东西还是需要能生效的
    //这种额外生效，不会调用handler
    public void Effect()
    {
        PaganAbility paganAbility = new PaganAbility(this, faith ?? Level.I.processNodeData.paganFaiths.Random(Level.I.levelRandom));
        paganAbility.Init();
        paganAbility.passiveAbilityHandler.Setup(false);
        
        //以当前单位作为目标
        UnitBase target = PlayerControl.I.CurrentReadableUnit;

        for (int i = 0; i < passiveAbilities.Count; i++)
        {
            PassiveAbility passiveAbility = passiveAbilities[i];

            var i1 = i;
            // Each passive ability gets its own delay drawn from its triggerDelayRange. The same
            // delay is used both for the scheduled effect action and for TriggerOnUnit.
            float triggerDelay = RandomExtend.Range(Level.I.levelRandom, passiveAbility.triggerDelayRange.x,
                passiveAbility.triggerDelayRange.y);
            InvokeActionControl.I.Invoke(triggerDelay, InvokeAction.CreatePaganAbilityEffectAction(paganAbility, i1, target));
            
            passiveAbility.TriggerOnUnit(triggerDelay, target);
        }
    }

    //显示的挂载的信仰
    public Detail GetMainDetail(Config_Faith _faith)
    {
        // The faith-filled name and description are turned into plain text before the detail is
        // built.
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

    protected override string I2GroupName => "PaganAbility";
}
