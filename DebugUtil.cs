/*
 * Logs, for each instance field of T that holds a non-null value, the byte length that
 * ProtoBufTool.Serialize produces. Fields are listed largest first, each with its share of the
 * total and a running cumulative percentage. Fields that fail to serialize are left out of both
 * the list and the total.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ProtoBuf;
using UnityEngine;

public static class DebugUtil
{
    public static void PrintJsonFieldCharLength<T>(T data)
    {
        if (data == null)
        {
            Debug.Log("Data is null");
            return;
        }

        Type type = typeof(T);
        // Fields are taken from the static type T, not from the runtime type of data.
        FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        var list = new List<(string fieldName, int charCount)>();
        int total = 0;

        foreach (var field in fields)
        {
            object value = field.GetValue(data);
            if (value == null) continue;

            byte[] bytes;
            try
            {
                bytes = ProtoBufTool.Serialize<object>(value);
            }
            catch
            {
                continue; // Protobuf 序列化失败就跳过
            }

            int charLength = bytes.Length;
            list.Add((field.Name, charLength));
            total += charLength;
        }

        Debug.Log($"=== Field JSON Char Length ({typeof(T).Name}) Total: {total} chars ===");

        list.Sort((a, b) => b.charCount.CompareTo(a.charCount));

        float runningPercent = 0f;
        foreach (var entry in list)
        {
            // Example: lengths 60 and 40 log 60.00% (running 60.00%), then 40.00% (running
            // 100.00%).
            float percent = (total > 0) ? (entry.charCount / (float)total) * 100f : 0f;
            runningPercent += percent;
            Debug.Log($"{entry.fieldName,-30} : {entry.charCount,8} chars ({percent,6:F2}%)  累计:{runningPercent,6:F2}%");
        }
    }
}
