/*
 * Marriage form of a society, with display color and marriage type. Its display name is registered
 * for localization under "SocietyMarriage/<asset name>_displayName", and DisplayName returns that
 * key.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/SocietyMarriage")]
public class Config_SocietyMarriage : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public LocalizeText DisplayName => new LocalizeText { content = I2FieldPrefix + "displayName" };

    public Color color;

    public MarriageType marriageType;

    /// <summary>
    /// Returns the localized name, not the asset name, so lists and logs show translated text.
    /// </summary>
    public override string ToString()
    {
        return this.DisplayName.Text;
    }
    protected virtual string I2GroupName { get => "SocietyMarriage"; }
    protected string I2FieldPrefix { get => this.I2GroupName + "/" + this.name + "_"; }
    string II2DatasHolder.I2GroupName => this.I2GroupName;

    /// <summary>
    /// Implemented explicitly, so it can only be reached through the II2DatasHolder interface.
    /// </summary>
    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            if (I2GroupName == null) return null;
            List<I2Data> datas = new List<I2Data>();
            datas.Add(new I2Data(I2FieldPrefix + "displayName", this.displayName));
            return datas;
        }
    }

}
