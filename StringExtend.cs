/*
 * String helpers for type conversion, rich-text bold and color tags, and short number display.
 */
using UnityEngine;

public static class StringExtend
{
    public static T As<T>(this string _s)
    {
        // Convert.ChangeType uses the current culture and throws when the text can't convert to T.
        return (T) System.Convert.ChangeType(_s, typeof(T));
    }
    
    public static string GetTextWithBold(string _rawText)
    {
        return $"<b>{_rawText}</b>";
    }
    
    public static string GetTextWithColor(string _rawText, Color _color)
    {
        return $"<color=#{ColorUtility.ToHtmlStringRGB(_color)}>{_rawText}</color>";
    }
    
    public static string Format(this float _value)
    {
        // Values of 1,000 or more get a K, M or B suffix with at most one decimal, so 1,500 shows
        // as 1.5K. Negative values never get a suffix.
        if (_value >= 1e9f)  return (_value / 1e9f).ToString("0.#") + "B";
        
        if (_value >= 1e6f)  return (_value / 1e6f).ToString("0.#") + "M"; 
        
        if (_value >= 1e3f)  return (_value / 1e3f).ToString("0.#") + "K"; 

        return _value.ToString("0.#");
    }
}
