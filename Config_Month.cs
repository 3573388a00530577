/*
 * Month asset holding a name, an order and a day value. It supplies its displayName under the key
 * Month/<asset name>_displayName and returns a LocalizeText that carries that key.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Month")]
public class Config_Month : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public int order;
    public int day;

    public LocalizeText DisplayName => new LocalizeText()
    {
        content = I2FieldPrefix + nameof(displayName)
    };

    protected virtual string I2GroupName => "Month";
    /// <summary>
    /// Built from the asset's object name, so renaming the asset changes the key: an asset named
    /// Spring gives Month/Spring_displayName.
    /// </summary>
    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;
    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            if (I2GroupName == null) return null;
            var r = new List<I2Data>();
            r.Add(new I2Data(I2FieldPrefix + nameof(displayName), displayName));
            return r;
        }
    }
}
