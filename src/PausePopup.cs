/*
 * Shows the best score in the pause popup, with handlers that close the popup and then resume,
 * restart or leave the game, buy the no-ads item, or open the shop. Each time the popup is enabled
 * it registers for the "ClosePopupManual" message and closes itself when that message arrives.
 */
using UnityEngine;

public class PausePopup : Popup {

    public UILabel bestScore;
    public Animator animatorPopup;

    void Start()
    {
        bestScore.text = GameController.Instance.BestScore.ToString();
    }
    
    void OnEnable()
    {
        Messenger.AddListener("ClosePopupManual", ClosePopup);

        if (allowAnimation && animatorPopup != null)
        {
            animatorPopup.Play("Enter");
        }
    }

    void ClosePopup()
    {
        SM_ClosePopup();
    }

    public void OnContinueGame()
    {
        // After closing, resuming restarts the game timer and asks GameController to check for
        // lines to burn.
        SM_ClosePopup();
        GameController.Instance.StartTimer();
        GameController.Instance.CheckCanBurnLine();
    }

    public void OnRestartGame()
    {
        SM_ClosePopup();
        GameController.Instance.Restart();
    }

    public void OnLeaveGame()
    {
        // Leaving is ignored while GameController disallows tile clicks, so the popup stays open.
        if(!GameController.Instance.IsTileClickAllowed())
            return;

        SM_ClosePopup();

        GameController.Instance.OnPauseGameExit();
        MainViewManager.Instance.OnMainMenu();
    }

    public void OnPurchaseNoAds()
    {
        // With no network an error popup opens instead of starting the purchase.
        if (Application.internetReachability == NetworkReachability.NotReachable)
            PopupStack.Instance.OpenErrorPopup(Localization.Get("const_error_noAccess"));
        else
            ShopManager.Instance.Purchase("no_ads");
    }

    public void OnOpenShopPopup()
    {
        PopupStack.Instance.OpenShopPopup(true);
    }
}
