// Stand-in for UnityEngine.GUI (immediate-mode GUI): nothing is drawn here; the tint is kept.
namespace UnityEngine
{
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect _position, string _text, GUIStyle _style) { }
        public static void DrawTexture(Rect _position, Texture _image) { }
    }
}
