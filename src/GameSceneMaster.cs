/*
 * Loads the game scene, routes UI button and gameplay events, and keeps the score, round counts
 * and ad continues. Load must run first: it registers the UI callbacks and initializes GameManager
 * with OnScoreChange, and Update skips the base update until it has. A round ends when the trail
 * hits a line or pause is pressed. EndGameRound then waits in real time, counts the round, shows
 * results, saves the top score, posts to the leaderboard and checks achievements. An ad continue
 * undoes that round count and resumes through GameManager.
 */
using Nordarex;
using static Nordarex.CommonSounds;
using static Nordarex.SocialData;
using System.Collections;
using UnityEngine;

public class GameSceneMaster : SceneMasterBase
{
    public SceneUIHandler SceneUIHandler { get { return m_sceneUIHandler;} }
    public GameConstants GameConstants { get { return m_gameConstants;} }

    public override bool Load()
    {
        m_sceneUIHandler.Initialize();
        // Hiding the results to go back to the title resets the game manager.
        m_sceneUIHandler.AssignResultsUIHiddenToTitleCallback(m_gameManager.ResetInstance);
        m_sceneUIHandler.AssignTitleCallbacks(OnStartBtnClicked);
        m_sceneUIHandler.AssignInGameCallbacks(OnPauseBtnClicked, m_gameManager.OnTutorialFinished);
        m_sceneUIHandler.AssignResultsCallbacks(OnTryAgainBtnClicked, OnAdContinue, OnReturnToMainMenuBtnClicked);
        m_gameManager.Initialize(m_gameConstants, OnScoreChange);
        m_isInitialized = true;

        return true;
    }

    public override bool Unload()
    {
        m_isInitialized = false;
        return true;
    }

    public override void StartScene()
    {
        if (!Locator.GetSocialManager().IsAuthenticated)
        {
            Locator.GetSocialManager().Authenticate();
        }

        m_sceneUIHandler.OnStartScene(); // Show scene UI
        Locator.GetSoundManager().PlayGameBGM(Locator.GetSoundManager().GetBGMClip(BGMID.GameBGM), true);
    }

    private void OnStartBtnClicked()
    {
        PrepareNewGameRound();
        StartGameRound();
    }

    /// <summary>
    /// Passing true sets the showDoctorsNeverRest flag that the results UI receives.
    /// </summary>
    private void OnPauseBtnClicked()
    {
        StartCoroutine(EndGameRound(true));
    }

    public void OnTryAgainBtnClicked()
    {
        m_sceneUIHandler.OnContinueOrTryAgain();
        PrepareNewGameRound();
        StartGameRound();
    }

    public void OnReturnToMainMenuBtnClicked()
    {
        m_sceneUIHandler.OnReturnToMainMenu();
    }

    /// <summary>
    /// Undoes the counts added in EndGameRound so a continued round is counted once, when it
    /// finally ends. For example, 5 rounds go to 6 at the end, back to 5 on continue, then to 6 at
    /// the next end. Score and the ad count carry over.
    /// </summary>
    public void OnAdContinue()
    {
        m_isGameRunning = true; // turn game back on 
        ++m_adContinueCount;  // increment ad counter

        // Correct round count
        --m_roundsPlayedSinceAppOpen;
        --GameData.RoundsPlayed;

        // Set up game for continuation
        m_sceneUIHandler.OnContinueOrTryAgain();
        m_gameManager.OnContinueGameRound();
        Locator.GetSoundManager().FadeOutGameBGM(m_BGMInGameVolume, m_BGMFadeOutTime);
    }

    public void OnPlayerTrailHitECG(Vector2 hitPoint)
    {
        StartCoroutine(EndGameRound());
    }

    public void OnScoreChange(int scoreChange)
    {
        UpdateScore(m_score + scoreChange);
    }

    protected override void Update()
    {
        if (!m_isInitialized)
        {
            return;
        }

        base.Update();
    }

    /// <summary>
    /// Score and ad continues reset only for a new round, not on continue.
    /// </summary>
    private void PrepareNewGameRound()
    {
        m_gameManager.OnPrepareNewGameRound();
        m_sceneUIHandler.OnPrepareNewGameRound();
        UpdateScore(0);
        m_adContinueCount = 0;
    }

