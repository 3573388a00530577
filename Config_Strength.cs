/*
 * Config asset for a strength level with an integer range, a score, and damage and armor value
 * modifiers. The display name is exported to localization under Strength/<asset name>_displayName
 * and read through a LocalizeText with the same key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Config/Strength")]
public class Config_Strength : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public LocalizeText DisplayName => new LocalizeText
    {
        content = I2FieldPrefix + nameof(displayName)
    };

    public Vector2Int range;

    public int score;

    public ValueModifier damage;

    public ValueModifier armor;

    public override string ToString()
    {
        return DisplayName.Text;
    }

    protected virtual string I2GroupName => "Strength";

    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;

    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            // The export holds exactly one term, the display name.
            if (I2GroupName == null) return null;
            var i2Datas = new List<I2Data>();
            i2Datas.Add(new I2Data(I2FieldPrefix + nameof(displayName), displayName));
            return i2Datas;
        }
    }

}
