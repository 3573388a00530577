/*
 * Binary min-heap stored in a list, where the children of index i sit at 2i+1 and 2i+2. Push
 * appends and sifts up, while Pop moves the last item to the root and sifts it down, each in O(log
 * n). Items that compare equal come out in no guaranteed order.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class MinHeapX<T> where T : System.IComparable<T>
{
    private readonly List<T> _data = new List<T>();

    public int Count => _data.Count;

    /// <summary>
    /// 推入元素并自底向上堆化
    /// </summary>
    /// <param name="item">要加入的对象</param>
    public void Push(T item)  // 函数级注释：新增元素并自底向上堆化
    {
        _data.Add(item);
        int childIdx = _data.Count - 1;

        while (childIdx > 0)  // 函数级注释：循环直到根节点
        {
            int parentIdx = (childIdx - 1) >> 1;  // 函数级注释：计算父索引（等价于(childIdx-1)/2）
            if (_data[childIdx].CompareTo(_data[parentIdx]) >= 0)  // 函数级注释：满足堆序性则结束
                break;

            // 函数级注释：交换子节点和父节点
            T temp = _data[childIdx];
            _data[childIdx] = _data[parentIdx];
            _data[parentIdx] = temp;

            childIdx = parentIdx;  // 函数级注释：继续向上检查
        }
    }

    /// <summary>
    /// 弹出最小元素并自顶向下堆化；堆为空时抛出异常
    /// </summary>
    public T Pop()
    {
        // The root is saved before index 0 is overwritten. With one item left, the root is
        // overwritten with itself and then removed, leaving the list empty.
        T root = _data[0];
        int lastIdx = _data.Count - 1;
        _data[0] = _data[lastIdx];
        _data.RemoveAt(lastIdx);

        int parentIdx = 0;
        while (true)  // 函数级注释：循环直到没有更小的子节点
        {
            int childIdx = (parentIdx << 1) + 1;
            if (childIdx >= _data.Count)
                break;
            // Picks the smaller of the two children, so children 5 and 3 choose the right one, 3.
            if (childIdx + 1 < _data.Count && _data[childIdx + 1].CompareTo(_data[childIdx]) < 0)
                childIdx++;
            // Stops as soon as the moved item is no larger than its smaller child.
            if (_data[parentIdx].CompareTo(_data[childIdx]) <= 0)
                break;

            T temp = _data[childIdx];
            _data[childIdx] = _data[parentIdx];
            _data[parentIdx] = temp;

            parentIdx = childIdx;
        }
        return root;
    }
}
