/*
 * Holds the tuning data for one natural disaster asset and answers the ability system's blackboard
 * queries for it. Its display name joins a shared localized label and the asset's own name with
 * the template "{0}·{1}". Its description sets this asset as its special formatter, so Format
 * below fills {NaturalDisasterRange} and passes every other tag to the blackboard formatter. The
 * range comes from the per-disaster and global modifiers plus any player faction ability that
 * overrides with this disaster. Upgrade walks the ability list and upgrades each trigger entry and
 * each effect entry list.
 */
using System.Collections.Generic;
using GameModules.SoundModule;
using UnityEngine;
using System.Text.RegularExpressions;

[CreateAssetMenu(menuName = "Config/NaturalDisaster")]
public class Config_NaturalDisaster : Config_Detail, IBlackboard, ITextSpecialFormater
{
    public float hourDuration;
    public float range;
    public float moveSpeed = 10;
    public float rotMaxAngle = 100;
    public float rotSpeed = 30;
    public GameObject fxPrefab;
    public GameObject awakeFxPrefab;
    public SoundEffectConfig soundEffect;
    public SoundEffectConfig awakeSoundEffect;
    public Config_CameraShake cameraShake;
    /// <summary>
    /// Key/value pairs read by GetInitialValue_Float; the first pair with a matching key wins, so
    /// later duplicates are never read.
    /// </summary>
    public List<SerializableKeyValue<string, float>> modifiableValue;
    public List<NaturalDisasterAbility> abilities;
    public bool isMovement;

    public override LocalizeText DisplayName
    {
        get
        {
            var displayName = new LocalizeText { content = "{0}·{1}" };
            displayName.AddSubText("0", Config_LocalizedText.I.naturalDisaster.Text);
            displayName.AddSubText("1", base.DisplayName);
            return displayName;
        }
    }

    /// <summary>
    /// Adds the modifier stored for this asset (looked up with GetValueOrCreate, keyed by the
    /// asset) to the modifier shared by all disasters, using ValueModifier's + operator.
    /// </summary>
    public ValueModifier RangeModifier => AbilityControl.AbilityLinker.naturalDisasterRangeDict.GetValueOrCreate(this) +
                                          AbilityControl.AbilityLinker.naturalDisasterRange;

    public override LocalizeText Description
    {
        get
        {
            var description = base.Description;
            // Makes text formatting of the description go through ITextSpecialFormater.Format
            // below.
            description.specialFormater = this;
            return description;
        }
    }
    
    public void Upgrade()
    {
        Debug.Log("Upgrade");
        foreach (var ability in abilities)
        {
            ability.triggerEntry.Entry.Upgrade();
            ability.effectEntries.Entries.Upgrade();
        }
    }

    protected override string I2GroupName => "NaturalDisaster";

    float? IBlackboard.GetInitialValue_Float(string _key)
    {
        foreach (var item in modifiableValue)
        {
            if (item.key == _key)
            {
                return item.value;
            }
        }

        // Returns null when no key matches, so callers can tell a missing key from a stored 0.
        return null;
    }
    ValueModifier IBlackboard.GetModifier(string _key)
    {
        // Keyed by the pair of this asset and the key; a pair that is not present yields the
        // type's default value instead of throwing.
        return AbilityControl.AbilityLinker.naturalDisasterModifierDict.GetValueOrDefault((this, _key));
    }

    string ITextSpecialFormater.Format(string _str)
    {
        string str = _str;

        if (!string.IsNullOrEmpty(str))
        {
            // The lazy group captures the text between each pair of braces, so "Radius
            // {NaturalDisasterRange}m" yields the tag NaturalDisasterRange.
            MatchCollection tagCollection = Regex.Matches(str, @"\{(.*?)\}");
                
            List<string> tags = new List<string>();
            foreach (Match match in tagCollection)
            {
                tags.Add(match.Groups[1].Value);
            }

            foreach (var tag in tags)
            {
                var result = "";

                if (tag == "NaturalDisasterRange")
                {
                    var ability_naturalDisasterRange = RangeModifier;
                    // With no player control, only the disaster's own modifier and the global
                    // modifier apply.
                    if (PlayerControl.I != null)
                    {
                        foreach (var abilityRef in PlayerControl.I.abilityFactionsDict.Keys)
                        {
                            if (abilityRef.overrideWithNaturalDisaster == this)
                            {
                                // Each faction ability whose override points at this disaster adds
                                // its main ability's range modifier to the total.
                                ability_naturalDisasterRange+= PlayerControl.I.abilityFactionsDict[abilityRef].mainAbility.RangeModifier;
                            }
                        }
                    }
                    // The summed modifier is applied to the base range field, and the result's
                    // ToString text replaces every occurrence of the tag.
                    var result2 = ability_naturalDisasterRange.Modify(range);
                    result = result2.ToString();
                    str = str.Replace("{" + tag + "}", result);
                }
                else
                {
                    // Any other tag is passed with the whole current string to IBlackboard.Format,
                    // and the returned string replaces str.
                    str = ((IBlackboard)this).Format(tag, str);
                }
            }
        }

        return str;
    }
}

/// <summary>
/// One triggered ability of a disaster: a duration range, a range multiplier, a trigger entry with
/// delay, camera shake and sound, and the effect entries it runs.
/// </summary>
[System.Serializable]
public class NaturalDisasterAbility
{
    public Vector2 durationRange;
    public bool isRangeFollowDurationRatio;

    public float rangeMultiply = 1f;

    public EntryPackage<NaturalDisasterTriggerType> triggerEntry;

    public float triggerDelay;
    public Config_CameraShake triggerCameraShake;
    public SoundEffectConfig triggerSoundEffect;
    
    public EntriesPackage<TriggerEffectType> effectEntries;
}
