/// <summary>
/// An enum with two members; Digital is 0 and so the default value.
/// </summary>
public enum TimerType
{
    Digital,
    Seconds,
}
