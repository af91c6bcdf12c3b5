/*
 * Quits the application from its button handler and plays the Enter animation on enable when
 * animation is allowed.
 */
using UnityEngine;

public class QuitPopup : Popup {

    public Animator animatorPopup;

    public void OnQuitApplication()
    {
        Application.Quit();
    }

    void OnEnable()
    {
        if (allowAnimation && animatorPopup != null)
        {
            animatorPopup.Play("Enter");
        }
    }
}
