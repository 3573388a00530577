// Stand-in for UnityEngine.Pool.CollectionPool<TCollection, TItem>: shared collections, emptied on release.
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        private static readonly Stack<TCollection> s_Pool = new Stack<TCollection>();

        public static TCollection Get() { return s_Pool.Count > 0 ? s_Pool.Pop() : new TCollection(); }

        public static void Release(TCollection toRelease)
        {
            toRelease.Clear();
            // There is no check for a double release here, whereas Unity's pool throws when an
            // element already in it is released again.
            s_Pool.Push(toRelease);
        }
    }
}
