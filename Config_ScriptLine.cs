/*
 * Holds one line of script dialogue and the sound effects that go with it. The text is registered
 * for localization under "ScriptLine/<asset name>_text", and ScriptLineText hands out that same
 * key.
 */
using System.Collections.Generic;
using GameModules.SoundModule;
using UnityEngine;

/// <summary>
/// 脚本对话内容
/// </summary>
[CreateAssetMenu(menuName = "Config/ScriptLine")]
public class Config_ScriptLine : ScriptableObject, II2DatasHolder
{
    public string text;

    /// <summary>
    /// 自动发送声音
    /// </summary>
    public SoundEffectConfig soundEffectConfig;

    /// <summary>
    /// 英语自动发送声音
    /// </summary>
    public SoundEffectConfig soundEffectConfig_en;

    /// <summary>
    /// Returns the localization key, not the text, so the string is resolved later through
    /// LocalizeText.
    /// </summary>
    public virtual LocalizeText ScriptLineText => new LocalizeText { content = I2FieldPrefix + "text" };

    protected virtual string I2GroupName { get => "ScriptLine"; }
    protected string I2FieldPrefix { get => this.I2GroupName + "/" + this.name + "_"; }
    string II2DatasHolder.I2GroupName => this.I2GroupName;

    /// <summary>
    /// A null group name makes this return null instead of a list.
    /// </summary>
    public virtual List<I2Data> I2Datas
    {
        get
        {
            if (I2GroupName == null) return null;
            List<I2Data> datas = new List<I2Data>();
            datas.Add(new I2Data(I2FieldPrefix + "text", this.text));
            return datas;
        }
    }

}
