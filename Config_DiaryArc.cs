/*
 * Config_DiaryArc defines a diary arc asset, with its stage, linked main and twist arcs, trigger
 * data, combined text and optional effect. CombinedText builds localization keys from the holder's
 * I2 group name and asset name. GetText picks one template key and one fragment key per part slot,
 * and GetI2Datas exports those same keys with their source strings. RandomText applies the same
 * picking to the raw strings for a local preview. The arc's I2Datas joins the combined text
 * entries with the effect text, but only when withEffect is set.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

[Serializable]
public class CombinedText
{
    [NonSerialized][TextArea(4, 100)]
    public string randomText;

    [TextArea] public List<string> texts = new();
    public List<SerializableArray<string>> partTexts = new();

    /// <summary>
    /// The holder must be a ScriptableObject, because its asset name is part of every key.
    /// </summary>
    protected string GetI2FieldPrefix(II2DatasHolder _holder)
    {
        return _holder.I2GroupName + "/" + ((_holder as ScriptableObject).name) + "_";
    }

    public LocalizeText GetText(II2DatasHolder _holder, System.Random _random)
    {
        // The template key follows the export naming: for group "DiaryArc" and an asset named "A",
        // index 2 gives "DiaryArc/A_texts_2".
        LocalizeText text = GetText(_holder, _random.Range(0, texts.Count));
        for (int i = 0; i < partTexts.Count; i++)
        {
            // Each sub text is named by its slot index, the same "{i}" placeholder that RandomText
            // replaces in the raw strings.
            text.AddSubText(i.ToString(), GetPartText(_holder, i, _random.Range(0, partTexts[i].array.Length)));
        }
        return text;
    }

    public LocalizeText GetText(II2DatasHolder _holder, int _index)
    {
        return new LocalizeText()
        {
            content = GetI2FieldPrefix(_holder) + "texts_" + _index
        };
    }

    public LocalizeText GetPartText(II2DatasHolder _holder, int _i, int _j)
    {
        LocalizeText result = new LocalizeText();

        result.content = GetI2FieldPrefix(_holder) + "partTexts_" + _i + "_" + _j;
        return result;
    }

    public List<I2Data> GetI2Datas(II2DatasHolder _holder)
    {
        List<I2Data> i2Datas = new();
        for (int i = 0; i < texts.Count; i++)
        {
            i2Datas.Add(new I2Data(GetI2FieldPrefix(_holder) + "texts_" + i, texts[i]));
        }
        for (int i = 0; i < partTexts.Count; i++)
        {
            for (int j = 0; j < partTexts[i].array.Length; j++)
            {
                i2Datas.Add(new I2Data(GetI2FieldPrefix(_holder) + "partTexts_" + i + "_" + j, partTexts[i].array[j]));
            }
        }
        return i2Datas;
    }

    /// <summary>
    /// Combines the template count with the Multiply of all part array lengths, then rounds the
    /// result to an int.
    /// </summary>
    public int RandomCount => Mathf.RoundToInt(texts.Count * partTexts.Multiply((a) => a.array.Length));

    /// <summary>
    /// Works on raw source strings rather than localization keys, and stores the result in
    /// randomText, which is NonSerialized and so is not saved with the asset.
    /// </summary>
    public void RandomText()
    {
        System.Random random = new System.Random();

        string result = "";
        result = texts[random.Range(0, texts.Count)];

        for (int i = 0; i < partTexts.Count; i++)
        {
            // Slots are replaced in ascending order, so a fragment that itself contains "{j}" for
            // a later slot j is also filled.
            result = result.Replace("{" + i + "}", partTexts[i].array[random.Range(0, partTexts[i].array.Length)]);
        }

        randomText = result;
    }

    public void ReplaceText(string _oldStr, string _newStr)
    {
        // Builds new lists rather than editing in place, and each part slot is rebuilt as a new
        // SerializableArray.
        texts = texts.Select(a => a.Replace(_oldStr, _newStr)).ToList();
        partTexts = partTexts.Select(a => new SerializableArray<string>(a.array.Select(b => b.Replace(_oldStr, _newStr)).ToArray())).ToList();
    }
}

[Serializable]
public class ArcTriggerData
{
    public EntriesPackage<ArcConditionType> condition;
    public EntryPackage<ArcTriggerTimingType> timming;
    /// <summary>
    /// Defaults to 1 when not set in the inspector.
    /// </summary>
    public float prob = 1;
}

[CreateAssetMenu(menuName = "Config/DiaryArc")]
public class Config_DiaryArc : ScriptableObject, II2DatasHolder
{
    public ArcStage stage;
    public Config_DiaryArc mainArc;
    public List<Config_DiaryArc> twistArcs;
    public List<ArcTriggerData> triggerDatas;

    public CombinedText combinedText;

    /// <summary>
    /// Main and Daily arcs need no mainArc, and only Main arcs need no trigger data.
    /// </summary>
    public bool NeedMainArc => stage != ArcStage.Main && stage != ArcStage.Daily;
    public bool NeedTriggerData => stage != ArcStage.Main;

    public bool withEffect;
    [TextArea]
    public string effectText;
    public EntriesPackage<ArcEffectType> effect;

    public LocalizeText EffectText => new LocalizeText() { content = I2FieldPrefix + "effectText" };

    protected virtual string I2GroupName => "DiaryArc";

    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;

    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            List<I2Data> i2Datas = new();

            i2Datas.AddRange(combinedText.GetI2Datas(this));
            // EffectText builds its key whether or not withEffect is set, but the key is only
            // exported when withEffect is true.
            if (withEffect) i2Datas.Add(new I2Data(I2FieldPrefix + "effectText", effectText));
            return i2Datas;
        }
    }
}
