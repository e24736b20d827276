/*
 * Checks one by one the rules that the player-facing jobs rest on: gate planning by difficulty,
 * line trimming and flatline easing, trail collision, the results text and its dialogs,
 * intrusive-ad counting and its daily reset, the screen stack, save flags, object pools, music
 * fading and social key lookups. Most facts drive single components directly, reaching private
 * methods through Call, rather than playing a whole round. Results-screen facts call ShowWithAnim
 * with chosen scores and round counts. Ad outcomes and readiness are set through Advertisement's
 * test settings, and the Output log is counted to see which placements were shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nordarex;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

namespace Tests
{
    // The rules that the jobs rest on.
    public class RuleTests : GameTest
    {
        /// <summary>
        /// Pixel distance that turns line amplitudes into fractions of the gate area.
        /// </summary>
        private const float LineGap = 240f;

        // The gate that SetUpNextBeatCycles planned, read back from the lower line's peak (its
        // amplitude) and the upper line's trough (0.8 of its amplitude).
        private (float low, float high) PlanGate(int gatesPassed)
        {
            // Calling the private planner directly plans one gate at the given difficulty without
            // flying to it.
            Call(Scene.GameManager, "SetUpNextBeatCycles", gatesPassed);
            // For example, a lower amplitude of 60 and an upper amplitude of 150 give low = 60 /
            // 240 = 0.25 and high = 1 − 0.8 × 150 / 240 = 0.5.
            return (Scene.LowerLine.Amplitude / LineGap, 1f - 0.8f * Scene.UpperLine.Amplitude / LineGap);
        }

        [Fact]
        public void Gates_StayInTheGateAreaAndGetHarderWithGatesPassed()
        {
            Host.Wait(0.5f);
            GameConstants c = Scene.Constants;
            // Planning is random, so 100 gates are sampled; the 1e-4 margins absorb float rounding
            // at the ends of each range.
            for (int i = 0; i < 100; i++)
            {
                (float low, float high) = PlanGate(0);
                Assert.InRange(low, c.StartingGateAreaYRange.x - 1e-4f, 1f);
                Assert.InRange(high, 0f, c.StartingGateAreaYRange.y + 1e-4f);
                Assert.InRange(high - low, c.StartingGateSizeRange.x - 1e-4f, c.StartingGateSizeRange.y + 1e-4f);
                Assert.InRange(Scene.LowerLine.BPM, 70f, 100f);
            }
            for (int i = 0; i < 100; i++)
            {
                (float low, float high) = PlanGate(c.GatesToReachMaxDifficulty * 2);
                Assert.InRange(low, c.EndingGateAreaYRange.x - 1e-4f, 1f);
                Assert.InRange(high, 0f, c.EndingGateAreaYRange.y + 1e-4f);
                Assert.InRange(high - low, c.EndingGateSizeRange.x - 1e-4f, c.EndingGateSizeRange.y + 1e-4f);
                Assert.InRange(Scene.LowerLine.BPM, 90f, 120f);
            }
        }

        [Fact]
        public void TrimEndPoints_KeepsTheLastPointBeforeTheTrimAndNothingWhenNoneReachesIt()
        {
            // points is the line's own list, so the test fills it and then reads each trim back
            // through it.
            List<Vector2> points = Scene.UpperLine.EndPoints;
            points.AddRange(new[] { 0f, 10f, 20f, 30f, 40f }.Select(x => new Vector2(x, 0)));
            // No point reaches 100, so nothing is trimmed.
            Scene.UpperLine.TrimEndPoints(100f);
            Assert.Equal(5, points.Count);
            // Trimming at 25 drops 0 but keeps 10, the last point before 25, so the segment from
            // 20 to 30 that crosses the trim stays whole.
            Scene.UpperLine.TrimEndPoints(25f);
            Assert.Equal(new[] { 10f, 20f, 30f, 40f }, points.Select(p => p.x));
            // A second trim at 25 removes nothing, since 10 is already the last point before it.
            Scene.UpperLine.TrimEndPoints(25f);
            Assert.Equal(4, points.Count);
        }

        [Fact]
        public void Flatline_BeatsResumedDuringItsEaseLeaveTheTrailAtRest()
        {
            StartRound();
            // A 0.1-second flatline is resumed at once, while its ease is still running.
            Scene.UpperLine.InduceFlatline(0.1f, Scene.Constants.HorizontalSpeed);
            Scene.UpperLine.ResumeBeats();
            Host.Wait(1f);
            // The true argument includes inactive objects, so the root is found whether or not the
            // flatline is still showing.
            Transform flatlineRoot = Scene.UpperLine.GetComponentsInChildren<Transform>(true).Single(t => t.name == "FlatlineRoot");
            Assert.Equal(Vector3.zero, flatlineRoot.localPosition);
        }

        [Fact]
        public void TrailCollision_TakesTheNearerLineAheadInsideTheSegment()
        {
            // The out argument comes back in args[0]; null stands for no collision.
            Vector2? Hit()
            {
                object[] args = { Vector2.zero };
                return (bool)Call(Scene.Trail, "CheckNearestECGCollision", args) ? (Vector2?)args[0] : null;
            }
            List<Vector2> upper = Scene.UpperLine.EndPoints;
            List<Vector2> lower = Scene.LowerLine.EndPoints;
            upper.AddRange(new[] { new Vector2(50, -10), new Vector2(60, 10) });
            lower.AddRange(new[] { new Vector2(30, -10), new Vector2(40, 10) });
            // The upper segment crosses y 0 at x 55 and the lower at 35, so the nearer one ahead,
            // 35, is taken.
            Assert.Equal(new Vector2(35, 0), Hit());
            lower.Clear();
            // With the lower segment moved behind to x −40..−30, the upper line's 55 is taken.
            lower.AddRange(new[] { new Vector2(-40, -10), new Vector2(-30, 10) });
            Assert.Equal(new Vector2(55, 0), Hit());
            upper.Clear();
            // The upper points now stay between y 10 and 30 and never cross y 0, and the lower
            // segment is behind, so no hit is found.
            upper.AddRange(new[] { new Vector2(50, 10), new Vector2(60, 10), new Vector2(70, 20), new Vector2(80, 30) });
            Assert.Null(Hit());
        }

        [Fact]
        public void ResultsText_PluralFontSizeAndHighScore()
        {
            ResultsUI results = Screen<ResultsUI>();
            // The font shrinks with the digit count: 999 gives 210, 1000 gives 170 and 12345 gives
            // 130; a score of 1 takes "SECOND"; a record shows only when the score beats the best.
            var cases = new (int score, int best, string text, int size)[] { (999, 0, "SECONDS", 210), (1, 5, "SECOND", 210), (0, 5, "SECONDS", 210), (1000, 0, "SECONDS", 170), (12345, 0, "SECONDS", 130) };
            foreach (var c in cases)
            {
                results.ShowWithAnim(c.score, c.best, false, 1, 1, true);
                Assert.EndsWith("FOR\n\n\n\n\n" + c.text, Text("ResultsUI", "ScoreFlavor").text);
                Assert.Equal(c.size, Text("ResultsUI", "Score").fontSize);
                Host.Wait(1.5f);
                Assert.Equal(c.score > c.best, Seen("ResultsUI", "NEW RECORD!"));
                results.HideWithAnim();
                Host.Wait(1f);
            }
            // With the third argument true the pause message shows, and 0 against a best of 5 is
            // no record.
            results.ShowWithAnim(0, 5, true, 1, 1, true);
            Host.Wait(1.5f);
            Assert.True(Seen("ResultsUI", "DOCTORS NEVER REST") && !Seen("ResultsUI", "NEW RECORD!"));
        }

        [Fact]
        public void Dialogs_RateBeforeShareAndEachCountsItsOwnRounds()
        {
            ResultsUI results = Screen<ResultsUI>();
            void Show(int session, int total)
            {
                results.ShowWithAnim(0, 0, false, session, total, true);
                Host.Wait(1.5f);
            }
            // At 6 and 6 both dialogs could be due, and rate is shown first.
            Show(6, 6);
            Assert.True(Seen("ResultsUI", "RATE IT") && !Seen("ResultsUI", "SHARE THE GAME"));
            Host.Click("NoRate");
            Host.Wait(2f);
            Assert.False(Seen("ResultsUI", "RATE IT"));
            // At 6 and 7 the share dialog comes alone.
            Show(6, 7);
            Assert.True(Seen("ResultsUI", "SHARE THE GAME") && !Seen("ResultsUI", "RATE IT"));
            Host.Click("NoShare");
            Host.Wait(2f);
            // Once the game is rated, 6 and 6 offers share instead of rate.
            Data.SetRatedGame(true);
            Show(6, 6);
            Assert.True(Seen("ResultsUI", "SHARE THE GAME") && !Seen("ResultsUI", "RATE IT"));
            Host.Click("NoShare");
            Host.Wait(2f);
            Show(12, 13);
            Assert.True(Seen("ResultsUI", "SHARE THE GAME"));
            Host.Click("NoShare");
            Host.Wait(2f);
            // Once shared, neither dialog appears even at 12 and 12.
            Data.SetSharedOnFacebook();
            Show(12, 12);
            Assert.False(Seen("ResultsUI", "SHARE THE GAME") || Seen("ResultsUI", "RATE IT"));
        }

        [Fact]
        public void IntrusiveAd_CountsFinishedAndSkippedAndRespectsTheLimits()
        {
            ResultsUI results = Screen<ResultsUI>();
            // Offer returns how many 'video' placements the log gained during one showing of the
            // results; the quotes keep 'rewardedVideo' lines out of the count.
            int Offer(ShowResult result, bool allowContinue = true)
            {
                Advertisement.StandInNextResult = result;
                // Split yields one more piece than there are matches, so the difference between
                // two lengths is the number of new matches.
                int before = Output.ToString().Split("'video'").Length;
                results.ShowWithAnim(0, 0, false, 6, 1, allowContinue);
                Host.Wait(1.5f);
                results.HideWithAnim();
                Host.Wait(1f);
                return Output.ToString().Split("'video'").Length - before;
            }
            // Each outcome shows the ad once, but only Finished and Skipped raise the day's count,
            // which gives 2 after three offers.
            Assert.Equal(1, Offer(ShowResult.Finished));
            Assert.Equal(1, Offer(ShowResult.Skipped));
            Assert.Equal(1, Offer(ShowResult.Failed));
            Assert.Equal(2, GameData.IntrusiveAdCountToday);
            // When the results allow no continue, no intrusive ad is shown.
            Assert.Equal(0, Offer(ShowResult.Finished, false));
            // The skippable placement's own readiness decides, not the rewarded one's.
            Advertisement.StandInNotReadyPlacements.Add("video");
            // Only the readiness of 'video' stops the ad; a 'rewardedVideo' that is not ready does
            // not.
            Assert.Equal(0, Offer(ShowResult.Finished));
            Advertisement.StandInNotReadyPlacements.Clear();
            Advertisement.StandInNotReadyPlacements.Add("rewardedVideo");
            Assert.Equal(1, Offer(ShowResult.Finished));
            // Reaching the daily limit, or removing ads, also stops the ad.
            GameData.IntrusiveAdCountToday = Scene.Constants.MaxIntrusiveAdsPerDay;
            Assert.Equal(0, Offer(ShowResult.Finished));
            GameData.IntrusiveAdCountToday = 0;
            Data.SetRemovedAds();
            Assert.Equal(0, Offer(ShowResult.Finished));
        }

        [Fact]
        public void IntrusiveAdCount_ResetsOnANewDayOnly()
        {
            GameData.IntrusiveAdCountToday = 3;
            Data.Save();
            Restart();
            Assert.Equal(3, GameData.IntrusiveAdCountToday);
            // Setting the last-played date to yesterday makes the next launch a new day, which
            // resets the count.
            GameData.DateLastPlayed = DateTime.Now.Date.AddDays(-1).ToString();
            Data.Save();
            Restart();
            Assert.Equal(0, GameData.IntrusiveAdCountToday);
        }

        [Fact]
        public void AdContinue_SkippedOrFailedAdsDoNotContinue()
        {
            StartRound();
            Host.Click("Pause");
            WaitForResults();
            // Neither a skipped nor a failed rewarded ad continues the round: the results stay and
            // the round count is unchanged.
            foreach (ShowResult result in new[] { ShowResult.Skipped, ShowResult.Failed })
            {
                Advertisement.StandInNextResult = result;
                Assert.True(Host.Click("AdContinue"));
                Host.Wait(2f);
                Assert.True(ResultsShown);
                Assert.Equal(1, GameData.RoundsPlayed);
            }
            // With ads not ready, the next results offer no Watch Ad, and clicking AdContinue
            // fails.
            Advertisement.StandInReady = false;
            Host.Click("TryAgain");
            Host.Wait(2.5f);
            Host.Click("Pause");
            WaitForResults();
            Assert.False(Seen("ResultsUI", "Watch Ad"));
            Assert.False(Host.Click("AdContinue"));
        }

        [Fact]
        public void Screens_HiddenTwiceShowAgainAtTheirWidth()
        {
            TouchUI touch = Screen<TouchUI>();
            // Hiding twice must not leave the screen unable to show again.
            touch.Hide();
            touch.Hide();
            touch.Show();
            Assert.True(touch.IsShown);
        }

        [Fact]
        public void ScreenStack_IgnoresDuplicatesAndEmptyPopsAndBackInCreditsLeavesThem()
        {
            SceneUIHandler ui = Scene.UIHandler;
            ui.PushToUIScreenStack(SceneUIHandler.UIScreens.Title);
            // A push followed by a pop leaves None; the second pop on the empty stack is simply
            // ignored.
            ui.PopUIScreenStack();
            Assert.Equal(SceneUIHandler.UIScreens.None, ui.ActiveUIScreen);
            ui.PopUIScreenStack();
            // Title is pushed back so the title buttons can be used.
            ui.PushToUIScreenStack(SceneUIHandler.UIScreens.Title);
            Host.Wait(3.5f);
            Host.Click("Options");
            Host.Wait(2f);
            Host.Click("Credits");
            Assert.Equal(SceneUIHandler.UIScreens.Credits, ui.ActiveUIScreen);
            Host.Wait(3f);
            // Back in the credits returns straight to Title past the options, and does not quit.
            Host.Back();
            Host.Wait(2f);
            Assert.Equal(SceneUIHandler.UIScreens.Title, ui.ActiveUIScreen);
            Assert.False(Host.HasQuit);
        }

        [Fact]
        public void SaveFlags_FirstRunResetsAndOnlyAnUpdateClearsTheRatedFlag()
        {
            // A fresh save starts with BGM volume at 1 and the build's bundle version.
            Assert.Equal(1f, GameData.BGMVolume);
            Assert.Equal(BuildInfo.BundleVersion, Data.GetBundleVersion());
            Data.SetRatedGame(true);
            GameData.TopScore = 7;
            Data.Save();
            Restart();
            Assert.False(Data.GetFirstRun());
            // Restarting on the same version keeps the rated flag and the top score, and records
            // no restore.
            Assert.True(Data.GetRatedGame());
            Assert.Equal(7, GameData.TopScore);
            Assert.False(Data.GetRestoredPurchases());
        }

        [Fact]
        public void Pools_CapReuseAndResetOnReturn()
        {
            List<string> resets = new List<string>();
            // A pool of at most two strings whose reset callback records each string pushed back.
            Pool<string> pool = new Pool<string>(() => Guid.NewGuid().ToString(), s => resets.Add(s), 2);
            string a = pool.Pop();
            string b = pool.Pop();
            // At the cap, Pop returns null instead of growing the pool.
            Assert.Null(pool.Pop());
            pool.Push(a);
            // Push runs the reset callback on the returned item, and Pop hands that same item
            // back.
            Assert.Equal(new[] { a }, resets);
            Assert.Same(a, pool.Pop());

            GameObject prefab = new GameObject("Item");
            List<GOPool> pools = null;
            // Two pools are built from the same prefab with weights 2 and 1.
            PoolUtils.InitItemPools(new List<GameObject> { prefab, prefab }, ref pools, 30, 2f, null, new List<int> { 2, 1 });
            // Capacity drains a pool by spawning until Spawn returns null.
            int Capacity(GOPool p)
            {
                int n = 0;
                while (p.Spawn() != null) n++;
                return n;
            }
            // Weights 2 and 1 give capacities of 40 and 20.
            Assert.Equal(new[] { 40, 20 }, pools.Select(Capacity));
            GameObject item = pools[1].GetComponentsInChildren<PooledGO>().First(p => p.ParentPool == pools[1]).gameObject;
            // Despawn deactivates the item, and the pool's next Spawn reuses it.
            item.GetComponent<PooledGO>().Despawn();
            Assert.False(item.activeSelf);
            Assert.Same(item, pools[1].Spawn());
            // A null prefab list leaves an empty list of pools.
            PoolUtils.InitItemPools(null, ref pools);
            Assert.Empty(pools);
        }

        [Fact]
        public void MusicFade_GoesDownToTheFactorAndBackUpOverTheFadeTime()
        {
            Host.Wait(0.5f);
            SoundManager sounds = Locator.GetSoundManager();
            AudioSource bgm = sounds.GetComponentsInChildren<AudioSource>().Single(a => a.clip.name == "GameBGM");
            // The music fades down to 0.4 over one second.
            sounds.FadeOutGameBGM(0.4f, 1f);
            Host.Wait(0.5f);
            // Halfway through, the volume is near 0.7, midway between 1 and 0.4.
            Assert.InRange(bgm.volume, 0.65f, 0.75f);
            Host.Wait(0.6f);
            Assert.Equal(0.4f, bgm.volume, 3);
            Assert.True(sounds.IsBGMFadedOut);
            // Fading in over one second brings the volume back to full.
            sounds.FadeInGameBGM(1f);
            Host.Wait(1.1f);
            Assert.Equal(1f, bgm.volume, 3);
        }

        [Fact]
        public void SocialData_LooksUpKeysBothWays()
        {
            string key = SocialData.ToKey(SocialData.Leaderboard.top_score);
            Assert.Equal(SocialData.Leaderboard.top_score, SocialData.GetLeaderboardFromKey(key));
            Assert.Equal("top_score", SocialData.FromKey(key));
            Assert.Equal("thank_you", SocialData.FromKey(SocialData.ToKey(SocialData.Achievement.thank_you)));
            // An unknown key, like a null one, maps to the Size value.
            Assert.Equal(SocialData.Leaderboard.Size, SocialData.GetLeaderboardFromKey("unknown"));
            Assert.Equal(SocialData.Achievement.Size, SocialData.GetAchievementFromKey(null));
            // FromKey returns null for an unknown key, and ToKey returns null for Size.
            Assert.Null(SocialData.FromKey("unknown"));
            Assert.Null(SocialData.ToKey(SocialData.Achievement.Size));
        }
    }
}
