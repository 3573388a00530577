/*
 * An artifact asset holding an icon, a rarity, an optional god, named float values and passive
 * abilities. Through IDetailViewData it reports its rarity score as its level and has no next
 * level. As an IBlackboard it reads initial floats from modifiableValue and always returns a fresh
 * ValueModifier. AddAbility passes the artifact to PlayerControl.I.ActiveArtifact.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


[CreateAssetMenu(menuName = "Config/Artifact")]
public class Config_Artifact : Config_Detail, IDetailViewData,IBlackboard
{
    public Sprite icon;

    [ConfigEnum]
    public Config_Rarity raity;

    [ConfigEnum]
    public Config_God specifyGod;

    public List<SerializableKeyValue<string, float>> modifiableValue;

    public List<PassiveAbility> passiveAbilities;

    public override LocalizeText Description
    {
        get
        {
            LocalizeText t = new LocalizeText();
            // Gives the rarity label, a colon and the rarity name, then a blank line, then the
            // base description.
            t.content = "{0}:{1}\n\n{2}";
            t.AddSubText("0",Config_LocalizedText.I.uiRarity.Text);
            // The null-conditional leaves this sub text null when no rarity is set.
            t.AddSubText("1",raity?.DisplayName);
            t.AddSubText("2", base.Description);

            return t;
        }
    }
    public void AddAbility()
    {
        PlayerControl.I.ActiveArtifact(this);
    }
    int IDetailViewData.Level => raity.score;
    public void GetIcon()
    {
    }
    Sprite IDetailViewData.Icon => icon;
    Config_Detail IDetailViewData.DetailConfig => this;
    IDetailViewData IDetailViewData.NextLevelDetailViewData => null;

    protected override string I2GroupName => "Artifact";

    float? IBlackboard.GetInitialValue_Float(string _key)
    {
        // Linear search: with duplicate keys the first one wins, and an absent key gives null.
        foreach(var keyPair in modifiableValue)
        {
            if(keyPair.key == _key)
            {
                return keyPair.value;
            }
        }
        return null;
    }
    ValueModifier IBlackboard.GetModifier(string _key)
    {
        return new ValueModifier();
    }
}
