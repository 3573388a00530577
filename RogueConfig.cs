/*
 * Holds the four node settings of a rogue run and converts them to and from a Data object whose
 * fields are strings. Serialize turns each setting into a string with that setting's own
 * Serialize. Deserialize rebuilds each setting from the matching string through the generic
 * Deserialize, using the setting's type. The two methods must stay in step field by field.
 */
using System;

[Serializable]
public struct RogueConfig
{
    public Config_NodeSetting_Duration duration;
    public Config_NodeSetting_PaganCount paganCount;
    public Config_NodeSetting_InvadeIntensity invadeIntensity;
    public Config_NodeSetting_Environment environment;

    public RogueConfig(Config_NodeSetting_Duration _duration, Config_NodeSetting_PaganCount _paganCount, Config_NodeSetting_InvadeIntensity _invadeIntensity, Config_NodeSetting_Environment _environment)
    {
        this.duration = _duration;
        this.paganCount = _paganCount;
        this.invadeIntensity = _invadeIntensity;
        this.environment = _environment;
    }

    public Data Serialize()
    {
        return new Data()
        {
            duration = duration.Serialize(),
            paganCount = paganCount.Serialize(),
            invadeIntensity = invadeIntensity.Serialize(),
            environment = environment.Serialize()
        };
    }

    public static RogueConfig Deserialize(Data _data)
    {
        // The argument order must match the constructor: duration, pagan count, invade intensity,
        // then environment.
        return new RogueConfig(_data.duration.Deserialize<Config_NodeSetting_Duration>(), _data.paganCount.Deserialize<Config_NodeSetting_PaganCount>(), _data.invadeIntensity.Deserialize<Config_NodeSetting_InvadeIntensity>(), _data.environment.Deserialize<Config_NodeSetting_Environment>());
    }

    [Serializable]
    public class Data
    {
        public string duration;
        public string paganCount;
        public string invadeIntensity;
        public string environment;
    }

}
