/*
 * Keeps an event log grouped into day buckets keyed by Level.I.dayTime + 1, each holding entries
 * keyed by hour with their LocalizeText. LogEvent appends to the newest bucket and evicts the
 * oldest entry once the log is full. Serialize and Deserialize convert to and from the nested
 * protobuf Data form.
 */
using System.Collections.Generic;
using System.Linq;

public class EventLogs
{
    [ProtoBuf.ProtoContract]
    public class Data
    {
        [ProtoBuf.ProtoMember(1)]
        public List<SerializableKeyValue<int, List<SerializableKeyValue<int, LocalizeText.Data>>>> eventLogList = new();
        [ProtoBuf.ProtoMember(2)]
        public bool isMaxCount;
    }
    public bool isMaxCount;
    public List<SerializableKeyValue<int, List<SerializableKeyValue<int, LocalizeText>>>> eventLogList = new();

    private const int MAX_LOG_COUNT = 50;
    public void Release()
    {
        eventLogList.Clear();
        isMaxCount = false;
    }

    public void LogEvent(LocalizeText _log, bool _withoutHour = false)
    {
        // The total is summed before adding and only while the flag is clear. With 51 entries
        // stored, the next call sets the flag, evicts one entry and adds one, staying at 51. The
        // flag then holds until Release.
        if (!isMaxCount)
        {
            if (eventLogList.Sum(_a => _a.value.Count) > MAX_LOG_COUNT)
            {
                isMaxCount = true;
            }
        }
        if (isMaxCount)
        {
            // Removes the oldest entry of the oldest day and drops that day bucket once it is
            // empty.
            var day = eventLogList[0];
            day.value.RemoveAt(0);
            if (day.value.Count <= 0)
            {
                eventLogList.RemoveAt(0);
            }
        }

        if (eventLogList.Count <= 0 || eventLogList.Last().key != Level.I.dayTime + 1)
        {
            eventLogList.Add(new SerializableKeyValue<int, List<SerializableKeyValue<int, LocalizeText>>>(Level.I.dayTime + 1, new List<SerializableKeyValue<int, LocalizeText>>()));
        }
        // The hour key is hourInDay truncated to int, or -1 when _withoutHour is set.
        eventLogList.Last().value.Add(new SerializableKeyValue<int, LocalizeText>(_withoutHour ? -1 : (int)Level.I.hourInDay, _log));
    }

    public Data Serialize()
    {
        var result = new Data
        {
            eventLogList = eventLogList.Select(a => new SerializableKeyValue<int, List<SerializableKeyValue<int, LocalizeText.Data>>>(a.key, a.value.Select(b => new SerializableKeyValue<int, LocalizeText.Data>(b.key, b.value.Serialize())).ToList())).ToList(),
            isMaxCount = isMaxCount,
        };
        return result;
    }

    public void Deserialize(Data data)
    {
        eventLogList = data.eventLogList.Select(a => new SerializableKeyValue<int, List<SerializableKeyValue<int, LocalizeText>>>(a.key, a.value.Select(b => new SerializableKeyValue<int, LocalizeText>(b.key, new LocalizeText(b.value))).ToList())).ToList();
        isMaxCount = data.isMaxCount;
    }
}
