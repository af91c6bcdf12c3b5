using UnityEngine;

/// <summary>
/// Reports best scores to the leaderboard of the mode played and shows the leaderboards; created on
/// first use.
/// </summary>
public class LeaderBoardsManager : MonoBehaviour
{
    public const string LEADERBOARD_ENDLESS = "leaderboard_endless";
    public const string LEADERBOARD_TIMED = "leaderboard_timed";

    private static LeaderBoardsManager _instance;

    public static LeaderBoardsManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("LeaderBoardsManager");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<LeaderBoardsManager>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Only when signed in, and only for Endless and Timed.
    /// </summary>
    public void ReportScore(int score)
    {
        if (!SocialManager.Autentificate)
        {
            return;
        }

        string leaderboard = null;
        GameController.GameMode mode = GameController.Instance.GetGameMode();
        if (mode == GameController.GameMode.Endless)
        {
            leaderboard = LEADERBOARD_ENDLESS;
        }
        else if (mode == GameController.GameMode.Timed)
        {
            leaderboard = LEADERBOARD_TIMED;
        }

        if (leaderboard == null)
        {
            return;
        }

        Social.ReportScore(score, leaderboard, success =>
        {
            if (!success)
            {
                DebugHelper.LogWarning("ReportScore failed: " + leaderboard);
            }
        });
    }

    public void OnShowLeaderBoard()
    {
        Social.ShowLeaderboardUI();
    }
}
