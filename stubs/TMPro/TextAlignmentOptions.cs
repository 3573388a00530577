// Stand-in for TMPro.TextAlignmentOptions: horizontal and vertical text alignment.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258,
        Left = 513, Center = 514,
        Midline = 4610
    }
}
