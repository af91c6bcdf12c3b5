using UnityEngine;

/// <summary>
/// Base of the popups PopupStack opens: the choices the opener sets and the close action.
/// </summary>
public class Popup : MonoBehaviour
{
    public Callback onChoice1;
    public Callback onChoice2;
    public Callback onCancel;
    public Callback onTimeOut;

    /// <summary>
    /// False when the popup was opened without its enter effect.
    /// </summary>
    public bool allowAnimation = true;

    /// <summary>
    /// Closes this popup; nothing happens when it is already closed.
    /// </summary>
    public void SM_ClosePopup()
    {
        // A listener a destroyed popup left in Messenger (PausePopup's "ClosePopupManual") still calls this.
        if (this == null)
        {
            return;
        }

        PopupStack.Instance.ClosePopup(this);
    }
}
