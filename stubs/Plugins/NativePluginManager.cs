// Stand-in for NativePluginManager (a native share-sheet plugin): no share sheet; the share intent is
// printed "[share] ...".
using System.Collections.Generic;
using UnityEngine;

public static class NativePluginManager
{
    public static void ShowShareDialog(string title, string text, string url, string imagePath, Dictionary<string, string> extras)
    {
        string subject;
        string message;
        if (extras != null && string.IsNullOrEmpty(title) && extras.TryGetValue("android.intent.extra.SUBJECT", out subject))
        {
            title = subject;
        }
        if (extras != null && string.IsNullOrEmpty(text) && extras.TryGetValue("android.intent.extra.TEXT", out message))
        {
            text = message;
        }
        StandIn.Print("share", title + ": " + text + " | url " + url);
    }
}
