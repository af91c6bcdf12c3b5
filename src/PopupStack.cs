using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens popups from their templates on top of each other and closes them. An opened popup is a copy
/// of its template and is destroyed when closed. The blocker is kept apart from the stack.
/// </summary>
public class PopupStack : MonoBehaviour
{
    public GameObject saveMePopup;
    public GameObject gameEndPopup;
    public GameObject pausePopup;
    public GameObject errorPopup;
    public GameObject quitPopup;
    public GameObject rateUsPopup;
    public GameObject shopPopup;
    public GameObject confirmPopup;
    public GameObject blockerPopup;

    /// <summary>
    /// Where opened popups are put; this object when not set.
    /// </summary>
    public Transform popupParent;

    /// <summary>
    /// Whether the game-end popup may show an ad.
    /// </summary>
    public bool allowTriggerAds;

    private static PopupStack _instance;

    private readonly List<Popup> popups = new List<Popup>();
    private GameObject blocker;

    public static PopupStack Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// The top popup, or null when none is open.
    /// </summary>
    public static GameObject CurrentPopup
    {
        get
        {
            if (_instance == null || _instance.popups.Count == 0)
            {
                return null;
            }

            return _instance.popups[_instance.popups.Count - 1].gameObject;
        }
    }

    public static bool popupsOpen
    {
        get { return CurrentPopup != null; }
    }

    private void Awake()
    {
        _instance = this;
    }

    public void OpenSaveMe()
    {
        Open(saveMePopup);
    }

    /// <summary>
    /// The game-end popup replaces whatever is open.
    /// </summary>
    public void OpenGameEnd()
    {
        CloseAllPopup();
        Open(gameEndPopup);
    }

    public void OpenPausePopup()
    {
        Open(pausePopup);
    }

    public void OpenErrorPopup(string text)
    {
        ((ErrorPopup)Open(errorPopup)).SetLabel(text);
    }

    public void ShowError(string text)
    {
        OpenErrorPopup(text);
    }

    public void OpenShopPopup(bool withEffect)
    {
        Open(shopPopup, withEffect);
    }

    public void ShowApplicationQuitPopup()
    {
        Open(quitPopup);
    }

    /// <summary>
    /// The text is shown as it is, not looked up in Localization.
    /// </summary>
    public void ShowMessage(string text)
    {
        ConfirmPopup popup = (ConfirmPopup)Open(confirmPopup);
        popup.LocalizeTexts = false;
        popup.title = string.Empty;
        popup.text = text;
    }

    /// <summary>
    /// The caller sets the two choices (rate, not now).
    /// </summary>
    public RateUsPopup OpenRateUsPopup()
    {
        return (RateUsPopup)Open(rateUsPopup);
    }

    public void ShowBlocker()
    {
        if (blocker == null)
        {
            blocker = Copy(blockerPopup);
            blocker.SetActive(true);
        }
    }

    public void HideBlocker()
    {
        if (blocker != null)
        {
            Destroy(blocker);
            blocker = null;
        }
    }

    public void ClosePopup()
    {
        if (popups.Count > 0)
        {
            ClosePopup(popups[popups.Count - 1]);
        }
    }

    public void CloseAllPopup()
    {
        while (popups.Count > 0)
        {
            ClosePopup();
        }
    }

    public void ClosePopup(Popup popup)
    {
        if (popups.Remove(popup))
        {
            Destroy(popup.gameObject);
        }
    }

    private Popup Open(GameObject template, bool withEffect = true)
    {
        Popup popup = Copy(template).GetComponent<Popup>();
        popup.allowAnimation = withEffect;
        popups.Add(popup);
        // Awake and OnEnable of the copy run here, with allowAnimation already set.
        popup.gameObject.SetActive(true);
        return popup;
    }

    /// <summary>
    /// An inactive copy of the template under the popup parent.
    /// </summary>
    private GameObject Copy(GameObject template)
    {
        bool templateActive = template.activeSelf;
        template.SetActive(false);
        GameObject copy = (GameObject)Instantiate(template);
        template.SetActive(templateActive);

        copy.transform.parent = popupParent != null ? popupParent : transform;
        return copy;
    }
}
