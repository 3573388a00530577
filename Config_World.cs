/*
 * Config asset for a world with a sort order and a display name exported to localization under
 * World/<asset name>_displayName.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/World")]
public class Config_World : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public int order;
    /// <summary>
    /// Translates on each access through the localization manager instead of returning a
    /// LocalizeText, so ToString yields the translated name.
    /// </summary>
    public string DisplayName => LocalizationManager.GetTermTranslation(I2FieldPrefix + nameof(displayName));

    public override string ToString()
    {
        return DisplayName;
    }

    protected virtual string I2GroupName => "World";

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
