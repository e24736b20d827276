// Stand-in for the sign-in, leaderboard and achievement platform behind the engine's Social API
// (not the real service): the local user signs in at once, scores and achievements are kept in
// memory for the run, and the Show calls print what is held.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public enum TimeScope { Today, Week, AllTime }

    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
        bool completed { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }
            /// <summary>
            /// Sign-in here succeeds at once and needs no platform, whereas a real platform's
            /// sign-in can fail or answer later.
            /// </summary>
            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                Console.WriteLine("[sign-in stand-in] signed in");
                callback?.Invoke(true);
            }
        }

        private class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }
            public bool completed { get { return percentCompleted >= 100.0; } }
        }

        private static LocalUser s_localUser = new LocalUser();
        private static readonly Dictionary<string, List<long>> s_scores = new Dictionary<string, List<long>>();
        private static readonly Dictionary<string, Achievement> s_achievements = new Dictionary<string, Achievement>();

        public static ILocalUser localUser { get { return s_localUser; } }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = s_localUser.authenticated;
            if (ok)
            {
                if (!s_scores.ContainsKey(board)) s_scores[board] = new List<long>();
                s_scores[board].Add(score);
            }
            callback?.Invoke(ok);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = s_localUser.authenticated;
            if (ok) s_achievements[achievementID] = new Achievement { id = achievementID, percentCompleted = progress };
            callback?.Invoke(ok);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(s_achievements.Values.Cast<IAchievement>().ToArray());
        }

        /// <summary>
        /// Prints a summary line to the console instead of opening the platform's leaderboard
        /// screen; ShowAchievementsUI does the same for achievements.
        /// </summary>
        public static void ShowLeaderboardUI()
        {
            Console.WriteLine("[leaderboards stand-in] " + (s_scores.Count == 0 ? "no scores"
                : string.Join("; ", s_scores.Select(p => p.Key + ": best " + p.Value.Max() + " of " + p.Value.Count))));
        }

        public static void ShowAchievementsUI()
        {
            Console.WriteLine("[achievements stand-in] " + (s_achievements.Count == 0 ? "none unlocked"
                : string.Join("; ", s_achievements.Values.Select(a => a.id + " " + a.percentCompleted + "%"))));
        }

        // For a fresh run: nobody signed in, nothing posted.
        public static void ResetStandIn()
        {
            s_localUser = new LocalUser();
            s_scores.Clear();
            s_achievements.Clear();
        }
    }
}
