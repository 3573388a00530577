/*
 * Follows a single global count and reports each change to a callback as a delta, keeping the last
 * reported total in currentCount. The constructor reports the starting count at once,
 * OnGlobalChange reports any later difference, and Release reports minus the total so that summed
 * deltas return to zero.
 */
using ProtoBuf;
using UnityEngine;

public class GlobalCountListener
{
    public GlobalCount globalCount;
    public System.Action<int> onCountChange;
    public int currentCount;
    public GlobalCountListener(GlobalCount _globalCount, System.Action<int> _onCountChange)
    {
        globalCount = _globalCount;
        onCountChange = _onCountChange;
        OnGlobalChange();
    }

    public void Release()
    {
        onCountChange?.Invoke(-currentCount);
    }

    public void OnGlobalChange()
    {
        int calCount = globalCount.GetCount() - currentCount;
        if (calCount != 0)
        {
            currentCount += calCount;
            onCountChange?.Invoke(calCount);
        }
    }

    public Data Serialize()
    {
        return new Data()
        {
            currentCount = currentCount
        };
    }

    public void Deserialize(Data data)
    {
        // Restoring reports the difference from the count reached at construction; 4 now and 6
        // saved reports +2.
        int calCount = data.currentCount - currentCount;
        if (calCount != 0)
        {
            currentCount += calCount;
            onCountChange?.Invoke(calCount);
        }
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public int currentCount;
    }
}
