using System.Linq;
using ProtoBuf;

/// <summary>
/// A 2D array stored as columns, so the engine and protobuf can both serialize it: matrix[x].array[y]
/// is the value at (x, y). Width is the first dimension, Height the second.
/// </summary>
[System.Serializable, ProtoContract]
public class SerializableMatrix<T>
{
    [ProtoMember(1)]
    public SerializableArray<T>[] matrix;

    public int Width => matrix?.Length ?? 0;

    /// <summary>
    /// protobuf writes an empty column as nothing, so a missing array counts as height 0.
    /// </summary>
    public int Height => Width == 0 ? 0 : matrix[0].array?.Length ?? 0;

    public SerializableMatrix()
    {
    }

    public SerializableMatrix(T[,] _values)
    {
        matrix = Enumerable.Range(0, _values.GetLength(0))
            .Select(x => new SerializableArray<T>(Enumerable.Range(0, _values.GetLength(1)).Select(y => _values[x, y]).ToArray()))
            .ToArray();
    }

    public T GetValue(int _x, int _y)
    {
        return matrix[_x].array[_y];
    }

    public T[,] GetValues()
    {
        var values = new T[Width, Height];
        for (int x = 0; x < Width; x++)
        {
            for (int y = 0; y < Height; y++)
            {
                values[x, y] = matrix[x].array[y];
            }
        }
        return values;
    }
}
