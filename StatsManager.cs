/*
 * Reads and updates Steam user stats. Start registers a callback and requests the current stats.
 * Once Steam reports success for the local user, statsReceived lets the Add methods run; each
 * reads a stat, writes the new value and stores it with Commit. The Get methods read without that
 * check.
 */
using Steamworks;
using UnityEngine;

public class StatsManager : MonoBehaviour
{
    private bool statsReceived = false;
    protected Callback<UserStatsReceived_t> m_UserStatsReceived;

    private void Start()
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogError("Steam 未初始化！");
            return;
        }

        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

        SteamUserStats.RequestCurrentStats();
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        // The callback can report stats for other users, so only a result for the local user
        // changes the flag.
        if (pCallback.m_steamIDUser == SteamUser.GetSteamID())
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                statsReceived = true;
                Debug.Log("已获取到 Steam 统计数据。");
            }
            else
            {
                Debug.LogError("获取统计数据返回结果: " + pCallback.m_eResult);
            }
        }
    }

    public void AddInt(string key, int amount)
    {
        if (!statsReceived)
            return;

        // If the key is not a known int stat, GetStat returns false and nothing is written.
        if (SteamUserStats.GetStat(key, out int value))
        {
            Debug.Log(value);
            SteamUserStats.SetStat(key, value + amount);
            Commit();
        }

    }

    public void AddFloat(string key, float amount)
    {
        if (!statsReceived)
            return;

        if (SteamUserStats.GetStat(key, out float value))
        {
            SteamUserStats.SetStat(key, value + amount);
            Commit();
        }
    }

    public void AddAvgrate(string key, float value)
    {
        if (!statsReceived)
            return;

        // Passes the value with a session length of 1, so each call adds one sample to the rate.
        SteamUserStats.UpdateAvgRateStat(key, value, 1);

        Commit();
    }

    public int GetInt(string key)
    {
        SteamUserStats.GetStat(key, out int value);
        return value;
    }

    public float GetFloat(string key)
    {
        SteamUserStats.GetStat(key, out float value);
        return value;
    }

    public float GetAvgrate(string key)
    {
        SteamUserStats.GetStat(key, out float value);
        return value;
    }

    public void Test(string _key, int _value)
    {
        AddInt(_key, _value);
    }

    public void Commit()
    {
        SteamUserStats.StoreStats();
    }

    private void ResetStats()
    {
        // false keeps achievements, and the new request refreshes the local copy of the stats.
        SteamUserStats.ResetAllStats(false);
        SteamUserStats.RequestCurrentStats();
    }
}
