/*
 * Shows error text given through SetLabel and plays the Enter animation on enable when animation
 * is allowed.
 */
using UnityEngine;

public class ErrorPopup : Popup {

    public UILabel label;
    public Animator animatorPopup;

    public void SetLabel(string text)
    {
        label.text = text;
    }

    void OnEnable()
    {
        if (allowAnimation && animatorPopup != null)
        {
            animatorPopup.Play("Enter");
        }
    }
}
