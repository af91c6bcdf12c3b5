/*
 * Drives a confirmation popup with a title, a body text, yes and cancel buttons and an optional
 * countdown. The string properties take localization keys, or literal text when LocalizeTexts is
 * off, and translate at the moment they are assigned, so LocalizeTexts must be set before them.
 * Setting Lifetime starts the countdown. Update measures it in real time, so Time.timeScale does
 * not affect it, and draws it as mm:ss, whole seconds or a fill fraction. At zero the popup closes
 * through the timeout or cancel callback. The button handlers differ only in whether the popup
 * closes before the callback, after it or not at all.
 */
using UnityEngine;
using System;

public class ConfirmPopup : Popup {

    public UILabel lblTitle;
    public UILabel lblText;

    public UILabel timer;
    public UISprite timerSprite;
    public string timerText;

    public GameObject buttonCancelIcon;
    public GameObject buttonCancelText;

    public GameObject buttonYesIcon;
    public GameObject buttonYesText;

    public TimerType timerType = TimerType.Digital;

    /// <summary>
    /// prevTime is the real-time reference of the last tick; maxLifetime keeps the starting
    /// duration as the denominator of the fill fraction.
    /// </summary>
    float prevTime;
    float lifetime;
    float maxLifetime;
    bool _localizeTexts = true;

    public float Lifetime
    {
        get
        {
            return lifetime;
        }

        set
        {
            // Assigning resets both the remaining and the full duration and restarts the reference
            // time, so a running countdown can be restarted.
            lifetime = value;
            maxLifetime = lifetime;
            prevTime = Time.realtimeSinceStartup;
        }
    }

    public string txtYes
    {
        get
        {
            return buttonYesText != null ? buttonYesText.GetComponentInChildren<UILabel>().text : null;
        }
        set
        {
            // A null or empty value shows the icon variant of the button and hides the text
            // variant.
            if (string.IsNullOrEmpty(value))
            {
                if (buttonYesIcon != null) buttonYesIcon.SetActive(true);
                if (buttonYesText != null) buttonYesText.SetActive(false);
            }
            else
            {
                if (buttonYesIcon != null) buttonYesIcon.SetActive(false);

                if (buttonYesText != null)
                {
                    // The object is activated before the label lookup, because
                    // GetComponentInChildren without arguments skips inactive objects.
                    buttonYesText.SetActive(true);
                    if (_localizeTexts)
                        buttonYesText.GetComponentInChildren<UILabel>().text = Localization.Get(value);
                    else
                        buttonYesText.GetComponentInChildren<UILabel>().text = value;
                }
            }
        }
    }

