/*
 * Config asset for a happiness level holding an integer range and score, with a display name
 * exported to localization and read back by key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Config/Happiness")]
public class Config_Happiness : ScriptableObject, II2DatasHolder
{
    public string displayName;
    /// <summary>
    /// Builds a new LocalizeText on each access whose content is the term key, not the translated
    /// text; ToString resolves it through Text.
    /// </summary>
    public LocalizeText DisplayName => new LocalizeText
    {
        content = I2FieldPrefix + nameof(displayName)
    };

    public Vector2Int range;

    public int score;

    public override string ToString()
    {
        return DisplayName.Text;
    }

    protected virtual string I2GroupName => "Happiness";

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
