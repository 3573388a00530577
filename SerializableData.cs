/*
 * Generic containers that let pairs, small tuples, nullable structs and lists pass through Unity
 * and protobuf-net serialization. The key-value and tuple classes give each field a fixed protobuf
 * member number and keep a parameterless constructor for the deserializer. SerializableNullable
 * splits a nullable struct into a flag and a value that Unity can store. ListData keeps a null
 * list and an empty list apart after a round trip by saving an explicit haveValue flag beside the
 * list.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

[System.Serializable, ProtoContract]
public class SerializableKeyValue<TKey, TValue>
{
    [ProtoMember(1)]
    public TKey key;
    [ProtoMember(2)]
    public TValue value;
    /// <summary>
    /// The parameterless constructor lets deserializers create the object before filling its
    /// fields.
    /// </summary>
    public SerializableKeyValue()
    {
    }
    public SerializableKeyValue(TKey _key,TValue _value)
    {
        this.key = _key;
        this.value = _value;
    }
}

[System.Serializable, ProtoContract]
public class SerializableData<T1>
{
    [ProtoMember(1)]
    public T1 value1;
    public SerializableData()
    {
    }
    public SerializableData(T1 _value1)
    {
        value1 = _value1;
    }
}

[System.Serializable, ProtoContract]
public  class SerializableData<T1, T2>
{
    [ProtoMember(1)]
    public T1 value1;
    [ProtoMember(2)]
    public T2 value2;
    public SerializableData()
    {
    }

    public SerializableData(T1 _value1, T2 _value2)
    {
        value1 = _value1;
        value2 = _value2;
    }
}

[System.Serializable, ProtoContract]
public class SerializableData<T1, T2, T3>
{
    [ProtoMember(1)]
    public T1 value1;
    [ProtoMember(2)]
    public T2 value2;
    [ProtoMember(3)]
    public T3 value3;
    public SerializableData()
    {
    }
    public SerializableData(T1 _value1, T2 _value2, T3 _value3)
    {
        value1 = _value1;
        value2 = _value2;
        value3 = _value3;
    }
}

[System.Serializable, ProtoContract]
public class SerializableData<T1, T2, T3, T4>
{
    [ProtoMember(1)]
    public T1 value1;
    [ProtoMember(2)]
    public T2 value2;
    [ProtoMember(3)]
    public T3 value3;
    [ProtoMember(4)]
    public T4 value4;

    public SerializableData()
    {
    }

    public SerializableData(T1 _value1, T2 _value2, T3 _value3, T4 _value4)
    {
        value1 = _value1;
        value2 = _value2;
        value3 = _value3;
        value4 = _value4;
    }
}

[System.Serializable]
public class SerializableNullable<T> where T : struct
{
    public bool hasValue;
    public T value;
    public SerializableNullable()
    {
    }
    public SerializableNullable(T? _value)
    {
        hasValue = _value.HasValue;
        // A null input stores default(T), such as 0 for int, with hasValue false.
        value = _value ?? default;
    }

    public T? ToNullable()
    {
        // The round trip keeps nulls: null becomes hasValue false, which turns back into null.
        return hasValue ? value : null;
    }
}

[ProtoContract]
public class ListData<T>
{
    [ProtoMember(1)]
    public bool haveValue;
    [ProtoMember(2)]
    public List<T> list;

    public List<T> Value
    {
        get 
        {
            // While haveValue is false the getter returns null, even if a list object is still
            // stored.
            if (!haveValue) return null;
            // After loading, an empty list can come back as null while haveValue is true, so the
            // getter hands out a new empty list instead.
            if (list == null)
                list = new List<T>();
            return list;
        }

        set 
        {
            if (value == null)
            {
                haveValue = false;
                list = null;
            }
            else
            {
                haveValue = true;
                list = value; 
            }
        }
    }

    public ListData()
    {
    }
    public ListData(List<T> _value)
    {
        Value = _value;
    }
    /// <summary>
    /// Runs after protobuf loading and applies the same empty-list repair, so the list field itself
    /// is never null while haveValue is true.
    /// </summary>
    [ProtoAfterDeserialization]
    void OnAfterDeserialize()
    {
        if (haveValue)
        {
            if (list == null)
                list = new List<T>();
        }
    }

    public static implicit operator ListData<T>(List<T> value)
    {
        // Converting a null list gives a ListData with haveValue false, not a null reference.
        return new ListData<T>() { Value = value };
    }

    public static implicit operator List<T>(ListData<T> data)
    {
        // A null ListData converts to a null list instead of throwing.
        return data?.Value;
    }
}