    public string txtCancel
    {
        get
        {
            return buttonCancelText != null ? buttonCancelText.GetComponentInChildren<UILabel>().text : null;
        }
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                if (buttonCancelIcon != null) buttonCancelIcon.SetActive(true);
                if (buttonCancelText != null)  buttonCancelText.SetActive(false);
            }
            else
            {
                if (buttonCancelIcon != null) buttonCancelIcon.SetActive(false);

                if (buttonCancelText != null)
                {
                    buttonCancelText.SetActive(true);
                    if (_localizeTexts)
                        buttonCancelText.GetComponentInChildren<UILabel>().text = Localization.Get(value);
                    else
                        buttonCancelText.GetComponentInChildren<UILabel>().text = value;
                }
            }
        }
    }

    public string title
    {
        get
        {
            return lblTitle != null ? lblTitle.text : null;
        }
        set
        {
            if (lblTitle != null)
            {
                // An empty value only disables the label and keeps its old text, so the getter
                // still returns that text.
                if (string.IsNullOrEmpty(value))
                {
                    lblTitle.enabled = false;
                }
                else
                {
                    lblTitle.enabled = true;
                    if (_localizeTexts)
                        lblTitle.text = Localization.Get(value);
                    else
                        lblTitle.text = value;
                }
            }
        }
    }

    public string text
    {
        get
        {
            return lblText != null ? lblText.text : null;
        }
        set
        {
            if (lblText != null)
            {
                if (string.IsNullOrEmpty(value))
                {
                    lblText.enabled = false;
                }
                else
                {
                    lblText.enabled = true;
                    if (_localizeTexts)
                        lblText.text = Localization.Get(value);
                    else
                        lblText.text = value;
                }
            }
        }
    }

    public bool LocalizeTexts
    {
        get
        {
            return _localizeTexts;
        }

        set
        {
            _localizeTexts = value;
        }
    }

    void Awake()
    {
        // Clearing both button texts on wake-up starts the popup with icon buttons until a caller
        // assigns text.
        txtYes = null;
        txtCancel = null;
    }

    void Start ()
    {
        // Resets the reference so that time passing between setting Lifetime and the first frame
        // is not counted.
        prevTime = Time.realtimeSinceStartup;
    }

    void Update ()
    {
        // Zero means there is no countdown. Once the clamp below brings the value to exactly zero,
        // later frames stop here, so the timeout fires only once.
        if(lifetime == 0) return;

        lifetime -= Time.realtimeSinceStartup - prevTime;
        // Clamping keeps the value from going negative: with 0.3 s left and a 0.5 s frame the
        // result is 0, not -0.2.
        lifetime = Mathf.Clamp(lifetime, 0, int.MaxValue);

        // Digital mode: 75 s left gives a TimeSpan of 1 min 15 s and "01:15". Hours are not shown,
        // because TimeSpan.Minutes excludes them.
        if (timerType == TimerType.Digital && timer != null)
        {
            TimeSpan timeLeft = TimeSpan.FromSeconds(lifetime);
            string timeLeftText = string.Format("{0:D2}:{1:D2}", timeLeft.Minutes, timeLeft.Seconds);

            if (!string.IsNullOrEmpty(timerText))
                timer.text = string.Format(timerText, timeLeftText);
            else
                timer.text = timeLeftText;
        }
        else if (timerType == TimerType.Seconds && timer != null)
        {
            // Seconds mode truncates, so 7.8 s left shows "07".
            string timeLeftText = string.Format("{0:D2}", (int)lifetime);

            if (!string.IsNullOrEmpty(timerText))
                timer.text = string.Format(timerText, timeLeftText);
            else
                timer.text = timeLeftText;

            // The fill is the remaining fraction; for example, 15 of 60 s gives 0.25.
            if (timerSprite != null)
                timerSprite.GetComponent<UISprite>().fillAmount = lifetime / maxLifetime;
        }
        else if (timerSprite != null)
        {
            timerSprite.GetComponent<UISprite>().fillAmount = lifetime / maxLifetime;
        }

        if(lifetime <= 0)
        {
            // Either way the popup closes; with neither callback set it stays open at zero.
            if (onTimeOut != null)
                OnTimeOut();
            else if (onCancel != null)
                SM_OnCancel();
            
            return;
        }

        // prevTime is updated only on frames that keep counting, so the next subtraction covers
        // just one frame's duration.
        prevTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// The popup closes before onTimeOut is invoked, so the callback runs with the popup already
    /// closed.
    /// </summary>
    void OnTimeOut()
    {
        PopupStack.Instance.ClosePopup();
        onTimeOut();
    }

    public void SM_OnYes()
    {
        PopupStack.Instance.ClosePopup();

        if (onChoice1 != null)
            onChoice1();
    }

    /// <summary>
    /// The callback is invoked first and the popup closes after it, so the callback runs while this
    /// popup is still open.
    /// </summary>
    void SM_OnYesCloseAfterCallback()
    {
        if (onChoice1 != null)
            onChoice1();
        
        PopupStack.Instance.ClosePopup();
    }

    /// <summary>
    /// The popup is left open; closing is up to the callback or another handler.
    /// </summary>
    public void SM_OnYesWithoutClose()
    {
        if (onChoice1 != null)
            onChoice1();
    }

    public void SM_OnCancel()
    {
        PopupStack.Instance.ClosePopup();

        if (onCancel != null)
            onCancel();
    }

    void SM_OnCancelCloseAfterCallback()
    {
        if (onCancel != null)
            onCancel();

        PopupStack.Instance.ClosePopup();
    }
}
