/*
 * Config asset for an age band: a range type and age range, a score and a color, plus a display
 * name that is read and exported through one localization key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Config/Age")]
public class Config_Age : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public LocalizeText DisplayName => new LocalizeText
    {
        content = I2FieldPrefix + nameof(displayName)
    };

    public RangeType rangeType;
    public Vector2 ageRange;

    public int score;

    public Color color;

    public override string ToString()
    {
        return DisplayName.Text;
    }

    protected virtual string I2GroupName => "Age";

    /// <summary>
    /// Key prefix built from the group and asset name; an asset named Child gives Age/Child_, so
    /// the display name term is Age/Child_displayName.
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
