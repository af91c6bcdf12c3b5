using System;
using UnityEngine;

public class DebugHelper : MonoBehaviour
{
    public static void LogError(string error)
    {
#if UNITY_EDITOR || LIVE_WIDGET
        Debug.LogError(error);
#endif
    }

    public static void LogException(Exception ex)
    {
        Debug.LogException(ex);
    }

    public static void LogWarning(string warningMessage)
    {
#if UNITY_EDITOR || LIVE_WIDGET
        Debug.LogWarning(warningMessage);
#endif
    }

    public static void Log(string logMessage)
    {
#if UNITY_EDITOR || LIVE_WIDGET
        Debug.Log(logMessage);
#endif
    }
}
