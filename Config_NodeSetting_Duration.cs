/*
 * Holds per-stage faith targets and pagan faith goals for one run length, with helpers that turn a
 * stage index into a per-stage or cumulative target. Regular faith sums the faithRequests list.
 * Pagan faith splits a modified total into one stage in rogue levels and three otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/NodeSetting_Duration")]
public class Config_NodeSetting_Duration : Config_Detail
{
    public List<int> faithRequests;
    public ValueModifier rogueFaithCoinValueModifier;
    public List<Config_NodeSetting_MapSize> mapSizes;

    public int paganFaithRequest = 100;
    public int paganMaxDay = 30;
    
    public int GetFaithInIndex(int _index)
    {
        // An index past the end counts as 0, so GetTotalFaith stops growing at the sum of the
        // list.
        if (_index >= faithRequests.Count)
            return 0;
        return faithRequests[_index];
    }

    public int GetTotalFaith(int _index)
    {
        int faith = 0;
        for (int i = 0; i <= _index; i++)
        {
            faith += GetFaithInIndex(i);
        }
        return faith;
    }

    public int TotalFaith => GetTotalFaith(faithRequests.Count - 1);
    
    public int TotalPaganFaith => Level.I.supplyControl.paganismFaithPointFailRequest.Modify(paganFaithRequest);

    public int PaganFaithStageCount
    {
        get
        {
            if (Level.I.IsRogue)
                return 1;
            else
                return 3;
        }
    }
    public int GetTotalPaganFaith(int _index)
    {
        // Example: total 100 over 3 stages gives cumulative targets 33, 67 and 100 for indexes 0,
        // 1 and 2.
        return Mathf.RoundToInt((float)TotalPaganFaith / PaganFaithStageCount * (_index + 1));
    }
    
    /// <summary>
    /// Integer division at each step, with at least 1 day: 100 over 30 days is 3 per day, which
    /// becomes 0 if hourToDay were 24.
    /// </summary>
    public int PaganFaithPointEachHour => paganFaithRequest / Mathf.Max(1, paganMaxDay) / Config_Level.I.hourToDay;

    public int GetPaganFaithInIndex(int _index)
    {
        // For index 0 this subtracts GetTotalPaganFaith(-1), which is 0; with the targets 33, 67
        // and 100 the stages get 33, 34 and 33.
        return GetTotalPaganFaith(_index) - GetTotalPaganFaith(_index - 1);
    }
}
