using ProtoBuf;

/// <summary>
/// An array the engine can serialize inside a list or another array (it cannot nest arrays
/// itself); also one column of SerializableMatrix.
/// </summary>
[System.Serializable, ProtoContract]
public class SerializableArray<T>
{
    [ProtoMember(1)]
    public T[] array;
    public SerializableArray()
    {
    }
    public SerializableArray(T[] _array)
    {
        array = _array;
    }
}
