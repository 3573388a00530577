/*
 * Deep-copies an object with a JsonUtility round trip, so only fields that JsonUtility can
 * serialize survive.
 */
using UnityEngine;

public static class CloneHelper
{
    public static T DeepClone<T>(this T obj)
    {
        return JsonUtility.FromJson<T>(JsonUtility.ToJson(obj));
    }
}
