/*
 * Shows the current and best scores in the rate-us popup and passes its two buttons to the
 * onChoice1 and onChoice2 callbacks. The popup never closes itself; that is left to the callbacks.
 */
using UnityEngine;

public class RateUsPopup : Popup {

    public UILabel score;
    public UILabel bestScore;

    public AnaliticsEventTrigger analiticsEventTrigger;

    public Animator animatorPopup;

    void Start ()
    {
        score.text = Localization.Get("lbl_score") + ": " + GameController.Instance.Score.ToString();
        bestScore.text = GameController.Instance.BestScore.ToString();
    }

    public void OnRateUs()
    {
        if (analiticsEventTrigger != null)
            analiticsEventTrigger.TriggerEvent();

        // The analytics event fires before the callback, even when no callback is set.
        if(onChoice1 != null)
            onChoice1.Invoke();
    }

    public void OnCancel()
    {
        if (onChoice2 != null)
            onChoice2.Invoke();
    }

    void OnEnable()
    {
        if (allowAnimation && animatorPopup != null)
        {
            animatorPopup.Play("Enter");
        }
    }
}
