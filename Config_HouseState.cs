/*
 * Defines a house state with a score, a color and a localized name; ToString returns the
 * translated name, so printing the asset shows the localized text.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

[CreateAssetMenu(menuName = "Config/HouseState")]
public class Config_HouseState : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public int score;
    public Color color;
    public LocalizeText DisplayName => new() { content = I2FieldPrefix + nameof(displayName)};
    public override string ToString()
    {
        return DisplayName.Text;
    }

    protected virtual string I2GroupName => "HouseState";
    /// <summary>
    /// Term keys are the group, a slash, the asset name, an underscore and the field name.
    /// </summary>
    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;

    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            // The group here is a fixed string, but a subclass that overrides it with null exports
            // no terms at all.
            if (I2GroupName == null)
            {
                return null;
            }

            List<I2Data> list = new List<I2Data>();

            list.Add(new I2Data(I2FieldPrefix + nameof(displayName), displayName));
            
            return list;
        }
    }
}
