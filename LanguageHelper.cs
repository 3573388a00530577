/*
 * Plain data holders: a recursive key tree that Unity can serialize, and a term key paired with a
 * default-language string.
 */
using System.Collections.Generic;


[System.Serializable]
public class TestFormat
{
    public string key;
    public List<TestFormat> formats;
}

public class I2Data
{
    public string termKey;
    public string defaultLanguage;
    public I2Data(string _termKey,string _defaultLanguage)
    {
        termKey = _termKey;
        defaultLanguage = _defaultLanguage;
    }
}
