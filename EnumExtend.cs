/*
 * Maps enum values to their positions in Enum.GetValues order, which is sorted by underlying
 * value; undefined values index as -1, and out-of-range indexes throw.
 */
using System;

public static class EnumExtend
{
    public static int GetIndex<T>(this T value) where T : Enum
    {
        var values = (T[])Enum.GetValues(typeof(T));
        return Array.IndexOf(values, value);
    }

    public static T GetValueByIndex<T>(int index) where T : Enum
    {
        var values = (T[])Enum.GetValues(typeof(T));
        if (index < 0 || index >= values.Length)
        {
            throw new IndexOutOfRangeException($"Index {index} is out of range for enum {typeof(T).Name}");
        }

        return values[index];
    }
}
