/*
 * Builds, once per enum type, a lookup from each declared value to its display label, taken from
 * the Odin LabelText attribute on the enum field or else the value's name, so Get is a plain
 * dictionary read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sirenix.OdinInspector;

/// <summary>
/// 静态枚举标签缓存
/// </summary>
/// <typeparam name="T">枚举类型</typeparam>
public static class EnumLabelCache<T> where T : Enum
{
    private static readonly Dictionary<T, string> _cache;

    // 静态构造（类加载时执行）
    static EnumLabelCache()
    {
        _cache = new Dictionary<T, string>();
        var type = typeof(T);
        
        foreach (var value in Enum.GetValues(type))
        {
            // 获取标签特性
            var field = type.GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<LabelTextAttribute>();
            
            // 缓存标签（无特性时使用枚举名）
            _cache[(T)value] = attribute?.Text ?? value.ToString();
        }
    }

    /// <summary>
    /// 获取枚举的标签
    /// </summary>
    /// <param name="value">枚举值</param>
    /// <returns>标签文本</returns>
    public static string Get(T value) => _cache[value];
}
