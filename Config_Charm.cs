/*
 * Config asset for a charm level with an integer range, a score and three value modifiers. Its raw
 * display name is exported to localization under the same key that DisplayName reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Config/Charm")]
public class Config_Charm : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public LocalizeText DisplayName => new LocalizeText
    {
        content = I2FieldPrefix + nameof(displayName)
    };

    public Vector2Int range;

    public int score;

    public ValueModifier intimcyAndMoodPositive;
    public ValueModifier intimcyAndMoodNegative;
    public ValueModifier restCoupleBehaviorCount;

    public override string ToString()
    {
        return DisplayName.Text;
    }

    protected virtual string I2GroupName => "Charm";

    /// <summary>
    /// With group Charm, an asset named High yields the term Charm/High_displayName.
    /// </summary>
    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;

    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            // Returns no data only when a subclass overrides the group name with null.
            if (I2GroupName == null) return null;
            var i2Datas = new List<I2Data>();
            i2Datas.Add(new I2Data(I2FieldPrefix + nameof(displayName), displayName));
            return i2Datas;
        }
    }

}
