/*
 * Maps the Leaderboard and Achievement enums to Google Play Games service id strings and back.
 * ToKey gives the id for a member, and null for Size or any other value. The reverse lookups walk
 * every enum member with Enum.GetValues and compare each member's ToKey result to the given
 * string.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Nordarex
{
    /// <summary>
    /// Centralized place for Google Play Game services ids
    /// Use these on all calls instead of retyping them
    /// </summary>
    public static class SocialData
    {
        // use these static functions right away from the enum without using the string key anywhere else
        public static string ToKey(Leaderboard data)
        {
            switch(data)
            {
            case Leaderboard.top_score:                     return "YOUR_LEADERBOARD_TOP_SCORE_ID";
            default:                                        return null;
            }
        }

        public static string ToKey(Achievement data)
        {
            switch(data)
            {
            case Achievement.i_want_to_live_longer:         return "YOUR_ACHIEVEMENT_I_WANT_TO_LIVE_LONGER_ID";
            case Achievement.thank_you:                     return "YOUR_ACHIEVEMENT_THANK_YOU_ID";
            case Achievement.you_have_done_so_much_already: return "YOUR_ACHIEVEMENT_YOU_HAVE_DONE_SO_MUCH_ALREADY_ID";
            case Achievement.i_think_i_can_let_go_now:      return "YOUR_ACHIEVEMENT_I_THINK_I_CAN_LET_GO_NOW_ID";
            case Achievement.thank_you_for_trying_so_hard:  return "YOUR_ACHIEVEMENT_THANK_YOU_FOR_TRYING_SO_HARD_ID";
            default:                                        return null;
            }
        }

        /// <summary>
        /// Returns Leaderboard.Size when nothing matches, including for a null key; Size itself is
        /// skipped because its ToKey result is null.
        /// </summary>
        public static Leaderboard GetLeaderboardFromKey(string key)
        {
            foreach(Leaderboard element in Enum.GetValues (typeof(Leaderboard)))
            {
                string elementKey = ToKey(element);
                if (elementKey != null && elementKey.Equals(key))
                    return element;
            }

            return Leaderboard.Size;
        }

        /// <summary>
        /// Runs the same search over Achievement, with Achievement.Size meaning no match.
        /// </summary>
        public static Achievement GetAchievementFromKey(string key)
        {
            foreach(Achievement element in Enum.GetValues (typeof(Achievement)))
            {
                string elementKey = ToKey(element);
                if (elementKey != null && elementKey.Equals(key))
                    return element;
            }

            return Achievement.Size;
        }

        /// <summary>
        /// Returns the enum member's name, not the id: passing the id that ToKey gives for
        /// Achievement.thank_you yields "thank_you". Leaderboards are searched first, and null
        /// means neither enum matched.
        /// </summary>
        public static string FromKey(string key)
        {
            foreach(Leaderboard element in Enum.GetValues (typeof(Leaderboard)))
            {
                string elementKey = ToKey(element);
                if (elementKey != null && elementKey.Equals(key))
                    return (element + "");
            }


            foreach(Achievement element in Enum.GetValues (typeof(Achievement)))
            {
                string elementKey = ToKey(element);
                if (elementKey != null && elementKey.Equals(key))
                    return (element + "");
            }

            return null;
        }

        /// <summary>
        /// Size is not a real entry: it equals the count of members before it, here 1, and serves
        /// as the not-found value.
        /// </summary>
        public enum Leaderboard
        {
            top_score,

            Size,
        };

        /// <summary>
        /// Size equals 5 here; a new achievement must go before it and needs a ToKey case, or the
        /// lookups will never return it.
        /// </summary>
        public enum Achievement
        {
            i_want_to_live_longer,
            thank_you,
            you_have_done_so_much_already,
            i_think_i_can_let_go_now,
            thank_you_for_trying_so_hard,

            Size,
        };
    }
}
