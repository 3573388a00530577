/// <summary>
/// Pairs an int id with a value exposed read-only through Value.
/// </summary>
public class Ref<T>
{
    public int id;
    T m_value;

    public T Value
    {
        get
        {
            var _ = m_value;
            return m_value;
        }
    }
}
