/*
 * Rest state that, after a single delayed check, works through workCycleBehavior when the family
 * has no house and otherwise rests through the shared restUnitBehavior, whose temporary building
 * it forgets on entry.
 */
using ProtoBuf;
public class HumanCycleBehavior_Rest : IState
{
    public HumanBehaviorHandler handler;
    public Ticker checkWorkTicker;
    public bool shouldWork;

    public HumanCycleBehavior_Rest(HumanBehaviorHandler _handler)
    {
        handler = _handler;
        checkWorkTicker = new Ticker(handler.holder.unitLinker.GetCycleHour());
    }

    void IState.OnEnter()
    {
        // The next rest period searches for a temporary rest building from scratch.
        handler.restUnitBehavior.Reset();
    }

    void IState.OnExit()
    {

    }

    void IState.OnUpdate()
    {
        // The house check is made through TickOnce on checkWorkTicker; until it fires, shouldWork
        // keeps its earlier or restored value.
        checkWorkTicker.TickOnce(Config_Level.I.longActionDuration, () => shouldWork = handler.holder.unitLinker.GetFamily().House == null);

        if (shouldWork)
        {
            handler.workCycleBehavior.Work();
        }
        else
        {
            handler.restUnitBehavior.Rest();   
        }
    }


    #region 序列化
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)] public Ticker checkWorkTicker;
        /// <summary>
        /// Saving the decision lets a loaded unit keep working or resting without checking again.
        /// </summary>
        [ProtoMember(2)] public bool shouldWork;
    }

    public Data Serialize()
    {
        Data data = new Data
        {
            checkWorkTicker = checkWorkTicker,
            shouldWork = shouldWork
        };
        return data;
    }

    public void Deserialize(Data data)
    {
        checkWorkTicker = data.checkWorkTicker;
        shouldWork = data.shouldWork;
    }
    #endregion
}
