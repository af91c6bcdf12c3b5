using UnityEngine;

public class DeveloperController : MonoBehaviour
{
    /// <summary>
    /// ShowLog toggles the viewer, so the same button both opens and closes it.
    /// </summary>
    public void OnShowLog()
    {
        Logger.Instance.ShowLog();
    }

    public void OnHideLog()
    {
        Logger.Instance.HideLog();
    }
}
