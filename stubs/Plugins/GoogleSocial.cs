// Stand-in for the Play Games plugin (GoogleSocial, Prime31's PlayGameServices): no Play Games; sign-in
// succeeds on a later frame, scores and achievement progress are kept here, and what the UIs and the
// share dialog would show is printed "[social] ..." / "[share] ...".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GoogleSocial : ISocialPlatform, ILocalUser
{
    /// <summary>
    /// Best score per leaderboard, and progress (percent) per achievement.
    /// </summary>
    public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
    public readonly Dictionary<string, double> Progress = new Dictionary<string, double>();

    public bool authenticated { get; private set; }

    public ILocalUser localUser
    {
        get { return this; }
    }

    public void Authenticate(Action<bool> callback)
    {
        // Sign-in here always succeeds on a later frame and needs no account or network. A real
        // Play Games sign-in can fail or be cancelled, and then the callback gets false.
        PluginLoop.Later(() =>
        {
            authenticated = true;
            StandIn.Print("social", "signed in");
            if (callback != null)
            {
                callback(true);
            }
        });
    }

    public void ReportScore(long score, string board, Action<bool> callback)
    {
        if (authenticated)
        {
            long best;
            Scores[board] = Scores.TryGetValue(board, out best) ? Math.Max(best, score) : score;
        }
        StandIn.Print("social", "score " + score + " to " + board + (authenticated ? string.Empty : ": not signed in"));
        Answer(callback);
    }

    public void ReportProgress(string achievementID, double progress, Action<bool> callback)
    {
        if (authenticated)
        {
            Progress[achievementID] = progress;
        }
        StandIn.Print("social", "progress " + progress.ToString(CultureInfo.InvariantCulture) + " to " + achievementID
            + (authenticated ? string.Empty : ": not signed in"));
        Answer(callback);
    }

    public void ShowAchievementsUI()
    {
        StandIn.Print("social", "achievements: " + string.Join(", ", Progress.Select(p => p.Key + " " + p.Value.ToString(CultureInfo.InvariantCulture) + "%")));
    }

    public void ShowLeaderboardUI()
    {
        StandIn.Print("social", "leaderboards: " + string.Join(", ", Scores.Select(s => s.Key + " " + s.Value)));
    }

    private void Answer(Action<bool> callback)
    {
        bool ok = authenticated;
        if (callback != null)
        {
            PluginLoop.Later(() => callback(ok));
        }
    }
}

public static class PlayGameServices
{
    public static void showShareDialog(string prefillText, string urlToShare)
    {
        StandIn.Print("share", prefillText + " | url " + urlToShare);
    }
}
