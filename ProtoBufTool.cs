/*
 * Wraps protobuf-net's Serializer so that objects become byte arrays through a MemoryStream and
 * back, and the file methods pass those bytes through FileIO.
 */
using System.IO;
using ProtoBuf;

public static class ProtoBufTool
{
    public static byte[] Serialize<T>(T _data)
    {
        using var memoryStream = new MemoryStream();
        Serializer.Serialize(memoryStream, _data);
        return memoryStream.ToArray();
    }

    public static T Deserialize<T>(byte[] _bytes)
    {
        using var memoryStream = new MemoryStream(_bytes);
        return Serializer.Deserialize<T>(memoryStream);
    }
    
    public static void SaveFile<T>(string _fileName, T _data)
    {
        var bytes = Serialize(_data);
        FileIO.SaveBytes(_fileName, bytes);
    }

    public static T LoadFile<T>(string _fileName)
    {
        var bytes = FileIO.LoadBytes(_fileName);
        // A null from FileIO returns default(T), null for class types, without any
        // deserialization.
        if (bytes == null) return default;
        using var memoryStream = new MemoryStream(bytes);
        return Serializer.Deserialize<T>(memoryStream);
    }
}
