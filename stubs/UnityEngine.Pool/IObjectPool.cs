// Stand-in for UnityEngine.Pool.IObjectPool<T>: what a pool of reusable objects offers.
namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        int CountInactive { get; }
        T Get();
        PooledObject<T> Get(out T v);
        void Release(T element);
        void Clear();
    }
}
