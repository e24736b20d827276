/*
 * Keeps a local set of unlocked achievements, which fills from two paths. After a successful
 * sign-in, LoadAchievements adds each completed achievement the platform reports, and each
 * successful UnlockAchievement report adds that achievement. IsAchievementUnlocked reads only this
 * set, so it returns false until one of those callbacks has run. While the local user is not
 * authenticated, score posts and unlocks are dropped with no log or callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Nordarex
{
    /// <summary>
    /// Sign-in, leaderboards and achievements through UnityEngine.Social, with the ids from
    /// SocialData. It remembers which achievements are unlocked.
    /// </summary>
    public class SocialManager
    {
        /// <summary>
        /// Nothing here removes entries, so the set only grows for the life of this object.
        /// </summary>
        private HashSet<SocialData.Achievement> m_unlockedAchievements = new HashSet<SocialData.Achievement>();

        public bool IsAuthenticated { get { return Social.localUser.authenticated; } }

        public void Authenticate()
        {
            Social.localUser.Authenticate((success) => {
                DebugUtils.Log("Authentication " + (success ? "succeeded" : "failed"));

                if (success)
                {
                    LoadAchievements();
                }
            });
        }

        public void PostToLeaderboard(int score, SocialData.Leaderboard leaderboard)
        {
            if (!IsAuthenticated)
            {
                return;
            }

            Social.ReportScore(score, SocialData.ToKey(leaderboard), (success) => {
                DebugUtils.Log("Posting " + score + " to " + leaderboard + (success ? " succeeded" : " failed"));
            });
        }

        public bool IsAchievementUnlocked(SocialData.Achievement achievement)
        {
            return m_unlockedAchievements.Contains(achievement);
        }

        public void UnlockAchievement(SocialData.Achievement achievement)
        {
            if (!IsAuthenticated)
            {
                return;
            }

            // Social.ReportProgress takes progress in percent, so 100.0 reports the achievement as
            // fully done.
            Social.ReportProgress(SocialData.ToKey(achievement), 100.0, (success) => {
                DebugUtils.Log("Unlocking " + achievement + (success ? " succeeded" : " failed"));

                if (success)
                {
                    m_unlockedAchievements.Add(achievement);
                }
            });
        }

        /// <summary>
        /// The leaderboard and time scope appear only in the log line; the Social call below takes
        /// no arguments.
        /// </summary>
        public void ShowLeaderboardUI(SocialData.Leaderboard leaderboard, TimeScope timeScope)
        {
            DebugUtils.Log("Showing leaderboard " + leaderboard + " (" + timeScope + ")");
            Social.ShowLeaderboardUI();
        }

        public void ShowAchievementsUI()
        {
            Social.ShowAchievementsUI();
        }

        private void LoadAchievements()
        {
            Social.LoadAchievements((achievements) => {
                foreach (IAchievement achievement in achievements)
                {
                    SocialData.Achievement unlocked = SocialData.GetAchievementFromKey(achievement.id);
                    // Achievements that are not completed, and ids that map to
                    // SocialData.Achievement.Size, are skipped.
                    if (achievement.completed && unlocked != SocialData.Achievement.Size)
                    {
                        m_unlockedAchievements.Add(unlocked);
                    }
                }
            });
        }
    }
}
