// Stand-in for UnityEngine.Rendering.CommandBuffer / CommandBufferPool: records commands that run when a render context executes the buffer.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
        internal static readonly Dictionary<int, RenderTexture> s_temporaryRTs = new Dictionary<int, RenderTexture>();
        internal readonly List<Action> m_commands = new List<Action>();

        public string name { get; set; }

        public void GetTemporaryRT(int _nameID, RenderTextureDescriptor _desc, FilterMode _filter = FilterMode.Point)
        {
            m_commands.Add(() => s_temporaryRTs[_nameID] = new RenderTexture(_desc.width, _desc.height, _desc.depthBufferBits) { filterMode = _filter });
        }

        public void ReleaseTemporaryRT(int _nameID) => m_commands.Add(() => s_temporaryRTs.Remove(_nameID));
        public void SetGlobalVector(string _name, Vector4 _value) => m_commands.Add(() => Shader.SetGlobalVector(_name, _value));
        /// <summary>
        /// The color goes to SetGlobalVector unchanged, so it is never converted to linear space as
        /// Unity does for colors in a linear-space project.
        /// </summary>
        public void SetGlobalColor(string _name, Color _value) => m_commands.Add(() => Shader.SetGlobalVector(_name, _value));
        public void Clear() => m_commands.Clear();
    }

    public static class CommandBufferPool
    {
        static readonly Stack<CommandBuffer> s_pool = new Stack<CommandBuffer>();

        public static CommandBuffer Get(string _name)
        {
            CommandBuffer cmd = s_pool.Count > 0 ? s_pool.Pop() : new CommandBuffer();
            cmd.name = _name;
            return cmd;
        }

        public static void Release(CommandBuffer _buffer)
        {
            _buffer.Clear();
            s_pool.Push(_buffer);
        }
    }
}
