/*
 * Fills in the end-of-game popup from GameController in Start: the last and best scores, with the
 * new-record part shown instead of the score part when the best was reached. An ad is shown either
 * when the popup is enabled or when the player leaves, chosen by AdsSkip, and both cases also
 * require PopupStack's allowTriggerAds. The handlers restart the game, return to the main menu,
 * open the shop, or share the best score with a mode-specific message and analytics event.
 */
using UnityEngine;

public class GameEndPopup : Popup {

    public GameObject scorePart;
    public UILabel score;
    public UILabel bestScore;

    public GameObject newRecord;
    public UILabel newRecordLbl;

    public AnaliticsEventTrigger shareEndlessEvent;
    public AnaliticsEventTrigger shareTimedEvent;

    public AdvertisementTrigger advertismentTrigger;
    public Animator animationPopup;

    void Start ()
    {
        int lastScore = GameController.Instance.Score;
        int curBestScore = GameController.Instance.BestScore;
        bool bestScoreReached = GameController.Instance.BestScoreReached;

        // Exactly one of scorePart and newRecord ends up active.
        scorePart.SetActive(!bestScoreReached);
        newRecord.SetActive(bestScoreReached);

        bestScore.text = curBestScore.ToString();
        score.text = Localization.Get("lbl_score") + ": " + lastScore.ToString();

        newRecordLbl.text = lastScore.ToString();
    }

    void OnEnable()
    {
        // With AdsSkip false the ad shows here. With it true it shows in OnLeaveGame instead, so
        // while AdsSkip is unchanged a game end shows at most one of the two.
        if (!GameController.Instance.AdsSkip && PopupStack.Instance.allowTriggerAds)
        {
            advertismentTrigger.ShowAd();
        }

        if (allowAnimation && animationPopup != null)
        {
            animationPopup.Play("Enter");
        }
    }

    public void OnLeaveGame()
    {
        if (GameController.Instance.AdsSkip && PopupStack.Instance.allowTriggerAds)
        {
            advertismentTrigger.ShowAd();
        }

        SM_ClosePopup();
        MainViewManager.Instance.OnMainMenu();
    }

    public void OnRestartGame()
    {
        SM_ClosePopup();
        GameController.Instance.Restart();
    }

    public void OnShareGame()
    {
        string message = "";

        // Any mode other than Endless gets the timed message. Both pass the best score, not the
        // last score, as the format argument.
        if (GameController.Instance.GetGameMode() == GameController.GameMode.Endless)
            message = string.Format(Localization.Get("lbl_share_message_endless"), GameController.Instance.BestScore);
        else
            message = string.Format(Localization.Get("lbl_share_message_timed"), GameController.Instance.BestScore);

		SendAnaliticsEvent();
        ShareController.Instance.ShareBestScore(Localization.Get("lbl_share_title"), message);
    }

	private void SendAnaliticsEvent()
    {
        // Modes other than Endless and Timed send no event.
        if (GameController.Instance.GetGameMode() == GameController.GameMode.Endless)
        {
            if (shareEndlessEvent != null)
                shareEndlessEvent.TriggerEvent();
        }
        else if (GameController.Instance.GetGameMode() == GameController.GameMode.Timed)
        {
            if (shareTimedEvent != null)
                shareTimedEvent.TriggerEvent();
        }
    }

    public void OnOpenShopPopup()
    {
        PopupStack.Instance.OpenShopPopup(true);
    }
}
