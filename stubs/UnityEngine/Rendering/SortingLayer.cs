// Stand-in for UnityEngine.SortingLayer: the project's sorting layers, in drawing order.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct SortingLayer
    {
        static readonly List<string> s_names = new List<string> { "Default" };

        public int id { get; private set; }
        public string name => s_names[id];
        public int value => id;

        public static SortingLayer[] layers
        {
            get
            {
                var result = new SortingLayer[s_names.Count];
                for (int i = 0; i < result.Length; i++) result[i] = new SortingLayer { id = i };
                return result;
            }
        }

        /// <summary>The layer's id; 0 (Default) for a name the project lacks.</summary>
        public static int NameToID(string _name) => System.Math.Max(0, s_names.IndexOf(_name));

        internal static string IDToName(int _id) => s_names[_id];

        /// <summary>The layer's place in drawing order (later layers draw on top).</summary>
        public static int GetLayerValueFromID(int _id) => _id;
    }
}
