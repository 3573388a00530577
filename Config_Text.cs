/*
 * Config asset for a block of localizable text: the raw text is exported under Text/<asset
 * name>_text and read back as a LocalizeText with the same key.
 */
using System.Collections.Generic;
using UnityEngine;

public class Config_Text : ScriptableObject, II2DatasHolder
{
    [TextArea]
    public string text;

    public LocalizeText Text
    {
        get => new LocalizeText
        {
            content = I2FieldPrefix + "text"
        };
    }

    public override string ToString()
    {
        return Text.Text;
    }

    protected virtual string I2GroupName => "Text";

    protected string I2FieldPrefix => I2GroupName + "/" + name + "_";

    string II2DatasHolder.I2GroupName => I2GroupName;

    List<I2Data> II2DatasHolder.I2Datas
    {
        get
        {
            if (I2GroupName == null) return null;
            var i2Datas = new List<I2Data>();
            // The literal "text" must match the key in the Text getter, or lookups miss the
            // exported term.
            i2Datas.Add(new I2Data(I2FieldPrefix + "text", text));
            return i2Datas;
        }
    }

}
