/*
 * Binary min-heap stored in a list, where each item also records its own list position through the
 * getter and setter delegates. Keeping that position current on every move lets Contains answer
 * without a search and lets Update re-sift a single item after its priority changes. Pop writes -1
 * as the position of the item it removes.
 */
using System;
using System.Collections.Generic;

public class MinHeap<T>
{
    private List<T> heap = new List<T>();
    private Comparison<T> compare;
    private Func<T, int> getIndex;
    private Action<T, int> setIndex;

    public MinHeap(Comparison<T> comparison, Func<T, int> getter, Action<T, int> setter)
    {
        compare = comparison;
        getIndex = getter;
        setIndex = setter;
    }

    public int Count => heap.Count;

    /// <summary>
    /// This only checks that the stored position is in range, so items outside the heap must carry
    /// an out-of-range position such as -1.
    /// </summary>
    public bool Contains(T item)
    {
        int index = getIndex.Invoke(item);
        return index >= 0 && index < heap.Count;
    }

    public void Add(T item)
    {
        setIndex.Invoke(item, heap.Count); // 设置索引
        heap.Add(item);
        HeapifyUp(heap.Count - 1);
    }
    
    public void Update(T item)
    {
        int index = getIndex.Invoke(item);
        // At index 0, (0-1)/2 truncates to 0, which is why the index > 0 test guards the upward
        // case.
        int parentIndex = (index - 1) / 2;

        // 向上调整或向下调整
        if (index > 0 && compare(item, heap[parentIndex]) < 0)
        {
            HeapifyUp(index);
        }
        else
        {
            HeapifyDown(index);
        }
    }

    /// <summary>
    /// The heap must not be empty, because heap[0] is read first.
    /// </summary>
    public T Pop()
    {
        T root = heap[0];
        int lastIndex = heap.Count - 1;

        if (lastIndex > 0)
        {
            T lastItem = heap[lastIndex];
            heap[0] = lastItem;
            setIndex.Invoke(lastItem, 0); // 更新索引
            heap.RemoveAt(lastIndex);
            HeapifyDown(0);
        }
        else
        {
            heap.RemoveAt(0);
        }

        setIndex.Invoke(root, -1);
        return root;
    }
    
    /// <summary>
    /// The moving item is held aside while larger parents shift down one level, and it is written
    /// only once, at the end. Equal priorities stop the climb.
    /// </summary>
    private void HeapifyUp(int index)
    {
        T item = heap[index];
        while (index > 0)
        {
            int parentIndex = (index - 1) / 2;
            T parent = heap[parentIndex];
            if (compare(item, parent) >= 0) break;

            heap[index] = parent;
            setIndex.Invoke(parent, index);
            index = parentIndex;
        }

        heap[index] = item;
        setIndex.Invoke(item, index);
    }

    private void HeapifyDown(int index)
    {
        T item = heap[index];
        int count = heap.Count;

        while (true)
        {
            // Children of index i sit at 2i+1 and 2i+2; for example, index 1 has children 3 and 4.
            int leftChild = index * 2 + 1;
            int rightChild = leftChild + 1;
            int minChild = leftChild;

            if (leftChild >= count) break;

            if (rightChild < count && compare(heap[rightChild], heap[leftChild]) < 0)
                minChild = rightChild;

            if (compare(item, heap[minChild]) <= 0) break;

            heap[index] = heap[minChild];
            setIndex.Invoke(heap[index], index);
            index = minChild;
        }

        heap[index] = item;
        setIndex.Invoke(item, index); // 更新索引
    }
}
