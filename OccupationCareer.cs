/*
 * Records one finished stint in an occupation as start and end game hours, plus whether the stint
 * ended by giving up. The occupation is saved as a string key.
 */
#region

using ProtoBuf;

#endregion

public class OccupationCareer
{
    public Config_Occupation occupation;
    public float startHour;
    public float endHour;
    public bool isGiveUp;

    /// <summary>
    /// Length of the stint in game hours; a stint from hour 10 to hour 58 gives 48.
    /// </summary>
    public float CareerDuration
    {
        get { return endHour - startHour; }
    }

    #region 序列化

    public Data Serialize()
    {
        Data _data = new Data
        {
            occupation = occupation?.Serialize(), startHour = startHour, endHour = endHour, isGiveUp = isGiveUp
        };
        return _data;
    }

    public void Deserialize(Data data)
    {
        // Overwrites every field from the record, so a career created with the parameterless
        // constructor can be filled in afterwards.
        occupation = data.occupation.Deserialize<Config_Occupation>();
        startHour = data.startHour;
        endHour = data.endHour;
        isGiveUp = data.isGiveUp;
    }

    #region 类

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public string occupation;
        [ProtoMember(2)] public float startHour;
        [ProtoMember(3)] public float endHour;
        [ProtoMember(4)] public bool isGiveUp;
    }

    #endregion

    #endregion
}
