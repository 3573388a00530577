/*
 * Represents one node of a society's tech tree, linked to other nodes through inNodes and
 * outNodes, with progress, an active flag, a weight and a handler for the society abilities it
 * grants. Init has to run after config is assigned, because it builds the handler that Active and
 * Serialize use. Data is the protobuf form; Deserialize rebuilds config, runs Init, re-activates
 * without logging and then restores the handler's own state.
 */
using System.Collections.Generic;
using ProtoBuf;


/// <summary>
/// 科技树节点
/// </summary>
public class TechNode : IAbilityEffector
{
    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public string config;
        [ProtoMember(2)]
        public float currentProgress;
        [ProtoMember(3)]
        public bool isActive;
        [ProtoMember(4)]
        public SocietyAbilityHandler.Data societyAbilityHandler;
        [ProtoMember(5)]
        public int weight;
    }

    public Society holder;
    public Config_TechNode config;
    public List<TechNode> inNodes = new List<TechNode>();
    public List<TechNode> outNodes = new List<TechNode>();
    public float currentProgress;
    public bool isActive;
    public SocietyAbilityHandler societyAbilityHandler;
    public int weight;


    public TechNode(Society _holder)
    {
        holder = _holder;
        // Starting weight comes from the level config; Deserialize replaces it with the saved
        // value.
        weight = Config_Level.I.initialTechNodeWeight;
    }

    public void Init()
    {
        societyAbilityHandler = new SocietyAbilityHandler(holder, this, config.societyAbilities);
    }

    public void Active(bool _isDeserialize = false)
    {
        // Activation happens at most once; the flag is passed to the handler's Setup, and the log
        // entry with the node's display name is written only for a live activation.
        if (!isActive)
        {
            isActive = true;
            societyAbilityHandler.Setup(_isDeserialize);
            if (!_isDeserialize)
            {
                var logText = Config_LocalizedText.I.logActiveTechNode.Text;
                logText.AddSubText("0", config.DisplayName);
                holder.LogEvent(logText);
            }
        }
    }

    LocalizeText IAbilityEffector.GetDisplayName(bool _withDetail)
    {
        return config.DisplayName;
    }

    LocalizeText IAbilityEffector.GetLogName()
    {
        return config.DisplayName;
    }

    string IAbilityEffector.GetKey()
    {
        return config.name;
    }

    public Data Serialize()
    {
        Data _data = new Data();
        _data.config = config.Serialize();
        _data.currentProgress = currentProgress;
        _data.isActive = isActive;
        // Null-conditional, so a node whose Init never ran saves no handler data.
        _data.societyAbilityHandler = societyAbilityHandler?.Serialize();
        _data.weight = weight;
        return _data;
    }

    public void Deserialize(Data data)
    {
        config = data.config.Deserialize<Config_TechNode>();
        Init();
        currentProgress = data.currentProgress;
        if(data.isActive)
        {
            Active(true);
        }
        // Runs after Active(true), so the saved handler state is applied after Setup has run.
        societyAbilityHandler?.Deserialize(data.societyAbilityHandler);
        weight = data.weight;
    }
}
