using UnityEngine;

/// <summary>
/// Posts to the platform leaderboard through Social, when the player is signed in to it.
/// </summary>
public static class PlayServiceConnect
{
    /// <summary>
    /// A literal placeholder, like the achievement ids in GameAchievements.
    /// </summary>
    private const string BUSINESS_LEADERBOARD_ID = "LEADERBOARD_BUSINESS_COMPLETED_ID";

    public static void PostScore(long score)
    {
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(score, BUSINESS_LEADERBOARD_ID, (bool success) => { });
        }
    }
}
