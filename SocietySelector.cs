/*
 * Selection criteria for societies: flags, required and excluded faith, and two lists of society
 * states.
 */
using System;
using System.Collections.Generic;
[Serializable]
public class SocietySelector
{
    [UnityEngine.Header("要求")]
    public SocietyFlag societyFlag;
    [ConfigEnum]
    public Config_Faith faith;
    [ConfigEnum]
    public Config_Faith notFaith;
    [ConfigEnum]
    public List<Config_SocietyState> societyStateOr;
    [ConfigEnum]
    public List<Config_SocietyState> notSocietyStateAnd;
}
