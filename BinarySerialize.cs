/*
 * Turns any object into bytes with BinaryFormatter and returns them as a Base64 string, a Latin-1
 * string or a raw array, and reads Base64 strings or byte arrays back into an object. Each method
 * catches any failure, logs it to the Unity console and returns null instead of throwing.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Text;

public class BinarySerialize
{
    public static string ToString<T>(T _data)
    {
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, _data);
                // Base64 turns each 3 bytes into 4 ASCII characters, so 300 bytes become a
                // 400-character string, which FromString reverses.
                return Convert.ToBase64String(ms.ToArray());
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to serialize to compact string: {ex.Message}");
            return null;
        }
    }

    public static string ToUTF8<T>(T data)
    {
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, data);
                byte[] bytes = ms.ToArray();
                // Latin-1 maps each byte value 0–255 to one character, so the string has exactly
                // as many characters as there are bytes.
                return Encoding.Latin1.GetString(bytes);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to serialize to compact string: {ex.Message}");
            return null;
        }
    }

    public static byte[] ToBytes<T>(T data)
    {
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, data);
                return ms.ToArray();
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to serialize to compact string: {ex.Message}");
            return null;
        }
    }

    public static T FromString<T>(string _string) where T : class
    {
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            // Text that is not Base64 throws FormatException, and null throws
            // ArgumentNullException; both end in the catch.
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(_string)))
            {
                // The cast throws InvalidCastException when the stored object is not a T, so a
                // wrong type also returns null.
                return (T)bf.Deserialize(ms);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to deserialize from compact string: {ex.Message}");
            return null;
        }
    }

    public static T FromBytes<T>(byte[] _bytes) where T : class
    {
        try
        {
            BinaryFormatter bf = new BinaryFormatter();
            // A null array makes the MemoryStream constructor throw, so null input also returns
            // null.
            using (MemoryStream ms = new MemoryStream(_bytes))
            {
                return (T)bf.Deserialize(ms);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Failed to deserialize from compact string: {ex.Message}");
            return null;
        }
    }
}
