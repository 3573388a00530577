/*
 * Rarity entry with a weight, a score and a color. Its display name is localized without
 * Config_Detail: the key is the group, a slash, the asset name and "_displayName". The I2 data
 * exports that key with the raw displayName as its source text. ToString returns the localized
 * text, so printing a rarity shows its translated name.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Rarity")]
public class Config_Rarity : ScriptableObject, II2DatasHolder
{
    public string displayName;

    public float weight = 1;
    public int score;
    public Color color;

    public LocalizeText DisplayName => new LocalizeText { content = I2FieldPrefix + "displayName"};
    
    public override string ToString()
    {
        return DisplayName.Text;
    }

    protected virtual string I2GroupName => "Rarity";
    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;
    
    System.Collections.Generic.List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            var i2Datas = new System.Collections.Generic.List<I2Data>();
            i2Datas.Add(new I2Data(I2FieldPrefix + "displayName", displayName));
            return i2Datas;
        }
    }
}
