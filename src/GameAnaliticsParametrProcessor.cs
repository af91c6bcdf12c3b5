using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The current game's values sent along with analytics events.
/// </summary>
public static class GameAnaliticsParametrProcessor
{
    public static string gameMode;
    public static int score;
    public static int movesMade;
    public static int linesBurned;
    public static int saveMeUsedTimes;
    public static int bestScoreEndless;
    public static int bestScoreTimed;

    /// <summary>
    /// Whole seconds from StartGameDuration to EndGameDuration.
    /// </summary>
    public static int gameDuration;

    private static float gameStartTime;

    public static void StartGameDuration()
    {
        gameStartTime = Time.time;
        gameDuration = 0;
    }

    public static void EndGameDuration()
    {
        gameDuration = (int)(Time.time - gameStartTime);
    }

    /// <summary>
    /// The game mode is the one text value (the event's label); all others are numbers.
    /// </summary>
    public static Dictionary<string, string> GetParameters()
    {
        var parameters = new Dictionary<string, string>();

        if (!string.IsNullOrEmpty(gameMode))
        {
            parameters["gameMode"] = gameMode;
        }

        parameters["score"] = score.ToString();
        parameters["movesMade"] = movesMade.ToString();
        parameters["linesBurned"] = linesBurned.ToString();
        parameters["saveMeUsedTimes"] = saveMeUsedTimes.ToString();
        parameters["bestScoreEndless"] = bestScoreEndless.ToString();
        parameters["bestScoreTimed"] = bestScoreTimed.ToString();
        parameters["gameDuration"] = gameDuration.ToString();

        return parameters;
    }
}
