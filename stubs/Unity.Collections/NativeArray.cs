// Stand-in for Unity.Collections.NativeArray<T> (a job-side buffer): here a managed array shared by copies.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        private T[] m_Buffer;

        /// <summary>
        /// The allocator argument is ignored and the buffer is an ordinary managed array, where
        /// Unity allocates native memory.
        /// </summary>
        public NativeArray(int length, Allocator allocator) { m_Buffer = new T[length]; }

        public int Length => m_Buffer.Length;

        public T this[int index]
        {
            get => m_Buffer[index];
            set => m_Buffer[index] = value;
        }

        public void Dispose() { m_Buffer = null; }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)m_Buffer).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
