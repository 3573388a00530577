using System;

public static class IntExtend
{
    /// <summary>
    /// Calls _action for 0 to _size - 1; zero or a negative size runs nothing.
    /// </summary>
    public static void ForEach(this int _size, Action<int> _action)
    {
        for (int _i = 0; _i < _size; _i++)
        {
            _action(_i);
        }
    }

    /// <summary>
    /// Saved society ids back to the society, as SocietyControl.IdToSociety.
    /// </summary>
    public static Society IdToSociety(this int _id)
    {
        return SocietyControl.IdToSociety(_id);
    }
}
