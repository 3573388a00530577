// Stand-in for UnityEngine.Gizmos: editor-only scene drawing, which a player build ignores; the colour is kept.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 _from, Vector3 _to) { }
        public static void DrawCube(Vector3 _center, Vector3 _size) { }
        public static void DrawWireCube(Vector3 _center, Vector3 _size) { }
        public static void DrawSphere(Vector3 _center, float _radius) { }
    }
}
