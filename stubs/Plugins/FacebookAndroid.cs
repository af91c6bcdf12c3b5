// Stand-in for Prime31.FacebookAndroid (Prime31's native Facebook plugin for Android): no Facebook SDK;
// init is printed "[facebook] ...".
using UnityEngine;

namespace Prime31
{
    public static class FacebookAndroid
    {
        public static void init(bool printKeyHash = true)
        {
            StandIn.Print("facebook", "init");
        }
    }
}
