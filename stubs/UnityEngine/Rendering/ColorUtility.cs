// Stand-in for UnityEngine.ColorUtility: colours as HTML hex strings.
namespace UnityEngine
{
    public static class ColorUtility
    {
        /// <summary>"RRGGBB" in upper-case hex, each channel rounded from 0..1 to 0..255.</summary>
        public static string ToHtmlStringRGB(Color _color)
        {
            int Channel(float _c) => Mathf.Clamp(Mathf.RoundToInt(_c * 255f), 0, 255);
            return $"{Channel(_color.r):X2}{Channel(_color.g):X2}{Channel(_color.b):X2}";
        }
    }
}
