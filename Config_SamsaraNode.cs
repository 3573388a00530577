/*
 * Describes one node of the wandering map: where it sits on the grid, whether it is unlocked or
 * hidden, the pagan faiths and world-generation settings it uses, and the rewards it grants. From
 * these fields it builds the text the player sees. GetRewardDes and MechanismDescription turn the
 * lists and settings into display strings. The narrative properties return localization keys built
 * from I2GroupName and the asset name, and I2Datas registers the raw text under the same keys, so
 * the two key formats must stay identical. The helper classes at the end hold pagan invasion waves
 * and starting human groups, and InitalHumanData converts to and from a ProtoBuf contract of plain
 * strings.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

/// <summary>
/// 所有可以作为流浪地图入口的图块
/// </summary>
[CreateAssetMenu(menuName = "Config/SamsaraNode")]
public class Config_SamsaraNode : ScriptableObject, II2DatasHolder
{
    [Serializable]
    public class Data
    {
        public string json;
    }
    public float size = 1;
    public int repeatLastCount = 1;
    /// <summary>
    /// Grid coordinate of the node; Position scales each axis by Config_Samsara.I.nodeSize, so (3,
    /// 2) with a node size of 100 becomes (300, 200).
    /// </summary>
    public Vector2Int position;
    public Vector2 offset;
    public bool isBornUnlock = false;
    public bool isHide = false;

    /// <summary>
    /// ShowPaganFaith returns a faith only when this list holds exactly one entry.
    /// </summary>
    [ConfigEnum]
    public List<Config_Faith> paganFaiths;

    /// <summary>
    /// Raw text exported through I2Datas; UI code reads the localization key from
    /// NarrativeDisplayName instead of this field.
    /// </summary>
    public string narrativeDisplayName;

    [TextArea(5, 8)]
    public string narrativeDescription;

    public bool isRogue;

    public bool isSandBox;
    [ConfigEnum]
    public List<Config_God> checkLackGod;

    public bool isBoss;

    [ConfigEnum]
    public Config_NodeSetting_MapSize mapSize;

    [ConfigEnum]
    public Config_NodeSetting_Duration duration;

    [ConfigEnum]
    public Config_NodeSetting_Amplitude_Temperature temperatureAmplitude;

    [ConfigEnum]
    public Config_NodeSetting_Frequency_Temperature temperatureFrequency;

    [ConfigEnum]
    public Config_NodeSetting_Amplitude_Fertility fertilityAmplitude;

    [ConfigEnum]
    public Config_NodeSetting_Frequency_Fertility fertilityFrequency;

    [ConfigEnum]
    public Config_NodeSetting_Amplitude_Altitude altitudeAmplitude;

    [ConfigEnum]
    public Config_NodeSetting_Frequency_Altitude altitudeFrequency;

    [ConfigEnum]
    public Config_NodeSetting_InvadeIntensity invadeIntensity;

    /// <summary>
    /// MechanismDescription groups these entries by initalHuman and counts them; an empty list
    /// shows the empty-civilization text instead.
    /// </summary>
    public List<InitalHumanData> initalHumanDatas;

    /// <summary>
    /// PaganAbilities and PaganEvents are both gathered from these waves.
    /// </summary>
    public List<PaganInvadeData> paganInvadeDatas;
    [ConfigEnum]
    public List<Config_TechNode> paganPriorityTechNodes;

    [ConfigEnum]
    public Config_Rarity rarity;

    [ConfigEnum]
    public List<Config_SamsaraNode> exploreNodes;

    /// <summary>
    /// GodIcon and SupplyIcon only use the first entry of the unlock lists, while GetRewardDes
    /// lists every entry.
    /// </summary>
    public List<Config_Supply> unlockSupplies;

    public List<Config_God> unlockGods;

    /// <summary>
    /// The point and coin rewards below add a line to GetRewardDes only when they are greater than
    /// zero.
    /// </summary>
    public int addGodPoint;

    public int addSupplyPoint;

    public int addFaithCoin;
    public string achievenmentNodeKey;

    /// <summary>
    /// Returns null for an empty unlock list, so callers must handle a missing icon.
    /// </summary>
    public Sprite GodIcon
    {
        get
        {
            if (this.unlockGods.Count > 0)
                return this.unlockGods[0].iconNormal;
            else
                return null;
        }

    }

    public Sprite SupplyIcon
    {
        get
        {
            if (this.unlockSupplies.Count > 0)
                return this.unlockSupplies[0].Icon;
            else
                return null;
        }
    }

    /// <summary>
    /// Builds reward text as a LocalizeText whose content holds numbered placeholders, each filled
    /// by AddSubText with a display name. One index counts across both lists, so two supplies and
    /// one god give {0}, {1} and {2}. Sections are separated by newlines only after the first
    /// non-empty one.
    /// </summary>
    public LocalizeText GetRewardDes(Color? _overrideColor = null)
    {
        LocalizeText text = new LocalizeText();
        int index = 0;
        if (this.unlockSupplies.Count > 0)
        {
            text.content += Config_LocalizedText.I.uiRewardSupply.Text.Text + ":";
            for (int i = 0; i < this.unlockSupplies.Count; i++)
            {
                // The placeholder number and the sub-text key must match, which is why index is
                // written into both before it is incremented.
                text.content += "{" + index.ToString() + "}";
                text.AddSubText(index.ToString(), this.unlockSupplies[i].DisplayName);
                index++;
                if (i < this.unlockSupplies.Count - 1)
                    text.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
            }
        }
        if (this.unlockGods.Count > 0)
        {
            // Prevents a leading newline when there are no supply rewards.
            if (!string.IsNullOrEmpty(text.content))
                text.content += "\n";
            text.content += Config_LocalizedText.I.uiRewardGod.Text.Text + ":";
            for (int i = 0; i < this.unlockGods.Count; i++)
            {
                text.content += "{" + index.ToString() + "}";
                text.AddSubText(index.ToString(), this.unlockGods[i].DisplayName);
                index++;
                if (i < this.unlockGods.Count - 1)
                    text.content += Config_LocalizedText.I.uiDelimiter.Text.Text;
            }
        }
        if (this.addSupplyPoint > 0)
        {
            if (!string.IsNullOrEmpty(text.content))
                text.content += "\n";
            text.content += Config_LocalizedText.I.uiRewardSupplyPoint.Text.Text + "+" + this.addSupplyPoint.ToString();
        }

        if (this.addGodPoint > 0)
        {
            if (!string.IsNullOrEmpty(text.content))
                text.content += "\n";
            text.content += Config_LocalizedText.I.uiRewardGodPoint.Text.Text + "+" + this.addGodPoint.ToString();
        }

        // Wraps all text so far in one color tag, using the override color or the rarity color.
        // The faith coin line is appended afterwards, so it falls outside this tag.
        text.content = "<color=#" + ColorUtility.ToHtmlStringRGB(_overrideColor ?? rarity.color) + ">" + text.content + "</color>";

        if (this.addFaithCoin > 0)
        {
            if (!string.IsNullOrEmpty(text.content))
                text.content += "\n";
            // The faith coin line gets its own tag, which defaults to white rather than the rarity
            // color.
            text.content += "<color=#" + ColorUtility.ToHtmlStringRGB(_overrideColor ?? Color.white) + ">" + Config_LocalizedText.I.faithCoin.Text.Text + "+" + this.addFaithCoin.ToString() + "</color>";
        }

        return text;
    }

    /// <summary>
    /// Ignores both parameters and always returns a detail with a null title and an empty
    /// description.
    /// </summary>
    public Detail GetMainDetail(string _overrideDisplayName = null, string _overrideDescription = null)
    {
        return new Detail { title = null, description = "" };
    }

    /// <summary>
    /// A null list is treated as empty; each config detail becomes a Detail with its display name
    /// and description text.
    /// </summary>
    public List<Detail> GetSecDetails(List<Config_Detail> _details = null)
    {
        if (_details == null)
            _details = new List<Config_Detail>();
        return _details.Select((a) => new Detail { title = a.DisplayName.Text, description = a.Description.Text }).ToList();
    }

    public LocalizeText NarrativeDisplayName
    {
        // Holds the key "SamsaraNode/<asset name>_narrativeDisplayName", not the text itself; it
        // matches the key added in I2Datas.
        get => new LocalizeText { content = I2FieldPrefix + "narrativeDisplayName" };
    }

    public LocalizeText NarrativeDescription
    {
        get => new LocalizeText { content = I2FieldPrefix + "narrativeDescription" };
    }

    public Config_Faith ShowPaganFaith
    {
        get
        {
            if (this.paganFaiths.Count == 1)
                return this.paganFaiths.First();
            else
                return null;
        }
    }

    public Vector2 Position => new Vector2(position.x * Config_Samsara.I.nodeSize, position.y * Config_Samsara.I.nodeSize);

    public List<Config_PaganAbility> PaganAbilities
    {
        get
        {
            // Flattens abilities from every wave, removes duplicates and sorts them by faith index
            // × 1000 + order. An ability with faith index 2 and order 5 sorts as 2005. Abilities
            // without a faith use -1 and come before faith 0. Faith groups stay apart only while
            // order stays below 1000.
            return this.paganInvadeDatas.SelectMany(a => a.abilities).Distinct().OrderBy(a => (a.faith?.index ?? -1) * 1000 + a.order).ToList();
        }
    }

    public List<Config_PaganEvent> PaganEvents
    {
        get
        {
            // Uses only the event of each time/event pair; the float keys are dropped before
            // removing duplicates and sorting by the same faith-and-order key.
            return this.paganInvadeDatas.SelectMany(a => a.events.Select(b => b.value)).Distinct().OrderBy(a => (a.faith?.index ?? -1) * 1000 + a.order).ToList();
        }
    }

    /// <summary>
    /// Each assigned map setting adds one line. Temperature, fertility and altitude lines join the
    /// amplitude and frequency descriptions with the localized comma.
    /// </summary>
    public string MechanismDescription
    {
        get
        {
            string descriptionStr = "";
            if (mapSize != null)
            {
                descriptionStr += mapSize.Description.Text + "\n";
            }
            if (temperatureAmplitude != null)
            {
                descriptionStr += temperatureAmplitude.Description.Text + Config_LocalizedText.I.uiComma.Text.Text + temperatureFrequency.Description.Text + "\n";
            }
            if (fertilityAmplitude != null)
            {
                descriptionStr += fertilityAmplitude.Description.Text + Config_LocalizedText.I.uiComma.Text.Text + fertilityFrequency.Description.Text + "\n";
            }
            if (altitudeAmplitude != null)
            {
                descriptionStr += altitudeAmplitude.Description.Text + Config_LocalizedText.I.uiComma.Text.Text + altitudeFrequency.Description.Text + "\n";
            }
            if (duration != null)
            {
                descriptionStr += duration.Description.Text + "\n";
            }
            // The civilization label runs straight into the grouped counts, so two entries of one
            // human setting and one of another give "NameX2<comma>OtherX1".
            descriptionStr += Config_LocalizedText.I.uiSignsOfCivilization.Text.Text;
            if (initalHumanDatas.Count > 0)
            {
                descriptionStr += string.Join(Config_LocalizedText.I.uiComma.Text.Text, initalHumanDatas.GroupBy((a) => a.initalHuman).Select((a) => string.Format("{0}X{1}", a.Key.DisplayName.Text, a.Count()))) + "\n";
            }
            else
            {
                descriptionStr += Config_LocalizedText.I.uiEmptyCivilization.Text.Text + "\n";
            }
            if (invadeIntensity != null)
            {
                descriptionStr += invadeIntensity.Description.Text;
            }
            // Drops the newline left at the end when invadeIntensity is null.
            descriptionStr = descriptionStr.TrimEnd('\n');
            return descriptionStr;
        }
    }

    public void Upgrade()
    {
    }
    /// <summary>
    /// Subclasses may override this; a null group makes I2Datas return null.
    /// </summary>
    protected virtual string I2GroupName { get => "SamsaraNode"; }
    /// <summary>
    /// Produces "&lt;group&gt;/&lt;asset name&gt;_", so renaming the asset changes every
    /// localization key it owns.
    /// </summary>
    protected string I2FieldPrefix { get => this.I2GroupName + "/" + this.name + "_"; }
    string II2DatasHolder.I2GroupName => this.I2GroupName;

    public virtual List<I2Data> I2Datas
    {
        get
        {
            if (I2GroupName == null) return null;
            List<I2Data> datas = new List<I2Data>();
            datas.Add(new I2Data(I2FieldPrefix + "narrativeDisplayName", this.narrativeDisplayName));
            datas.Add(new I2Data(I2FieldPrefix + "narrativeDescription", this.narrativeDescription));
            return datas;
        }
    }
}

/// <summary>
/// One pagan invasion wave; events pair a float with the event, and only the event part is read by
/// Config_SamsaraNode.
/// </summary>
[Serializable]
public class PaganInvadeData
{
    public float duration;
    public List<Config_PaganAbility> abilities;
    public List<SerializableKeyValue<float, Config_PaganEvent>> events;
}

[Serializable]
public class InitalHumanData
{
    /// <summary>
    /// Serialized form: config references become strings, and ProtoMember numbers 1 and 2 fix the
    /// field positions in the ProtoBuf output.
    /// </summary>
    [Serializable]
    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)]
        public string initalHuman;
        [ProtoBuf.ProtoMember(2)]
        public List<SerializableKeyValue<string, int>> resourceAdditions = new List<SerializableKeyValue<string, int>>();
    }

    /// <summary>
    /// Converts the human setting and each resource key to a string with the Serialize extension,
    /// keeping the resource amounts unchanged.
    /// </summary>
    public InitalHumanData.Data Serialize()
    {
        return new Data
        {
            initalHuman = this.initalHuman.Serialize(),
            resourceAdditions = this.resourceAdditions.Select(a => new SerializableKeyValue<string, int>(a.key.Serialize(), a.value)).ToList()
        };
    }

    /// <summary>
    /// Reverses Serialize by resolving each string back to its config through
    /// ConfigExtend.Deserialize; amounts are copied as they are.
    /// </summary>
    public static InitalHumanData Deserialize(InitalHumanData.Data _data)
    {
        return new InitalHumanData
        {
            initalHuman = ConfigExtend.Deserialize<Config_NodeSetting_InitalHuman>(_data.initalHuman),
            resourceAdditions = _data.resourceAdditions.Select(a => new SerializableKeyValue<Config_Resource, int>(ConfigExtend.Deserialize<Config_Resource>(a.key), a.value)).ToList()
        };
    }

    public Config_NodeSetting_InitalHuman initalHuman;

    public List<SerializableKeyValue<Config_Resource, int>> resourceAdditions = new List<SerializableKeyValue<Config_Resource, int>>();
}
