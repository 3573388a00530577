// Stand-in for UnityEngine.Rendering.ProfilingSampler / ProfilingScope: a named profiler marker (no profiler runs here).
namespace UnityEngine.Rendering
{
    public class ProfilingSampler
    {
        public ProfilingSampler(string _name) { name = _name; }
        public string name { get; }
    }

    public struct ProfilingScope : System.IDisposable
    {
        public ProfilingScope(CommandBuffer _cmd, ProfilingSampler _sampler) { }
        public void Dispose() { }
    }
}
