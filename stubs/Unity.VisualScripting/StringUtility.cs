// Stand-in for Unity.VisualScripting.StringUtility (the one string helper the game calls).
namespace Unity.VisualScripting
{
    public static class StringUtility
    {
        // drops value once from the end of source, when source ends with it
        public static string TrimEnd(string source, string value)
        {
            if (string.IsNullOrEmpty(value) || !source.EndsWith(value, System.StringComparison.Ordinal))
                return source;
            return source.Substring(0, source.Length - value.Length);
        }
    }
}
