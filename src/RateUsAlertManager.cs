using UnityEngine;

/// <summary>
/// Asks for a store rating after enough games, at most every rateUsGap games, never again once the
/// player went to the store; created on first use.
/// </summary>
public class RateUsAlertManager : MonoBehaviour
{
    private const string KEY_RATED = "RateUsRated";
    private const string KEY_ASKED_AT_GAME = "RateUsAskedAtGame";

    private static RateUsAlertManager _instance;

    public static RateUsAlertManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("RateUsAlertManager");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<RateUsAlertManager>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Opens the rate-us popup and returns true when it is time to ask: rateUsAfterGames games played
    /// (rateUsAfterRecord after a new record) and rateUsGap games since the last ask. Either choice
    /// ends the game.
    /// </summary>
    public bool CheckRateUs(bool newRecord, GameController.GameMode mode)
    {
        if (PlayerPrefs.GetInt(KEY_RATED, 0) == 1)
        {
            return false;
        }

        GameSettings settings = GameSettings.Instance;
        int games = GameController.Instance.GameGount;

        if (games < (newRecord ? settings.rateUsAfterRecord : settings.rateUsAfterGames))
        {
            return false;
        }

        if (PlayerPrefs.HasKey(KEY_ASKED_AT_GAME) && games - PlayerPrefs.GetInt(KEY_ASKED_AT_GAME) < settings.rateUsGap)
        {
            return false;
        }

        PlayerPrefs.SetInt(KEY_ASKED_AT_GAME, games);
        PlayerPrefs.Save();

        RateUsPopup popup = PopupStack.Instance.OpenRateUsPopup();
        popup.onChoice1 = () =>
        {
            GoToStore();
            EndGame(popup);
        };
        popup.onChoice2 = () => EndGame(popup);

        return true;
    }

    /// <summary>
    /// Opens the game's store page; the player is not asked again.
    /// </summary>
    public void GoToStore()
    {
        PlayerPrefs.SetInt(KEY_RATED, 1);
        PlayerPrefs.Save();

        Application.OpenURL(GameSettings.Instance.shareAndroidUrl);
    }

    private void EndGame(RateUsPopup popup)
    {
        popup.SM_ClosePopup();
        GameController.Instance.GameOver();
    }
}