    private void StartGameRound()
    {
        m_isGameRunning = true;
        m_gameManager.OnStartGameRound();
        m_sceneUIHandler.OnStartGameRound();
        Locator.GetSoundManager().FadeOutGameBGM(m_BGMInGameVolume, m_BGMFadeOutTime);
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, and the round counts go up only after the
    /// delay.
    /// </summary>
    private IEnumerator EndGameRound(bool viaPause = false)
    {
        // Game over. Save and display results
        m_isGameRunning = false;
        m_gameManager.OnEndGameRound();
        yield return new WaitForSecondsRealtime(m_resultsUIDelay);
        ++m_roundsPlayedSinceAppOpen;
        ++GameData.RoundsPlayed;

        // Display result UI
        int finalScore = m_score;
        // The old top score is read before it is overwritten, so the results UI gets the previous
        // best.
        int prevHighScore = GameData.TopScore;
        bool showDoctorsNeverRest = viaPause;
        // With a maximum of 1, the first end allows a continue, and after one continue the count
        // of 1 blocks it.
        bool allowAdContinue = m_adContinueCount < m_gameConstants.MaxAdContinuesPerRound;
        m_sceneUIHandler.OnEndGameRound(finalScore, prevHighScore, showDoctorsNeverRest, m_roundsPlayedSinceAppOpen, GameData.RoundsPlayed, allowAdContinue);

        if (finalScore > prevHighScore)
        {
            GameData.TopScore = finalScore;
        }

        Locator.GetSoundManager().FadeInGameBGM(m_BGMFadeOutTime);

        // Log to leaderboards
        SocialManager sm = Locator.GetSocialManager();
        // The score is posted every round, whether or not it is a new best.
        sm.PostToLeaderboard(finalScore, Leaderboard.top_score);

        // Unlock achievements
        if (!sm.IsAchievementUnlocked(Achievement.i_want_to_live_longer)
            && finalScore >= m_gameConstants.IWantToLiveLongerDuration)
        {
            sm.UnlockAchievement(Achievement.i_want_to_live_longer);
        }

        if (!sm.IsAchievementUnlocked(Achievement.thank_you)
            && finalScore >= m_gameConstants.ThankYouDuration)
        {
            sm.UnlockAchievement(Achievement.thank_you);
        }

        if (!sm.IsAchievementUnlocked(Achievement.you_have_done_so_much_already)
            && finalScore >= m_gameConstants.YouHaveDoneSoMuchAlreadyDuration)
        {
            sm.UnlockAchievement(Achievement.you_have_done_so_much_already);
        }

        if (!sm.IsAchievementUnlocked(Achievement.i_think_i_can_let_go_now)
            && finalScore >= m_gameConstants.IThinkICanLetGoNowDuration)
        {
            sm.UnlockAchievement(Achievement.i_think_i_can_let_go_now);
        }

        // This achievement is based on total rounds played rather than score.
        if (!sm.IsAchievementUnlocked(Achievement.thank_you_for_trying_so_hard)
            && GameData.RoundsPlayed >= m_gameConstants.ThankYouForTryingSoHardPlayCount)
        {
            sm.UnlockAchievement(Achievement.thank_you_for_trying_so_hard);
        }
    }

    /// <summary>
    /// Keeps the stored score and the HUD in step.
    /// </summary>
    private void UpdateScore(int newScore)
    {
        m_score = newScore;
        m_sceneUIHandler.SetHUDScore(newScore);
    }

    [SerializeField] private GameConstants m_gameConstants;

    [Header("Scene references")]
    [SerializeField] private SceneUIHandler m_sceneUIHandler;
    [SerializeField] private GameManager m_gameManager;

    [Header("UI Settings")]
    [Tooltip("Delay showing the results UI when the game ends")]
    [SerializeField] private float m_resultsUIDelay = 1f;

    [Header("Sounds")]
    [SerializeField] private float m_BGMInGameVolume = 0.5f;
    [SerializeField] private float m_BGMFadeOutTime = 0.5f;

    private bool m_isGameRunning = false;
    private int m_score = 0;
    private int m_roundsPlayedSinceAppOpen = 0;
    private int m_adContinueCount = 0;
}
