/*
 * Exercises the game end to end, one fact per player-facing job. Each test lets time pass with
 * Host.Wait, Host.Frame or Fly, acts through Host.Click, Tap, Back, Rotate, Suspend or Restart,
 * and then checks the live scene, the screens, the saved GameData and the captured Output log.
 * Several facts lower thresholds in Scene.Constants before StartRound so that ads, dialogs and
 * achievements come due within one or two rounds. Restart is used to prove that saved flags and
 * settings outlive a new launch.
 */
using System;
using System.Linq;
using DG.Tweening;
using Nordarex;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // One test a job of ../shared/JOBS.md, in its order.
    public class JobTests : GameTest
    {
        [Fact]
        public void Start_ShowsTitleScrollsInOptionsAndPlaysMusic()
        {
            // The 3.5-second wait lets the title and the options panel come into view before their
            // text is checked.
            Host.Wait(3.5f);
            Assert.True(Seen("TitleUI", "START"));
            Assert.True(Seen("OptionsUI", "OPTIONS"));
            Assert.True(Playing("GameBGM"));
            // After this first launch the first-run flag is expected to be cleared already.
            Assert.False(Data.GetFirstRun());
            Assert.Equal(SceneUIHandler.UIScreens.Title, Scene.UIHandler.ActiveUIScreen);
            // The start button's pulse runs smoothly from loop to loop.
            Transform pulse = ((Image)Field(Screen<TitleUI>(), "m_startBtnImage")).transform;
            // last holds the previous frame's scale and jump holds the largest frame-to-frame
            // change seen so far; a pulse that snapped back to its starting scale between loops
            // would show up as one large jump.
            float last = pulse.localScale.x, jump = 0f;
            // The increment clause updates last only after the body has measured the change, so
            // each of the 120 steps compares two consecutive frames.
            for (int i = 0; i < 120; i++, last = pulse.localScale.x)
            {
                Host.Frame();
                jump = Math.Max(jump, Math.Abs(pulse.localScale.x - last));
            }
            // A per-frame change under 0.1 counts as smooth; for example, scales of 1.00 then 1.05
            // give a change of 0.05 and pass.
            Assert.True(jump < 0.1f, "pulse jumped by " + jump);
        }

        [Fact]
        public void Round_ShowsHudAndTutorialGeneratesLinesAndTapsTurnTheTrail()
        {
            StartRound();
            Assert.False(Screen<TitleUI>().IsShown);
            // Once the round has begun, the title image is expected to be fully drained, not
            // merely hidden.
            Assert.Equal(0f, ((Image)Field(Screen<TitleUI>(), "m_titleImage")).fillAmount);
            Assert.True(Seen("InGameUI", "TAP TO CHANGE"));
            // More than two end points on each line shows that the tutorial has already generated
            // beats ahead of the trail.
            Assert.True(Scene.UpperLine.EndPoints.Count > 2 && Scene.LowerLine.EndPoints.Count > 2);
            float y = Scene.Trail.CurTrailPos.y;
            Host.Wait(0.2f);
            // Before any tap the trail holds its height, compared to three decimals, so the first
            // tap is what sets it moving.
            Assert.Equal(y, Scene.Trail.CurTrailPos.y, 3);
            int[] turns = new int[3];
            for (int i = 0; i < 3; i++)
            {
                // Each tap's effect is read as the sign of the height change over the following
                // 0.1 seconds.
                Host.Tap();
                y = Scene.Trail.CurTrailPos.y;
                Host.Wait(0.1f);
                turns[i] = Math.Sign(Scene.Trail.CurTrailPos.y - y);
            }
            // The first tap sends the trail up and each later tap reverses it, which gives 1, -1,
            // 1.
            Assert.Equal(new[] { 1, -1, 1 }, turns);
            // Progress past 300 on x confirms that the trail kept moving forward while it turned.
            Assert.True(Scene.Trail.CurTrailPos.x > 300);
        }

        [Fact]
        public void Score_EachGatePassedAddsOne()
        {
            StartRound();
            int last = 0;
            // Steps of 1/60 second, at most 12 × 60 of them, cover twelve seconds of flight and
            // stop early if the results appear.
            for (int i = 0; i < 12 * 60 && !ResultsShown; i++)
            {
                Fly(1f / 60f);
                int score = int.Parse(Text("InGameUI", "Score").text);
                // Per step the score may only stay the same or rise by one, so a single gate is
                // never counted twice.
                Assert.InRange(score - last, 0, 1);
                last = score;
            }
            Assert.True(last >= 3, "score " + last);
        }

        [Fact]
        public void GameOver_FlatlinesThenShowsResultsAndRecordsTheRound()
        {
            // With a zero duration this untapped round is expected to earn the
            // i_want_to_live_longer achievement that is checked at the end.
            Scene.Constants.IWantToLiveLongerDuration = 0;
            StartRound();
            // No taps are made, so the round ends by itself; up to 3600 frames are allowed for the
            // game-over sound to start.
            for (int i = 0; i < 60 * 60 && !Playing("GameOver"); i++) Host.Frame();
            Assert.True(Playing("GameOver"));
            // The results wait behind the flatline: they are absent at game over and present 1.5
            // seconds later.
            Assert.False(ResultsShown);
            Assert.Contains(Scene.UpperLine.GetComponentsInChildren<Transform>(), t => t.name == "FlatlineRoot");
            Host.Wait(1.5f);
            Assert.True(ResultsShown);
            string score = Text("ResultsUI", "Score").text;
            // A score of "1" takes the singular "SECOND"; every other score, including "0", takes
            // "SECONDS".
            Assert.EndsWith(score == "1" ? "SECOND" : "SECONDS", Text("ResultsUI", "ScoreFlavor").text);
            // On the first round the previous best is zero, so any score above zero is a new
            // record.
            Assert.Equal(score != "0", Seen("ResultsUI", "NEW RECORD!"));
            Assert.Equal(1, GameData.RoundsPlayed);
            Assert.Equal(int.Parse(score), GameData.TopScore);
            // The score post is confirmed through the line it writes to the log.
            Assert.Contains("Posting " + score + " to top_score succeeded", Output.ToString());
            Assert.True(Locator.GetSocialManager().IsAchievementUnlocked(SocialData.Achievement.i_want_to_live_longer));
            // thank_you_for_trying_so_hard must still be locked after this single round.
            Assert.False(Locator.GetSocialManager().IsAchievementUnlocked(SocialData.Achievement.thank_you_for_trying_so_hard));
        }

        [Fact]
        public void Pause_EndsTheRoundWithDoctorsNeverRestFirst()
        {
            StartRound();
            // Pausing ends the round outright, as the results that follow show.
            Assert.True(Host.Click("Pause"));
            Host.Wait(1.5f);
            Assert.True(ResultsShown);
            // While the pause message is up the seconds text is hidden; four seconds later the two
            // have swapped.
            Assert.True(Seen("ResultsUI", "DOCTORS NEVER REST"));
            Assert.False(Seen("ResultsUI", "SECOND"));
            Host.Wait(4f);
            Assert.False(Seen("ResultsUI", "DOCTORS NEVER REST"));
            Assert.True(Seen("ResultsUI", "SECOND"));
        }

        [Fact]
        public void TryAgain_HidesResultsAndStartsANewRoundFromZero()
        {
            StartRound();
            WaitForResults();
            Assert.True(Host.Click("TryAgain"));
            Host.Wait(2f);
            Assert.False(ResultsShown);
            Assert.True(Screen<InGameUI>().IsShown);
            // An x under 700 shows that the trail restarted near its start instead of carrying on
            // from the old round.
            Assert.True(Scene.Trail.CurTrailPos.x < 700);
            Assert.Equal("0", Text("InGameUI", "Score").text);
        }

        [Fact]
        public void AdContinue_FinishedAdContinuesTheSameRoundOnce()
        {
            StartRound();
            // Six seconds of flight give the round some score to carry over.
            Fly(6f);
            Host.Click("Pause");
            WaitForResults();
            string score = Text("ResultsUI", "Score").text;
            Assert.True(Host.Click("AdContinue"));
            Assert.Contains("showing ad placement 'rewardedVideo'", Output.ToString());
            // Right after the click the in-game score already equals the results score, so the
            // continued round keeps its points.
            Assert.Equal(score, Text("InGameUI", "Score").text);
            Host.Wait(2f);
            Assert.False(ResultsShown);
            Host.Click("Pause");
            WaitForResults();
            // One round is still recorded: a continue extends the round instead of starting a new
            // one.
            Assert.Equal(1, GameData.RoundsPlayed);
            // The continue is offered once per round, so the second results screen has no Watch Ad
            // button.
            Assert.False(Seen("ResultsUI", "Watch Ad"));
        }

        [Fact]
        public void IntrusiveAd_EveryNRoundsUnlessAdsAreRemoved()
        {
            // An ad comes due every second round, and with the share and rate thresholds at zero
            // neither dialog is due.
            Scene.Constants.GameRoundsUntilShowAd = 2;
            Scene.Constants.GameRoundsUntilShowShareDialog = 0;
            Scene.Constants.GameRoundsUntilShowRateGameDialog = 0;
            StartRound();
            Host.Click("Pause");
            WaitForResults();
            // The first round ends without an intrusive ad, so the day's count stays at zero.
            Assert.Equal(0, GameData.IntrusiveAdCountToday);
            Host.Click("TryAgain");
            Host.Wait(2f);
            Host.Click("Pause");
            WaitForResults();
            // The second round's results bring the skippable 'video' placement and raise the day's
            // count to one.
            Assert.Contains("showing ad placement 'video'", Output.ToString());
            Assert.Equal(1, GameData.IntrusiveAdCountToday);
        }

        [Fact]
        public void MainMenu_ReturnsToTheTitleAndResetsTheGame()
        {
            StartRound();
            WaitForResults();
            Assert.True(Host.Click("MainMenu"));
            Host.Wait(2f);
            Assert.True(Screen<TitleUI>().IsShown);
            Assert.False(Screen<InGameUI>().IsShown);
            // Going back to the menu clears the lines' end points and returns the trail to the
            // origin.
            Assert.Empty(Scene.UpperLine.EndPoints);
            Assert.Equal(Vector2.zero, Scene.Trail.CurTrailPos);
        }

        [Fact]
        public void Options_TogglesVolumesAndSwitchesButtonGroups()
        {
            Host.Wait(3.5f);
            Host.Click("Options");
            Host.Wait(2f);
            Assert.True(Seen("OptionsUI", "BGM: ON"));
            // While the options group is open the title buttons such as LEADERBOARDS are hidden;
            // Back switches the groups back.
            Assert.False(Seen("OptionsUI", "LEADERBOARDS"));
            Host.Click("BGM");
            Host.Click("SFX");
            // Each toggle flips its label at once, and BGM off also mutes the music.
            Assert.True(Seen("OptionsUI", "BGM: OFF") && Seen("OptionsUI", "SFX: OFF"));
            Assert.True(Locator.GetSoundManager().AreBGMMuted());
            Host.Click("Back");
            Host.Wait(2f);
            Assert.True(Seen("OptionsUI", "LEADERBOARDS"));
            // Quitting and restarting reloads the saved settings, so SFX is still muted after the
            // next launch.
            Host.Quit();
            Restart();
            Host.Wait(3.5f);
            Assert.True(Locator.GetSoundManager().AreSFXMuted());
        }

        [Fact]
        public void Credits_CycleAndBackReturnsTheOptions()
        {
            Host.Wait(3.5f);
            Host.Click("Options");
            Host.Wait(2f);
            Host.Click("Credits");
            Host.Wait(2f);
            // The credits pages change on a timer: DESIGN is up after two seconds and PROGRAMMING
            // two seconds later.
            Assert.True(Seen("CreditsUI", "DESIGN"));
            Host.Wait(2f);
            Assert.True(Seen("CreditsUI", "PROGRAMMING"));
            // CreditsBack closes the credits and leaves the options group in view.
            Assert.True(Host.Click("CreditsBack"));
            Host.Wait(2f);
            Assert.False(Screen<CreditsUI>().IsShown);
            Assert.True(Seen("OptionsUI", "CREDITS"));
        }

        [Fact]
        public void LeaderboardsAndAchievements_SignInFirstThenShowTheScreens()
        {
            Host.Wait(3.5f);
            // Sign-in is reset so that the first click meets a user who is not authenticated.
            Social.ResetStandIn();
            // The first Leaderboards click only signs in and logs no screen.
            Host.Click("Leaderboards");
            Assert.True(Social.localUser.authenticated);
            Assert.DoesNotContain("[leaderboards stand-in]", Output.ToString());
            // Once signed in, both buttons open their screens, as the two log entries show.
            Host.Click("Leaderboards");
            Host.Click("Achievements");
            Assert.Contains("[leaderboards stand-in]", Output.ToString());
            Assert.Contains("[achievements stand-in]", Output.ToString());
        }

        [Fact]
        public void RemoveAds_RefusedByDefaultAndACompletedPurchaseRemovesTheButton()
        {
            Host.Wait(3.5f);
            Host.Click("Options");
            Host.Wait(2f);
            // With no completed purchase prepared, the purchase is refused and the button stays.
            Host.Click("RemoveAds");
            Host.Wait(1f);
            Assert.True(Seen("OptionsUI", "REMOVE ADS"));
            Assert.False(Data.GetRemovedAds());
            // The next purchase is set to complete, so the second click removes the button and
            // saves the flag.
            StandInStore.CompleteNextPurchaseInTest();
            Host.Click("RemoveAds");
            Host.Wait(1f);
            Assert.False(Seen("OptionsUI", "REMOVE ADS"));
            Assert.True(Data.GetRemovedAds());
            // The removed-ads flag is read back from the save after a restart.
            Restart();
            Assert.True(Data.GetRemovedAds());
            // Restoring purchases records that a restore took place.
            Scene.UIHandler.OnRestorePurchaseBtnClicked();
            Assert.True(Data.GetRestoredPurchases());
        }

        [Fact]
        public void Share_PostsTheLinkThanksAndIsNotOfferedAgain()
        {
            // Share comes due after a single round, and with rate at zero only the share dialog is
            // due.
            Scene.Constants.GameRoundsUntilShowShareDialog = 1;
            Scene.Constants.GameRoundsUntilShowRateGameDialog = 0;
            StartRound();
            Host.Click("Pause");
            WaitForResults();
            Assert.True(Seen("ResultsUI", "SHARE THE GAME"));
            Assert.True(Host.Click("Share"));
            // The share sends an https link, which is logged as it goes out.
            Assert.Contains("sharing https://", Output.ToString());
            Assert.True(Seen("ResultsUI", "Thanks!"));
            Assert.True(Data.GetSharedOnFacebook());
            // The thanks message clears itself within three seconds.
            Host.Wait(3f);
            Assert.False(Seen("ResultsUI", "Thanks!"));
        }

        [Fact]
        public void Rate_OpensTheStoreThanksOnReturnAndAnUpdateClearsTheFlag()
        {
            Scene.Constants.GameRoundsUntilShowRateGameDialog = 1;
            StartRound();
            Host.Click("Pause");
            WaitForResults();
            Assert.True(Seen("ResultsUI", "RATE IT"));
            Assert.True(Host.Click("Rate"));
            Assert.Contains("[open url] market://", Output.ToString());
            // Leaving the app and coming back is what brings up the thanks and sets the rated
            // flag.
            Host.Suspend();
            Host.Resume();
            Assert.True(Seen("ResultsUI", "Thanks!"));
            Assert.True(Data.GetRatedGame());
            float version = BuildInfo.BundleVersion;
            try
            {
                // A higher bundle version on the next launch counts as an update, and an update
                // clears the rated flag.
                BuildInfo.BundleVersion = version + 1f;
                Restart();
                Assert.False(Data.GetRatedGame());
            }
            finally
            {
                // BuildInfo.BundleVersion is static, so it is put back even when an assertion
                // fails, which keeps later facts on the starting version.
                BuildInfo.BundleVersion = version;
            }
        }

        [Fact]
        public void Orientation_RelaysTheScreensCanvasAndCamera()
        {
            // The camera size is taken before any rotation so that the second rotation can be
            // checked against it.
            float cameraSize = Scene.GameCamera.orthographicSize;
            Host.Wait(3.5f);
            Host.Rotate();
            // After one rotation the canvas is 800 wide and 1280 tall, the camera's orthographic
            // size is 15 and Start sits at -330.
            Assert.Equal(new Vector2(800, 1280), Scene.Canvas.sizeDelta);
            Assert.Equal(15f, Scene.GameCamera.orthographicSize);
            Assert.Equal(-330f, Scene.Buttons["Start"].GetComponent<RectTransform>().anchoredPosition.y);
            Assert.True(Seen("OptionsUI", "LEADERBOARDS"));
            // Rotating back restores the starting camera size and moves Start to -150.
            Host.Rotate();
            Assert.Equal(cameraSize, Scene.GameCamera.orthographicSize);
            Assert.Equal(-150f, Scene.Buttons["Start"].GetComponent<RectTransform>().anchoredPosition.y);
        }

        [Fact]
        public void BackKey_LeavesResultsThenQuitsFromTheTitle()
        {
            StartRound();
            Host.Click("Pause");
            WaitForResults();
            // Back on the results screen goes to the title without quitting; only Back on the
            // title quits.
            Host.Back();
            Host.Wait(2f);
            Assert.True(Screen<TitleUI>().IsShown);
            Assert.False(Host.HasQuit);
            Host.Back();
            Assert.True(Host.HasQuit);
        }

        [Fact]
        public void TouchRipples_ArePooledAndFadeWhereTouched()
        {
            Host.Wait(1f);
            // A tap at (1280, 800) is expected at (640, 400) in the touch screen's local space,
            // half of each coordinate.
            Host.Tap(1280, 800);
            // Single requires exactly one ripple to be out.
            PooledGO ripple = Screen<TouchUI>().GetComponentsInChildren<PooledGO>().Single();
            Assert.Equal(new Vector2(640, 400), (Vector2)ripple.transform.localPosition);
            Host.Wait(0.5f);
            // GetComponentsInChildren skips inactive objects, so an empty result means the faded
            // ripple was deactivated back into its pool.
            Assert.Empty(Screen<TouchUI>().GetComponentsInChildren<PooledGO>());
            Host.Tap();
            // The next tap reuses the same pooled ripple instead of creating another.
            Assert.Same(ripple, Screen<TouchUI>().GetComponentsInChildren<PooledGO>().Single());
        }

        [Fact]
        public void SavedData_SurvivesARestart()
        {
            StartRound();
            Fly(4f);
            Host.Click("Pause");
            WaitForResults();
            int top = GameData.TopScore;
            // The music is muted and the share flag is set just before the restart, so both must
            // come back from the save.
            Locator.GetSoundManager().SetBGMVolume(SoundManager.MutedVolume);
            Data.SetSharedOnFacebook();
            Restart();
            Assert.Equal(top, GameData.TopScore);
            Assert.Equal(1, GameData.RoundsPlayed);
            Assert.True(Locator.GetSoundManager().AreBGMMuted());
            Assert.True(Data.GetSharedOnFacebook());
        }

        [Fact]
        public void Sound_PooledObjectsReturnAndMusicFadesInARound()
        {
            Host.Wait(3.5f);
            Host.Click("Options");
            // The button-press sound plays as a pooled sound object and is gone half a second
            // later.
            Assert.True(Playing("UIButtonPress"));
            Host.Wait(0.5f);
            Assert.False(Playing("UIButtonPress"));
            Host.Wait(1f);
            StartRound();
            AudioSource bgm = Locator.GetSoundManager().GetComponentsInChildren<AudioSource>().Single(a => a.clip.name == "GameBGM");
            // During a round the music is faded to half volume, and the results bring it back to
            // full.
            Assert.Equal(0.5f, bgm.volume, 3);
            for (int i = 0; i < 120 && !Playing("HeartBeat"); i++) Host.Frame();
            Assert.True(Playing("HeartBeat"));
            Host.Click("Pause");
            WaitForResults();
            Assert.Equal(1f, bgm.volume, 3);
        }

        [Fact]
        public void OfferedCalls_SocialDataPoolAndSoundManagerPauseAll()
        {
            // An achievement turned into its key and looked up again must give the same
            // achievement.
            Assert.Equal(SocialData.Achievement.thank_you, SocialData.GetAchievementFromKey(SocialData.ToKey(SocialData.Achievement.thank_you)));
            Pool<object> pool = new Pool<object>(() => new object(), 1, 2);
            Assert.NotNull(pool.Pop());
            Host.Wait(3.5f);
            SoundManager sounds = Locator.GetSoundManager();
            // With false, PauseAllSounds is expected to leave the music playing.
            sounds.PauseAllSounds(false);
            Assert.True(Playing("GameBGM"));
            // DeleteAllSoundObjects removes every SoundObject under the manager.
            sounds.DeleteAllSoundObjects();
            Assert.Empty(sounds.GetComponentsInChildren<SoundObject>());
            // After PauseAllSounds(true), a one-shot button press is expected not to be playing
            // half a second later.
            sounds.PauseAllSounds(true);
            sounds.PlayOneShot(CommonSounds.SFXID.UIButtonPress);
            Host.Wait(0.5f);
            Assert.False(Playing("UIButtonPress"));
        }
    }
}
