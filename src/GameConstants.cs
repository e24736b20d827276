/*
 * Holds the game's tunable numbers as one ScriptableObject asset made through the asset menu, so
 * gameplay, ad, share, rating and achievement settings live outside the code. The fields carry
 * only default values and hold no logic; Header groups them in the Inspector and each Tooltip
 * explains one field. Per its tooltip, GatesToReachMaxDifficulty gates span the distance between
 * the paired Starting and Ending fields.
 */
using UnityEngine;

// Making this a scriptible object makes sense because we're editing these values all the time to fix bugs.
// This way we won't need to go through the entire project
[CreateAssetMenu(fileName = "GameConstants", menuName = "GameConstants")]
public class GameConstants : ScriptableObject
{
    [Header("Gameplay")]
    [Tooltip("Whether tap is registered on touch or release")]
    public bool IsTapRegisteredOnRelease = false;

    [Tooltip("Time that heartbeat generators generate flatlines at the start of each round")]
    public float InitialFlatlineTime = 0.5f;

    /// <summary>
    /// Only one of this and TutorialStartUpTime applies to a round, depending on whether the
    /// tutorial plays; the tutorial default of 3 seconds is six times the regular 0.5.
    /// </summary>
    [Tooltip("Time for scoring and randomized heartbeat generation to start when tutorial is NOT playing")]
    public float RegularStartUpTime = 0.5f;

    [Tooltip("Time for scoring and randomized heartbeat generation to start when tutorial is playing")]
    public float TutorialStartUpTime = 3f;

    /// <summary>
    /// StartUpBPM and StartUpAmplitude fix the ECG shape only for the start-up period, before the
    /// randomized BPM ranges below take over.
    /// </summary>
    [Tooltip("ECG BPM during heartbeat generator start-up period")]
    public float StartUpBPM = 60f;

    [Tooltip("ECG amplitude during heartbeat generator start-up period")]
    public float StartUpAmplitude = 100f;

    [Tooltip("Time before camera starts following the ECG movement")]
    public float TimeBeforeCameraFollowsECG = 1.5f;

    [Tooltip("Duration the trail stays on screen before disappearing")]
    public float TrailFadeTime = 10f;

    [Tooltip("General horizontal speed of game (player trail, ECG lines, camera)")]
    public float HorizontalSpeed = 270f;

    [Tooltip("Vertical speed of the player trail")]
    public float PlayerTrailVerticalSpeed = 120f;

    [Tooltip("Number of gates to pass to get from easiest to hardest difficulty setting in-game (min/max starting to min/max ending values)")]
    public int GatesToReachMaxDifficulty = 100;

    /// <summary>
    /// Worked example: with a time offset of 2 seconds and the default 0.05, the offset may range
    /// from 2*(1-0.05) = 1.9 to 2*(1+0.05) = 2.1 seconds.
    /// </summary>
    [Tooltip("Maximum amount the time offset between upper and lower ECGs can change, i.e. [timeOffset*(1-x), timeOffset*(1+x)]")]
    public float MaxTimeOffsetFractionDiff = 0.05f;

    /// <summary>
    /// In every Vector2 range here x is the lower bound and y the upper. With a 200-unit gap
    /// between ECG levels, the default 0.2 to 0.8 places gates 40 to 160 units into that gap; the
    /// ending range widens this to 20 to 180.
    /// </summary>
    [Tooltip("Range of allowed positions for gates at the start of the game, in fractions of distance between upper and lower ECG levels")]
    public Vector2 StartingGateAreaYRange = new Vector2(0.2f, 0.8f);

    [Tooltip("Range of allowed positions for gates at max difficulty, in fractions of distance between upper and lower ECG levels")]
    public Vector2 EndingGateAreaYRange = new Vector2(0.1f, 0.9f);

    [Tooltip("Range of distances from the previous gate's vertical position an ECG line can have at the start of the game. Values are in fractions of distance between upper and lower ECG levels")]
    public Vector2 StartingGateDeltaPosYRange = new Vector2(0.1f, 0.15f);

    [Tooltip("Range of distances from the previous gate's vertical position an ECG line can have at max difficulty. Values are in fractions of distance between upper and lower ECG levels")]
    public Vector2 EndingGateDeltaPosYRange = new Vector2(0.4f, 0.6f);

    /// <summary>
    /// Gates shrink as difficulty rises: with a 200-unit gap they span 40 to 50 units at the start
    /// and 16 to 24 units at max difficulty.
    /// </summary>
    [Tooltip("Gate size range at the start of the game, in fractions of distance between upper and lower ECG levels")]
    public Vector2 StartingGateSizeRange = new Vector2(0.2f, 0.25f);

    [Tooltip("Gate size range at max difficulty, in fractions of distance between upper and lower ECG levels")]
    public Vector2 EndingGateSizeRange = new Vector2(0.08f, 0.12f);

    [Tooltip("BPM range at the start of the game")]
    public Vector2 StartingBPMRange = new Vector2(70f, 100f);

    [Tooltip("BPM range at max difficulty")]
    public Vector2 EndingBPMRange = new Vector2(90f, 120f);

    [Header("Ads")]
    [Tooltip("Number of game rounds played until intrusive ad is shown")]
    public int GameRoundsUntilShowAd = 6;

    [Tooltip("Max number of intrusive ads shown per day")]
    public int MaxIntrusiveAdsPerDay = 5;

    [Tooltip("Max number of ad continues allowed per game round")]
    public int MaxAdContinuesPerRound = 1;

    [Header("Facebook Share")]
    [Tooltip("Number of game rounds played until share dialog is shown")]
    public int GameRoundsUntilShowShareDialog = 6;

    [Header("Rate Game")]
    [Tooltip("Number of game rounds played until rate game dialog is shown")]
    public int GameRoundsUntilShowRateGameDialog = 6;

    /// <summary>
    /// The four duration thresholds are whole seconds, rising from 30 to 300; the last achievement
    /// counts rounds played instead.
    /// </summary>
    [Header("Achievements")]
    [Tooltip("Seconds to stay alive to unlock \"I want to live longer!\" achievement")]
    public int IWantToLiveLongerDuration = 30;
    [Tooltip("Seconds to stay alive to unlock \"Thank You\" achievement")]
    public int ThankYouDuration = 60;
    [Tooltip("Seconds to stay alive to unlock \"You have done so much already\" achievement")]
    public int YouHaveDoneSoMuchAlreadyDuration = 180;
    [Tooltip("Seconds to stay alive to unlock \"I think I can let go now\" achievement")]
    public int IThinkICanLetGoNowDuration = 300;
    [Tooltip("Game rounds to play to unlock \"Thank you for trying so hard\" achievement")]
    public int ThankYouForTryingSoHardPlayCount = 50;
}
