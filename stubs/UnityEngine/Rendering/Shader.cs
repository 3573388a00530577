// Stand-in for UnityEngine.Shader: named shaders, property ids and global shader values, kept as set.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> s_globals = new Dictionary<int, object>();

        /// <summary>
        /// Nothing is compiled here, so every shader name the game asks for counts as built in;
        /// the same name always gives the same shader.
        /// </summary>
        public static Shader Find(string _name)
        {
            if (!s_shaders.TryGetValue(_name, out Shader shader) || shader == null)
                s_shaders[_name] = shader = new Shader { name = _name };
            return shader;
        }

        /// <summary>A number unique to the property name for the whole run.</summary>
        public static int PropertyToID(string _name)
        {
            if (!s_ids.TryGetValue(_name, out int id))
            {
                s_ids[_name] = id = s_ids.Count;
            }
            return id;
        }

        public static void SetGlobalVector(string _name, Vector4 _value) => s_globals[PropertyToID(_name)] = _value;
    }
}
