using System;

public static class TimeUtils
{
    /// <summary>
    /// Seconds since 1970-01-01 UTC.
    /// </summary>
    public static int GetTimeStamp()
    {
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
