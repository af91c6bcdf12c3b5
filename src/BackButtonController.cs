/*
 * Maps the Escape key, which Unity also reports for the Android back button, to one back action:
 * close or answer the popup on top of PopupStack if one is open, otherwise act on the current
 * MainViewManager view. Popups take precedence over views, and the quit confirmation is offered
 * only when no popup is open.
 */
using UnityEngine;
using GameAnalyticsSDK;

public class BackButtonController : MonoBehaviour
{
    public GameObject exitGameObjectPopup;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackButtonPressed();
        }
    }

    private void BackButtonPressed()
    {
        if (CheckPopupOpen())
        {
            // These checks run in this order against the top popup's components, and the first
            // match wins; a popup with none of these types falls through to the generic
            // ClosePopupManual broadcast.
            if (PopupStack.CurrentPopup.GetComponent<PausePopup>() != null)
            {
                PopupStack.CurrentPopup.GetComponent<PausePopup>().OnContinueGame();
            }
            else if (PopupStack.CurrentPopup.GetComponent<GameEndPopup>() != null)
            {
                PopupStack.CurrentPopup.GetComponent<GameEndPopup>().OnLeaveGame();
            }
            else if (PopupStack.CurrentPopup.GetComponent<SaveMePopup>() != null)
            {
                PopupStack.CurrentPopup.GetComponent<SaveMePopup>().OnCancel();
            }
            else if (PopupStack.CurrentPopup.GetComponent<RateUsPopup>() != null)
            {
                PopupStack.CurrentPopup.GetComponent<RateUsPopup>().OnCancel();
            }
            else if (PopupStack.CurrentPopup.GetComponent<QuitPopup>() != null)
            {
                PopupStack.Instance.ClosePopup();
            }
            else if(PopupStack.CurrentPopup.GetComponent<ErrorPopup>() != null)
            {
                PopupStack.Instance.ClosePopup();
            }
            else if (PopupStack.CurrentPopup.GetComponent<ShopPopup>() != null)
            {
                Messenger.Broadcast("CloseShopPopup");
            }
            else
            {
                Messenger.Broadcast("ClosePopupManual");
            }
            
        }
        else if (MainViewManager.Instance.GetCurrentView() == MainViewManager.Instance.gameView)
        {
            // During a first or repeated tutorial the back key asks to quit instead of pausing,
            // and once the game has finished it does nothing at all.
            if (!GameController.Instance.TutorialPassed || GameController.Instance.TutorialRepeat)
            {
                OnApplicationQuite();
            }
            else
            {
                if (GameController.Instance.GameWasFinished)
                {
                    return;
                }
                // The timer is stopped before the pause popup opens so no game time passes while
                // the popup is shown.
                GameController.Instance.StopTimer();
                PopupStack.Instance.OpenPausePopup();
            }
        }
        else if (MainViewManager.Instance.GetCurrentView() == MainViewManager.Instance.mainMenuView)
        {
            OnApplicationQuite();
        }
        else if (MainViewManager.Instance.GetCurrentView() == MainViewManager.Instance.tutorialView)
        {
            OnApplicationQuite();
        }
        else if(MainViewManager.Instance.GetPreviuosView() != null && MainViewManager.Instance.GetPreviuosView() != MainViewManager.Instance.gameView)
        {

        }
        else
        {
            DebugHelper.LogError("Error back button");
        }
    }

    private bool CheckPopupOpen()
    {
        return PopupStack.popupsOpen;
    }

    private void OnApplicationQuite()
    {
        DebugHelper.Log("OnApplicationQuite");
        // The popup flag is checked again here so the quit popup is never stacked on top of
        // another popup.
        if (!PopupStack.popupsOpen)
        {
            PopupStack.Instance.ShowApplicationQuitPopup();
        }
    }
}
