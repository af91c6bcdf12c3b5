using System;
using UnityEngine;

/// <summary>
/// Keeps running totals of the achievement parameters and reports the progress of the achievement
/// that counts them; created on first use.
/// </summary>
public class AchievementsManager : MonoBehaviour
{
    private const string ACHIEVEMENT_LINES_BURNED = "achievement_burn_10_lines";
    private const int LINES_BURNED_TARGET = 10;

    private static AchievementsManager _instance;

    public static AchievementsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("AchievementsManager");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<AchievementsManager>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Adds amount to the parameter's saved total and, when signed in, reports the progress (percent)
    /// of its achievement.
    /// </summary>
    public void IncrementParameterValue(AchievementParameters parameter, int amount)
    {
        string key = "Achievement" + parameter;
        int total = PlayerPrefs.GetInt(key, 0) + amount;
        PlayerPrefs.SetInt(key, total);
        PlayerPrefs.Save();

        if (!SocialManager.Autentificate)
        {
            return;
        }

        // LinesBurned is the only parameter, and its achievement the only one.
        Social.ReportProgress(ACHIEVEMENT_LINES_BURNED, Math.Min(100.0, total * 100.0 / LINES_BURNED_TARGET), success =>
        {
            if (!success)
            {
                DebugHelper.LogWarning("ReportProgress failed: " + ACHIEVEMENT_LINES_BURNED);
            }
        });
    }
}
