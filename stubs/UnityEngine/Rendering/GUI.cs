// Stand-in for UnityEngine.GUI (immediate-mode GUI): nothing is drawn here; the tint and the last label's text are kept.
namespace UnityEngine
{
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>Stand-in API: the text of the last label drawn.</summary>
        public static string lastLabel { get; private set; }

        public static void Label(Rect _position, string _text, GUIStyle _style) { lastLabel = _text; }
        public static void DrawTexture(Rect _position, Texture _image) { }
    }
}
