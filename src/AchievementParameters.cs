/// <summary>
/// An enum with one member, LinesBurned, whose underlying value is 0.
/// </summary>
public enum AchievementParameters
{
    LinesBurned,
}
