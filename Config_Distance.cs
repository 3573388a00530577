/*
 * Config asset for a distance band with an integer range and score, whose display name is exported
 * to localization and read back translated.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Distance")]
public class Config_Distance : ScriptableObject, II2DatasHolder
{
    public string displayName;
    /// <summary>
    /// Unlike the LocalizeText wrappers, this translates immediately through the localization
    /// manager, using the same Distance/&lt;asset name&gt;_displayName term that I2Datas exports.
    /// </summary>
    public string DisplayName => I2.Loc.LocalizationManager.GetTermTranslation(I2FieldPrefix + nameof(displayName));

    public Vector2Int range;

    public int score;

    public override string ToString()
    {
        return DisplayName;
    }

    protected virtual string I2GroupName => "Distance";

    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;

    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            if (I2GroupName == null) return null;
            var i2Datas = new List<I2Data>();
            i2Datas.Add(new I2Data(I2FieldPrefix + nameof(displayName), displayName));
            return i2Datas;
        }
    }

}
