/*
 * Unlocks and resets Steam achievements through SteamUserStats, and does nothing when the Steam
 * layer reports it is not initialized. Each change is followed by StoreStats so that it is sent to
 * Steam.
 */
using Steamworks;
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    public void UnlockAchievement(string achievementID)
    {
        if (!SteamManager.Initialized)
        {
            Debug.LogWarning("Steam 未初始化，无法解锁成就: " + achievementID);
            return;
        }

        // The current state is read first, so an achievement that is already unlocked is not set
        // again, stored again or logged.
        bool achievementUnlocked = false;
        SteamUserStats.GetAchievement(achievementID, out achievementUnlocked);

        if (!achievementUnlocked)
        {
            SteamUserStats.SetAchievement(achievementID);
            SteamUserStats.StoreStats();

            Debug.Log("成就已解锁: " + achievementID);
        }
    }

    public void ResetAllAchievements()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        // Passing true clears achievements as well as stats, and StoreStats then sends the reset.
        SteamUserStats.ResetAllStats(true);

        SteamUserStats.StoreStats();

        Debug.Log("所有成就已重置");
    }
}
