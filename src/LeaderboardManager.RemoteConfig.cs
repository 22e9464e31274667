public partial class LeaderboardManager
{
    // Remote Config takes user and app attributes; the game sends none.
    public struct RCUser { }
    public struct RCApp { }
}
