/*
 * Config asset for an intimacy level: an integer range and score, two per-hour mood change values,
 * an effect-to-unit value and a society social behavior selection, with a display name exported to
 * localization and read back by the same key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Config/Intimacy")]
public class Config_Intimacy : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public LocalizeText DisplayName => new LocalizeText
    {
        content = I2FieldPrefix + nameof(displayName)
    };

    public Vector2Int range;

    public int score;

    public float moodChangeEachHour;

    public int intimacyEffectToUnit;

    public SocietySocialBehaviorSpecialFunc societySocialBehaviorSpecialFunc;
    public float societyMoodChangeEachHour;


    public override string ToString()
    {
        return DisplayName.Text;
    }

    protected virtual string I2GroupName => "Intimacy";

    /// <summary>
    /// The prefix is Intimacy/ plus the asset name and an underscore, for example Intimacy/Close_.
    /// </summary>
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
