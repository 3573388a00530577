// Stand-in for UnityEngine.LayerMask: the project's layer names and the masks made of them.
namespace UnityEngine
{
    public struct LayerMask
    {
        // The engine's built-in layers and the project's own (from its tag manager settings).
        static readonly string[] s_names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
            "Distance_0", "Distance_1", "Distance_2", "Distance_3", "Distance_4",
            "Distance_0-1", "Distance_0-2", "Distance_0-3", "Distance_0-4", "Distance_2-4", "Distance_3-4",
            "Thumb", "NotThumb", "UIFar", "UIThumb",
            "", "", "", "", "", "", "", "", "", "", "",
        };

        [SerializeField] int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        /// <summary>-1 for a name no layer has.</summary>
        public static int NameToLayer(string _layerName) => string.IsNullOrEmpty(_layerName) ? -1 : System.Array.IndexOf(s_names, _layerName);

        /// <summary>"" for an unnamed layer.</summary>
        public static string LayerToName(int _layer) => _layer >= 0 && _layer < 32 ? s_names[_layer] : "";
    }
}
