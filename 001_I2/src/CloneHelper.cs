using UnityEngine;

public static class CloneHelper
{
    public static T DeepClone<T>(T obj)
    {
        return JsonUtility.FromJson<T>(JsonUtility.ToJson(obj));
    }
}
