public enum AchievementParameters
{
    LinesBurned,
}
