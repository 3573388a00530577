using System;

/// <summary>
/// A callback an Anim_Frame runs once when its animation reaches frame (0 for the first frame).
/// </summary>
public class FrameAnimEvent
{
    public int frame;
    public Action callback;

    public FrameAnimEvent(int _frame, Action _callback)
    {
        frame = _frame;
        callback = _callback;
    }
}
