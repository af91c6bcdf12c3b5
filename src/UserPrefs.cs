using UnityEngine;

/// <summary>
/// Keeps the player's data in PlayerPrefs: the protected values of the GameController (loaded in
/// Awake, written whenever protectedDataChanged is set) and one stored game per mode.
/// </summary>
public class UserPrefs : MonoBehaviour
{
    private const string KEY_TUTORIAL_PASSED = "TutorialPassed";
    private const string KEY_ADS_REMOVED = "AdsRemoved";
    private const string KEY_BEST_ENDLESS = "BestEndlessScore";
    private const string KEY_BEST_TIMED = "BestTimedScore";
    private const string KEY_STORED_GAME = "StoredGame";

    /// <summary>
    /// Set by GameController when a protected value changes; the next Update saves them.
    /// </summary>
    public static bool protectedDataChanged;

    private GameController gameController;

    private void Awake()
    {
        gameController = GameController.Instance;

        gameController.TutorialPassed = PlayerPrefs.GetInt(KEY_TUTORIAL_PASSED, 0) == 1;
        gameController.AdsRemoved = PlayerPrefs.GetInt(KEY_ADS_REMOVED, 0) == 1;
        gameController.BestEndlessScore = PlayerPrefs.GetInt(KEY_BEST_ENDLESS, 0);
        gameController.BestTimedScore = PlayerPrefs.GetInt(KEY_BEST_TIMED, 0);

        // What was just loaded needs no saving.
        protectedDataChanged = false;
    }

    private void Update()
    {
        if (protectedDataChanged)
        {
            protectedDataChanged = false;

            PlayerPrefs.SetInt(KEY_TUTORIAL_PASSED, gameController.TutorialPassed ? 1 : 0);
            PlayerPrefs.SetInt(KEY_ADS_REMOVED, gameController.AdsRemoved ? 1 : 0);
            PlayerPrefs.SetInt(KEY_BEST_ENDLESS, gameController.BestEndlessScore);
            PlayerPrefs.SetInt(KEY_BEST_TIMED, gameController.BestTimedScore);
            PlayerPrefs.Save();
        }
    }

    public static void StoreGame(GameController.GameMode mode, StoredGameData data)
    {
        PlayerPrefs.SetString(StoredGameKey(mode), MiniJSON.jsonEncode(data));
        PlayerPrefs.Save();
    }

    public static bool HasStoredGame(GameController.GameMode mode)
    {
        return PlayerPrefs.HasKey(StoredGameKey(mode));
    }

    public static StoredGameData GetStoredGame(GameController.GameMode mode)
    {
        return MiniJsonExtensions.toObject<StoredGameData>(PlayerPrefs.GetString(StoredGameKey(mode)));
    }

    public static void ClearStoredGame(GameController.GameMode mode)
    {
        PlayerPrefs.DeleteKey(StoredGameKey(mode));
        PlayerPrefs.Save();
    }

    private static string StoredGameKey(GameController.GameMode mode)
    {
        return KEY_STORED_GAME + mode;
    }
}
