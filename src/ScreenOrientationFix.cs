using UnityEngine;

public class ScreenOrientationFix : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Screen.orientation = ScreenOrientation.Portrait;
    }

    /// <summary>
    /// OnApplicationPause is called when the application pauses.
    /// </summary>
    /// <param name="pauseStatus">If set to <c>true</c> pause status.</param>
    void OnApplicationPause(bool pauseStatus)
    {
        // Portrait is set again on resume (pauseStatus false), not when pausing.
        if (!pauseStatus)
            Screen.orientation = ScreenOrientation.Portrait;
    }
}
