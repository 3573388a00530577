/*
 * Config_FirstName is a first name asset that exports two localized variants, a default form and a
 * Chinese-style form. DisplayName always points at the default key. Its special formatter then
 * swaps in the variant chosen by Game.I.nameStyle.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class Config_FirstName : ScriptableObject, II2DatasHolder, ITextSpecialFormater
{
    public bool isOutPool;
    public string displayName;
    public string displayName_ChineseStyle;

    public Config_Gender gender;

    public LocalizeText DisplayName => new LocalizeText() { content = I2FieldPrefix + "displayName", specialFormater = this };

    protected virtual string I2GroupName => "FirstName";
    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;
    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            List<I2Data> i2Datas = new();
            i2Datas.Add(new I2Data(I2FieldPrefix + "displayName", displayName));
            i2Datas.Add(new I2Data(I2FieldPrefix + "displayName_ChineseStyle", displayName_ChineseStyle));
            return i2Datas;
        }
    }

    string ITextSpecialFormater.Format(string _str)
    {
        // Greece and Chinese styles look up their terms directly through I2's LocalizationManager
        // and ignore the incoming text. Any other style keeps the text it was given.
        switch (Game.I.nameStyle)
        {
            case NameStyle.Greece:
                return LocalizationManager.GetTermTranslation(I2FieldPrefix + "displayName");

            case NameStyle.Chinese:
                return LocalizationManager.GetTermTranslation(I2FieldPrefix + "displayName_ChineseStyle");
        }

        return _str;
    }
}
