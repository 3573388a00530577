// Stand-in for TMPro.FontStyles: text style flags.
namespace TMPro
{
    [System.Flags]
    public enum FontStyles { Normal = 0, Strikethrough = 64 }
}
