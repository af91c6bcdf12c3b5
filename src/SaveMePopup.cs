/*
 * Offers the player a save-me choice, showing the current and best scores. On start it stores the
 * current timestamp and game count in PlayerPrefs and saves them at once. Watching sends a
 * mode-specific analytics event and requests the rewarded ad. Cancelling marks AdsSkip and ends
 * the game.
 */
using UnityEngine;

public class SaveMePopup : Popup {

    public UILabel score;
    public UILabel bestScore;

    public AnaliticsEventTrigger saveMeEndlessEvent;
    public AnaliticsEventTrigger saveMeTimedEvent;

    public Animator animatorPopup;

    void Start()
    {
        PlayerPrefs.SetInt("SaveMeUsedAt", TimeUtils.GetTimeStamp());
        PlayerPrefs.SetInt("LastGamesCountSaveMe", GameController.Instance.GameGount);
        PlayerPrefs.Save();
        
        score.text = Localization.Get("lbl_score") + ": " + GameController.Instance.Score.ToString();
        bestScore.text = GameController.Instance.BestScore.ToString();
    }

    public void OnWatchAd()
    {
		SendAnaliticsEvent();
        UnityAdsController.Instance.ShowRewardableAd(UnityAdsController.Instance.revardZoneId);
    }

    public void OnCancel()
    {
        // AdsSkip is set before GameOver, so it is already in place for whatever GameOver
        // triggers. GameEndPopup reads it to show its ad on leaving instead of on opening.
        GameController.Instance.AdsSkip = true;
        GameController.Instance.GameOver();
    }

    private void SendAnaliticsEvent()
    {
        // Modes other than Endless and Timed send no event.
        if (GameController.Instance.GetGameMode() == GameController.GameMode.Endless)
        {
            if (saveMeEndlessEvent != null)
                saveMeEndlessEvent.TriggerEvent();
        }
        else if (GameController.Instance.GetGameMode() == GameController.GameMode.Timed)
        {
            if (saveMeTimedEvent != null)
                saveMeTimedEvent.TriggerEvent();
        }
    }

    void OnEnable()
    {
        if (allowAnimation && animatorPopup != null)
        {
            animatorPopup.Play("Enter");
        }
    }
}
