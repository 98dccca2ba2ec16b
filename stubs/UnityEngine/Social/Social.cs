// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms (achievements and leaderboards).
// Plain stand-in: the local user signs in when asked; progress and scores are recorded (readable by
// tests through SocialPlatforms.Local) and called back as sent.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    /// <summary>The active social platform's entry points.</summary>
    public static class Social
    {
        /// <summary>The platform in use; a test may set a fresh Local to start signed out.</summary>
        public static ISocialPlatform Active { get; set; } = new Local();

        public static ILocalUser localUser => Active.localUser;

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>The player on this device.</summary>
    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }

    /// <summary>A social platform (Google Play Games, Game Center, ...).</summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }

        void ReportProgress(string achievementID, double progress, Action<bool> callback);

        void ReportScore(long score, string board, Action<bool> callback);

        void ShowAchievementsUI();

        void ShowLeaderboardUI();
    }

    /// <summary>
    /// The platform that runs without any service: signing in always succeeds; what is reported is
    /// kept in the static records below for tests to read (cleared only by the test).
    /// </summary>
    public class Local : ISocialPlatform
    {
        private readonly LocalUser _localUser = new LocalUser();

        /// <summary>Last progress reported per achievement id.</summary>
        public static Dictionary<string, double> ReportedProgress { get; } = new Dictionary<string, double>();

        /// <summary>Every score reported, in order, as (leaderboard id, score).</summary>
        public static List<KeyValuePair<string, long>> ReportedScores { get; } = new List<KeyValuePair<string, long>>();

        public ILocalUser localUser => _localUser;

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            ReportedProgress[achievementID] = progress;
            callback?.Invoke(true);
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            ReportedScores.Add(new KeyValuePair<string, long>(board, score));
            callback?.Invoke(true);
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("Social: achievements UI (stand-in, nothing shown)");
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("Social: leaderboard UI (stand-in, nothing shown)");
        }
    }

    /// <summary>The local player of the Local platform.</summary>
    public class LocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback?.Invoke(true);
        }
    }
}
