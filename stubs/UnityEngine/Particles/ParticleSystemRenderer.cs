// Stand-in for UnityEngine.ParticleSystemRenderer: the renderer of a particle system (nothing is drawn).
namespace UnityEngine
{
    public class ParticleSystemRenderer : Renderer
    {
    }
}
