/// <summary>
/// Name of the platform this build is for; the game is built for Android (Google Play billing,
/// Play Games, the Android share intent).
/// </summary>
public static class Platform
{
    public static string GetName()
    {
        return "Android";
    }
}
