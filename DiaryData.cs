/*
 * Holds one diary entry's localized text and converts it to and from a protobuf record.
 */
using ProtoBuf;
using System;
using UnityEngine;

[Serializable]
public class DiaryData
{
    public LocalizeText text;


    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public LocalizeText.Data text;
    }

    public Data Serialize()
    {
        return new Data()
        {
            text = text.Serialize(),
        };
    }

    public void Deserialize(Data data)
    {
        // Builds a new LocalizeText from the saved data.
        text = new(data.text);
    }
}
