/*
 * Stores a clan surname in two spellings and exports both as I2 terms. The spelling shown is
 * chosen at display time by the game's name style. DisplayName names this asset as its own
 * formatter, so Format can swap the text for the Greece-style or the Chinese-style translation.
 * For any other style it leaves the text unchanged.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// 氏族姓氏
/// </summary>
public class Config_LastName : ScriptableObject, II2DatasHolder , ITextSpecialFormater

{
    public bool isOutPool;
    public string displayName;
    public string displayName_ChineseStyle;
    public LocalizeText DisplayName => new() 
    { 
        content = I2FieldPrefix + nameof(displayName), 
        specialFormater = this
    };

    protected virtual string I2GroupName => "LastName";
    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;

    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            List<I2Data> list = new List<I2Data>();
            list.Add(new I2Data(I2FieldPrefix + nameof(displayName), displayName));
            list.Add(new I2Data(I2FieldPrefix + nameof(displayName_ChineseStyle), displayName_ChineseStyle));
            return list;
        }
    }

    /// <summary>
    /// For the Greece and Chinese styles the incoming text is ignored and the matching term's
    /// translation is returned directly; only the other styles pass _str through unchanged.
    /// </summary>
    string ITextSpecialFormater.Format(string _str)
    {
        return Game.I.nameStyle switch
        {
            NameStyle.Greece => LocalizationManager.GetTermTranslation(I2FieldPrefix + nameof(displayName)),
            NameStyle.Chinese => LocalizationManager.GetTermTranslation(I2FieldPrefix + nameof(displayName_ChineseStyle)),
            _ => _str
        };
    }
}
