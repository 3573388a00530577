// Stand-in for Unity.Collections.Allocator (how long a native buffer lives; managed memory here).
namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
        Persistent,
    }
}
