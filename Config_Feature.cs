/*
 * Feature levels form a chain: lastFeature points back toward a base feature, and nextFeature
 * points forward. Level walks back to the base and MaxLevel walks forward from it. RefreshRef
 * rebuilds the forward links from the feature table, so MaxLevel depends on it having run first.
 * Description joins the base description with tags for level, inheritance and uniqueness, then
 * uses this asset as its formatter. The formatter resolves "{key}" placeholders through the
 * blackboard, which reads modifiableValue.
 */
using System;
using GameModules.SoundModule;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Feature")]
public class Config_Feature : Config_Detail, IBlackboard, ITextSpecialFormater
{
    public bool isBaseFeature = true;
    public Sprite icon;
    public Config_Feature lastFeature;
    public Config_Feature nextFeature;
    public bool isDominant;
    public float naturalRatio;
    public UnitSelector unitSelector;
    public bool notInherited;
    public bool isOnlyOne;
    public GameObject getFX;
    public SoundEffectConfig getSound;
    public Config_Text getScreenTip;
    public Config_CameraShake getCameraShake;
    public GameObject fxLifeTime;
    public bool fxLifeFollowViewPos;
    public Vector2 fxLifeTimePivot;
    public List<SerializableKeyValue<string, float>> modifiableValue;
    public List<FeatureAbility> abilities;
    public ValueModifier scale;
    public FeatureFlag featureFlag;
    public float weight = 0;

    /// <summary>
    /// Counts steps back to the first base feature, so for base ← A ← B, B gives 3. Every non-base
    /// feature must reach a base through lastFeature, or the walk dereferences null.
    /// </summary>
    public int Level
    {
        get
        {
            int count = 1;
            Config_Feature currentF = this;
            while (!currentF.isBaseFeature)
            {
                currentF = currentF.lastFeature;
                count++;
            }
            return count;
        }
    }

    public int MaxLevel
    {
        // Counts forward from the base through nextFeature, so a chain whose links are unset
        // reports 1.
        get
        {
            int count = 1;
            Config_Feature currentF = BaseFeature;
            while (currentF.nextFeature != null)
            {
                currentF = currentF.nextFeature;
                count++;
            }
            return count;
        }
    }

    public Config_Feature BaseFeature
    {
        get
        {
            Config_Feature currentF = this;
            while (!currentF.isBaseFeature)
            {
                currentF = currentF.lastFeature;
            }
            return currentF;
        }
    }

    public override LocalizeText Description
    {
        // The placeholder numbers stay fixed at 0 to 3 because index always increments and every
        // sub text is always added. Only the "{n}" markers are conditional. For level 2 of 3,
        // inheritable and only-one, content is "{0}" comma "{1}" comma "{3}".
        get
        {
            int index = 0;
            LocalizeText result = new LocalizeText();
            result.content += "{" + index + "}";
            LocalizeText text = base.Description;
            result.AddSubText(index.ToString(), text);
            index++;

            int maxLevel = MaxLevel;
            LocalizeText levelText = Config_LocalizedText.I.featureLevel.Text;
            levelText.AddSubText("0", new LocalizeText() { content = Level.ToString() });
            levelText.AddSubText("1", new LocalizeText() { content = maxLevel.ToString() });
            // The level tag appears only when the chain has more than one level.
            result.content += maxLevel > 1 ? Config_LocalizedText.I.uiComma + "{" + index + "}" : "";
            result.AddSubText(index.ToString(), levelText);
            index++;

            LocalizeText groupText = Config_LocalizedText.I.featureInherited.Text;
            // Inheritance and uniqueness are read from BaseFeature, so every level of a chain
            // shows the same tags.
            result.content += (BaseFeature.notInherited ? Config_LocalizedText.I.uiComma + "{" + index + "}" : "");
            result.AddSubText(index.ToString(), groupText);
            index++;

            LocalizeText onlyOneText = Config_LocalizedText.I.featureOnlyOne.Text;
            result.content += (BaseFeature.isOnlyOne ? Config_LocalizedText.I.uiComma + "{" + index + "}" : "");
            result.AddSubText(index.ToString(), onlyOneText);
            index++;

            result.specialFormater = this;

            return result;
        }
    }

    public void Upgrade()
    {
        Debug.Log("Upgrade");
        foreach (FeatureAbility t1 in abilities)
        {
            t1.triggerEntry.Entry.Upgrade();
            t1.effectEntries.Entries.Upgrade();
        }
    }

    /// <summary>
    /// Recurses backward first, so earlier links are refreshed before this one. nextFeature becomes
    /// the first table feature whose lastFeature is this one, or null when there is none.
    /// </summary>
    public void RefreshRef()
    {
        if (lastFeature != null)
        {
            lastFeature.RefreshRef();
        }
        nextFeature = ConfigTables.I.features.Find((a) => a.lastFeature == this);
    }

    float? IBlackboard.GetInitialValue_Float(string _key)
    {
        foreach (var item in modifiableValue)
        {
            // An unknown key yields null here, while Config_Gathering yields 0.
            if (item.key == _key) return item.value;
        }
        return null;
    }

    ValueModifier IBlackboard.GetModifier(string _key)
    {
        return new ValueModifier();
    }

    string ITextSpecialFormater.Format(string _str)
    {
        string result = _str;

        if (!string.IsNullOrEmpty(result))
        {
            // The lazy pattern takes each brace pair separately, so "{a} and {b}" yields a and b.
            // All names are collected before any rewriting, because each Format call changes
            // result.
            var matches = System.Text.RegularExpressions.Regex.Matches(result, @"\{(.*?)\}");
            List<string> formats = new();
            foreach (System.Text.RegularExpressions.Match item in matches)
            {
                formats.Add(item.Groups[1].Value);
            }
            foreach (var item in formats)
            {
                result = ((IBlackboard)this).Format(item, result);
            }
        }

        return result;
    }

    protected override string I2GroupName => "Feature";
}

[Serializable]
public class FeatureAbility
{
    public UnitCount unitCount;
    public bool triggerEffect;
    public UnitChecker unitChecker;
    public EntryPackage<FeatureTriggerType> triggerEntry;
    public EntriesPackage<TriggerEffectType> effectEntries;

    public bool stateEffect;
    public EntryPackage<FeatureStateType> featureStateEntry;
}
