using System;
using UnityEngine;

/// <summary>
/// Keeps running totals of the achievement parameters and reports the progress of the achievements
/// that count them; created on first use.
/// </summary>
public class AchievementsManager : MonoBehaviour
{
    private class Achievement
    {
        public readonly string id;
        public readonly AchievementParameters parameter;
        public readonly int target;

        public Achievement(string id, AchievementParameters parameter, int target)
        {
            this.id = id;
            this.parameter = parameter;
            this.target = target;
        }
    }

    private static readonly Achievement[] achievements =
    {
        new Achievement("achievement_burn_10_lines", AchievementParameters.LinesBurned, 10),
        new Achievement("achievement_burn_100_lines", AchievementParameters.LinesBurned, 100),
        new Achievement("achievement_burn_1000_lines", AchievementParameters.LinesBurned, 1000),
    };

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
    /// of each achievement of that parameter.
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

        foreach (Achievement achievement in achievements)
        {
            // An achievement already complete before this increment is not reported again.
            if (achievement.parameter == parameter && total - amount < achievement.target)
            {
                string id = achievement.id;
                Social.ReportProgress(id, Math.Min(100.0, total * 100.0 / achievement.target), success =>
                {
                    if (!success)
                    {
                        DebugHelper.LogWarning("ReportProgress failed: " + id);
                    }
                });
            }
        }
    }
}
