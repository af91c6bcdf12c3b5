/*
 * Reports only Unity's reachability flag (carrier data or local network); no server is contacted.
 */
using UnityEngine;

public static class DeviceUtils
{
    public static bool IsNetworkReachable
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }
}
