/*
 * Config asset for a faith devotion level with an integer range, a score and a social transmit
 * value; its raw display name is exported for localization and read back through a LocalizeText
 * under the matching key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;


[CreateAssetMenu(menuName = "Config/FaithDevotion")]
public class Config_FaithDevotion : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public LocalizeText DisplayName => new LocalizeText
    {
        content = I2FieldPrefix + nameof(displayName)
    };

    public Vector2Int range;

    public int score;

    public int socialTransmitValue;


    public override string ToString()
    {
        return DisplayName.Text;
    }

    protected virtual string I2GroupName => "FaithDevotion";

    /// <summary>
    /// Yields keys such as FaithDevotion/&lt;asset name&gt;_displayName, shared by the getter and
    /// the export.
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
