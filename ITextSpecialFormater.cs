/*
 * Defines a string formatter contract and converts implementations to and from a protobuf Data
 * record holding only the guid that ConfigExtend produces for the ScriptableObject.
 */
using ProtoBuf;
using UnityEngine;

public interface ITextSpecialFormater
{
    string Format(string _str);

    public static Data Serialize(ITextSpecialFormater _formater)
    {
        return new Data()
        {
            guid = ConfigExtend.Serialize((ScriptableObject)_formater),
        };
    }

    public static ITextSpecialFormater Deserialize(Data data)
    {
        if (data == null)
        {
            return null;
        }

        return (ConfigExtend.Deserialize<ScriptableObject>(data.guid) as ITextSpecialFormater);
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public string guid;
    }
}
