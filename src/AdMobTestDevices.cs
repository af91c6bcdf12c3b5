/// <summary>
/// Device ids that get AdMob test ads; none in a release build.
/// </summary>
public static class AdMobTestDevices
{
    public static readonly string[] devices = new string[0];
}
