/*
 * Config_Gender is a gender asset that exports localization entries for its display name,
 * third-person word, appearance text and relationship-specific names. Every key shares the
 * "Gender/<asset>_" prefix.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/Gender")]
public class Config_Gender : ScriptableObject, II2DatasHolder
{
    public string displayName;
    public string thirdPerson;
    public UnitFlag unitFlag;
    public UnitFlag_2 unitFlag_2;
    public List<SerializableKeyValue<SpecialRelationship, string>> specialDisplayNames;

    public CombinedText appearanceText;

    public LocalizeText DisplayName => new LocalizeText() { content = I2FieldPrefix + "displayName" };
    public LocalizeText ThirdPerson => new LocalizeText() { content = I2FieldPrefix + "thirdPerson" };

    public override string ToString()
    {
        return DisplayName.Text;
    }

    public LocalizeText GetSpecialDisplayName(SpecialRelationship _type)
    {
        // Uses the enum name as the key suffix, matching the export loop below. A relationship not
        // listed in specialDisplayNames still gets a key, but that key has no exported entry.
        return new LocalizeText() { content = I2FieldPrefix + _type.ToString() };
    }

    protected virtual string I2GroupName => "Gender";
    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;
    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            List<I2Data> i2Datas = new();

            i2Datas.Add(new I2Data(I2FieldPrefix + "displayName", displayName));
            i2Datas.Add(new I2Data(I2FieldPrefix + "thirdPerson", thirdPerson));
            // Appearance keys use the same prefix, with "texts_i" and "partTexts_i_j" suffixes.
            i2Datas.AddRange(appearanceText.GetI2Datas(this));

            foreach (var item in specialDisplayNames)
            {
                i2Datas.Add(new I2Data(I2FieldPrefix + item.key.ToString(), item.value));
            }

            return i2Datas;
        }
    }
}
