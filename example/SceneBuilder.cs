// The start program's part of the engine host: builds, in code, the scene that the engine would
// load (objects, components and their serialized references, set by reflection as a loader
// does) and the assets that SoundManager loads from Resources. Text is placeholder; there is
// no art.
using System;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using Nordarex;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds in code a scene that matches a loaded one: GameObjects and components, with private
    /// serialized fields filled through Set, which uses reflection. Sound assets are registered
    /// with EngineHost first, then the game world, then the screens. The SceneUIHandler and
    /// GameSceneMaster are wired after those, because they take references made earlier, and Main
    /// is added last. Scene returns the handles the host needs. Every button made through Button is
    /// keyed by its name in Buttons for GameHost.Click, and the screens are listed in a fixed order
    /// for Describe.
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// Keys are the names given to Button; a second button with the same name would replace the
        /// first.
        /// </summary>
        public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();
        /// <summary>
        /// Filled in the order title, options, credits, in-game, results, touch, which is the order
        /// Describe lists them.
        /// </summary>
        public readonly List<UIBase> Screens = new List<UIBase>();
        public RectTransform Canvas;
        public GameSceneMaster SceneMaster;
        public SceneUIHandler UIHandler;
        public GameManager GameManager;
        public InputHandler InputHandler;
        public PlayerTrailHandler Trail;
        public HeartbeatGenerator UpperLine;
        public HeartbeatGenerator LowerLine;
        public GameConstants Constants;
        public Camera GameCamera;
    }

    public static class SceneBuilder
    {
        /// <summary>
        /// The order of the steps matters: each Set below reads a reference that an earlier step
        /// created.
        /// </summary>
        public static Scene Build()
        {
            Scene scene = new Scene();
            // The assets are registered before any component is added.
            RegisterSoundAssets();
            // One GameConstants instance is shared by GameSceneMaster and ResultsUI.
            scene.Constants = ScriptableObject.CreateInstance<GameConstants>();

            // UI canvas
            GameObject canvasGO = new GameObject("Canvas", typeof(RectTransform));
            scene.Canvas = (RectTransform)canvasGO.transform;
            CanvasScaler scaler = canvasGO.AddComponent<CanvasScaler>();
            // This matches the 1280x800 size GameHost opens with by default.
            scaler.referenceResolution = new Vector2(1280, 800);

            // The game area takes the taps; the game world sits behind the screens.
            RectTransform gameArea = Stretch("GameArea", scene.Canvas);
            scene.InputHandler = gameArea.gameObject.AddComponent<InputHandler>();
            // BuildGame fills scene.GameManager, which the scene master wiring below reads, so it
            // must come first.
            BuildGame(scene);

            TitleUI title = BuildTitle(scene);
            OptionsUI options = BuildOptions(scene);
            CreditsUI credits = BuildCredits(scene);
            InGameUI inGame = BuildInGame(scene);
            ResultsUI results = BuildResults(scene);
            TouchUI touch = BuildTouch(scene);
            scene.Screens.AddRange(new UIBase[] { title, options, credits, inGame, results, touch });

            GameObject handlerGO = new GameObject("SceneUIHandler");
            scene.UIHandler = handlerGO.AddComponent<SceneUIHandler>();
            // Each name must match a field on the component or one of its base types; otherwise
            // Set throws MissingFieldException.
            Set(scene.UIHandler, "m_uiCanvasScaler", scaler);
            Set(scene.UIHandler, "m_titleUI", title);
            Set(scene.UIHandler, "m_optionsUI", options);
            Set(scene.UIHandler, "m_creditsUI", credits);
            Set(scene.UIHandler, "m_inGameUI", inGame);
            Set(scene.UIHandler, "m_resultsUI", results);
            Set(scene.UIHandler, "m_touchUI", touch);

            scene.SceneMaster = new GameObject("GameSceneMaster").AddComponent<GameSceneMaster>();
            Set(scene.SceneMaster, "m_gameConstants", scene.Constants);
            Set(scene.SceneMaster, "m_sceneUIHandler", scene.UIHandler);
            Set(scene.SceneMaster, "m_gameManager", scene.GameManager);

            // The engine starts Main last, once the scene is in place.
            new GameObject("Main").AddComponent<Main>();
            return scene;
        }

        private static void RegisterSoundAssets()
        {
            // The mixer gets three group paths and three parameter names, registered under the
            // path Sound/MasterMixer.
            EngineHost.RegisterAsset("Sound/MasterMixer", new AudioMixer("MasterMixer",
                new[] { "Master", "Master/SFX", "Master/BGM" },
                new[] { "MasterVolume", "SFXVolume", "BGMVolume" }));
            GameObject template = new GameObject("SoundObjectTemplate");
            template.AddComponent<AudioSource>();
            // The template is kept inactive so its own AudioSource is not active in the scene.
            template.SetActive(false);
            EngineHost.RegisterAsset("Sound/SoundObjectTemplate", template);
            CommonSounds sounds = ScriptableObject.CreateInstance<CommonSounds>();
            // The clips are Create(name, samples, channels, rate) with no sample data written. At
            // 44100 Hz, 4410 samples last 0.1 s, 22050 last 0.5 s and 88200 last 2 s, all mono.
            // The music clip is 44100 × 60 samples in stereo, which is 60 s.
            sounds.UIButtonPressClip = AudioClip.Create("UIButtonPress", 4410, 1, 44100, false);
            sounds.HeartBeatClip = AudioClip.Create("HeartBeat", 22050, 1, 44100, false);
            sounds.GameOverClip = AudioClip.Create("GameOver", 88200, 1, 44100, false);
            sounds.GameBGMClip = AudioClip.Create("GameBGM", 44100 * 60, 2, 44100, false);
            EngineHost.RegisterAsset("Sound/CommonSounds", sounds);
        }

        private static void BuildGame(Scene scene)
        {
            GameObject managerGO = new GameObject("GameManager");
            scene.GameManager = managerGO.AddComponent<GameManager>();
            // A null parent puts the game root at the top of the hierarchy rather than under the
            // canvas; it is 1280x800.
            RectTransform root = Rect("GameRoot", null, Vector2.zero, new Vector2(1280, 800));
            // Both lines are children of this root, so moving it moves them together.
            RectTransform scrollRoot = Rect("HorizontalECGRoot", root, Vector2.zero, new Vector2(10, 10));

            // The line heads lead the trail by 300 units; the two levels are 240 apart.
            scene.UpperLine = BuildLine("UpperECG", scrollRoot, new Vector2(300, 120));
            // Both heads sit at x 300 under the scroll root, at y +120 and -120.
            scene.LowerLine = BuildLine("LowerECG", scrollRoot, new Vector2(300, -120));

            GameObject trailGO = new GameObject("PlayerTrail", typeof(RectTransform));
            trailGO.transform.SetParent(root);
            scene.Trail = trailGO.AddComponent<PlayerTrailHandler>();
            // The trail's moving head is a child of PlayerTrail; GameManager gets the handler, and
            // the handler gets the head and the renderer.
            RectTransform trailHead = Rect("TrailHead", trailGO.transform, Vector2.zero, new Vector2(10, 10));
            Set(scene.Trail, "m_verticalRoot", trailHead);
            TrailRenderer trail = trailHead.gameObject.AddComponent<TrailRenderer>();
            // The renderer starts disabled, which also keeps Describe's game line hidden.
            trail.enabled = false;
            Set(scene.Trail, "m_trail", trail);

            RectTransform cameraRect = Stretch("GameCamera", root);
            scene.GameCamera = cameraRect.gameObject.AddComponent<Camera>();
            // An orthographic size is half the view height, so 400 shows 800 units, the height of
            // the game root.
            scene.GameCamera.orthographicSize = 400;

            Set(scene.GameManager, "m_upperHBGenerator", scene.UpperLine);
            Set(scene.GameManager, "m_lowerHBGenerator", scene.LowerLine);
            Set(scene.GameManager, "m_root", root);
            Set(scene.GameManager, "m_horizontalECGRoot", scrollRoot);
            Set(scene.GameManager, "m_inputHandler", scene.InputHandler);
            Set(scene.GameManager, "m_playerTrailHandler", scene.Trail);
            Set(scene.GameManager, "m_gameCamera", scene.GameCamera);
        }

        private static HeartbeatGenerator BuildLine(string name, Transform parent, Vector2 pos)
        {
            // The hierarchy is name > VerticalRoot > (LineHead, FlatlineRoot). The line's
            // LineRenderer sits on the outer rect, and the flatline's own renderer sits on
            // FlatlineRoot, which starts inactive.
            RectTransform lineRect = Rect(name, parent, pos, new Vector2(10, 10));
            HeartbeatGenerator generator = lineRect.gameObject.AddComponent<HeartbeatGenerator>();
            RectTransform verticalRoot = Rect("VerticalRoot", lineRect, Vector2.zero, new Vector2(10, 10));
            GameObject lineHead = Rect("LineHead", verticalRoot, Vector2.zero, new Vector2(10, 10)).gameObject;
            RectTransform flatlineRoot = Rect("FlatlineRoot", verticalRoot, Vector2.zero, new Vector2(10, 10));
            flatlineRoot.gameObject.SetActive(false);
            Set(generator, "m_verticalRoot", verticalRoot);
            Set(generator, "m_lineRenderer", lineRect.gameObject.AddComponent<LineRenderer>());
            Set(generator, "m_lineHead", lineHead);
            Set(generator, "m_flatlineRoot", flatlineRoot);
            Set(generator, "m_flatlineRenderer", flatlineRoot.gameObject.AddComponent<LineRenderer>());
            return generator;
        }

        private static TitleUI BuildTitle(Scene scene)
        {
            TitleUI title = AddScreen<TitleUI>(Screen("TitleUI", scene.Canvas));
            RectTransform root = (RectTransform)title.transform;
            // The anchors stretch it across the title's middle. The width delta of -480 makes it
            // 480 narrower than the parent: 1280 − 480 = 800, at 200 high.
            Image titleImage = Graphic<Image>("TitleImage", root, new Vector2(0, 150), new Vector2(800, 200));
            titleImage.rectTransform.anchorMin = new Vector2(0, 0.5f);
            titleImage.rectTransform.anchorMax = new Vector2(1, 0.5f);
            titleImage.rectTransform.sizeDelta = new Vector2(-480, 200);
            // The method group becomes an Action bound to this TitleUI instance.
            Button start = Button(scene, "Start", root, new Vector2(0, -150), new Vector2(300, 120), "START", title.OnStartBtnClicked);
            Set(title, "m_titleImage", titleImage);
            Set(title, "m_startBtn", start);
            Set(title, "m_startBtnImage", start.targetGraphic);
            // The first Text under a button is the label that Button creates.
            Set(title, "m_startBtnText", start.GetComponentsInChildren<Text>()[0]);
            // Placed at x -400 in an 800-wide image, the highlight's centre sits on the image's
            // left edge.
            Set(title, "m_titleHighlight", Graphic<Image>("TitleHighlight", titleImage.rectTransform, new Vector2(-400, 0), new Vector2(60, 200)));
            return title;
        }

        private static OptionsUI BuildOptions(Scene scene)
        {
            // At the right edge: the first group in view, the second one off screen.
            RectTransform root = RightEdge("OptionsUI", scene.Canvas);
            root.Hide();
            OptionsUI options = AddScreen<OptionsUI>(root);
            // Both groups are anchored to the strip's right edge. Group 1, centred 160 left of it
            // and 260 wide, spans -290 to -30 and so lies in view. Group 2, centred 300 right of
            // it, spans 170 to 430 and lies past the canvas edge.
            RectTransform group1 = Rect("ButtonGroup1", root, new Vector2(-160, 0), new Vector2(260, 600), new Vector2(1, 0.5f));
            RectTransform group2 = Rect("ButtonGroup2", root, new Vector2(300, 0), new Vector2(260, 600), new Vector2(1, 0.5f));
            // The names given here are the words a "click" command uses; the options "Back" is
            // kept apart from "CreditsBack".
            Button(scene, "Options", group1, new Vector2(0, 120), new Vector2(240, 80), "OPTIONS", options.OnOptionsBtnClicked);
            Button(scene, "Leaderboards", group1, new Vector2(0, 20), new Vector2(240, 80), "LEADERBOARDS", options.OnLeaderboardsBtnClicked);
            Button(scene, "Achievements", group1, new Vector2(0, -80), new Vector2(240, 80), "ACHIEVEMENTS", options.OnAchievementsBtnClicked);
            // The BGM and SFX labels start as "BGM: ON" and "SFX: ON"; OptionsUI gets their Text
            // components below.
            Button bgm = Button(scene, "BGM", group2, new Vector2(0, 250), new Vector2(240, 80), "BGM: ON", options.OnBGMBtnClicked);
            Button sfx = Button(scene, "SFX", group2, new Vector2(0, 150), new Vector2(240, 80), "SFX: ON", options.OnSFXBtnClicked);
            Button removeAds = Button(scene, "RemoveAds", group2, new Vector2(0, 50), new Vector2(240, 80), "REMOVE ADS", options.OnRemoveAdsBtnClicked);
            Button restore = Button(scene, "RestorePurchase", group2, new Vector2(0, -50), new Vector2(240, 80), "RESTORE PURCHASES", options.OnRestorePurchaseBtnClicked);
            Button credits = Button(scene, "Credits", group2, new Vector2(0, -150), new Vector2(240, 80), "CREDITS", options.OnCreditsBtnClicked);
            Button back = Button(scene, "Back", group2, new Vector2(0, -250), new Vector2(240, 80), "BACK", options.OnBackBtnClicked);
            // The catcher covers the whole 1280x800 canvas and starts inactive.
            GameObject inputCatcher = Graphic<Image>("InputCatcher", root, Vector2.zero, new Vector2(1280, 800)).gameObject;
            inputCatcher.SetActive(false);
            Set(options, "m_buttonGroup1", group1);
            Set(options, "m_buttonGroup2", group2);
            Set(options, "m_bgmText", bgm.GetComponentsInChildren<Text>()[0]);
            Set(options, "m_sfxText", sfx.GetComponentsInChildren<Text>()[0]);
            Set(options, "m_inputCatcher", inputCatcher);
            Set(options, "m_removeAdsBtn", removeAds);
            Set(options, "m_restorePurchaseBtn", restore);
            Set(options, "m_creditsBtn", credits);
            Set(options, "m_backBtn", back);
            return options;
        }

        private static CreditsUI BuildCredits(Scene scene)
        {
            // CreditsUI gets an overlay, a fixed title, and two empty labels for position and
            // name, filled from the three items given below.
            CreditsUI credits = AddScreen<CreditsUI>(Screen("CreditsUI", scene.Canvas));
            RectTransform root = (RectTransform)credits.transform;
            Set(credits, "m_creditsOverlay", Graphic<Image>("CreditsOverlay", root, Vector2.zero, new Vector2(1280, 800)));
            Set(credits, "m_creditsLabelText", Label("CreditsLabel", root, new Vector2(0, 250), "CREDITS"));
            Set(credits, "m_positionText", Label("Position", root, new Vector2(0, 60), ""));
            Set(credits, "m_nameText", Label("Name", root, new Vector2(0, -20), ""));
            // The button group is inside a RightEdge strip of its own, 160 left of that strip's
            // right edge and 300 below its middle.
            RectTransform group = Rect("ButtonGroup", RightEdge("RightEdge", root), new Vector2(-160, -300), new Vector2(260, 100), new Vector2(1, 0.5f));
            Set(credits, "m_backBtn", Button(scene, "CreditsBack", group, Vector2.zero, new Vector2(240, 80), "BACK", credits.OnBackBtnClicked));
            Set(credits, "m_buttonGroup", group);
            Set(credits, "m_creditsContents", new[]
            {
                new CreditsUI.CreditsItem { Position = "DESIGN", Name = "Designer Placeholder" },
                new CreditsUI.CreditsItem { Position = "PROGRAMMING", Name = "Programmer Placeholder" },
                new CreditsUI.CreditsItem { Position = "ART", Name = "Artist Placeholder" },
            });
            return credits;
        }

        private static InGameUI BuildInGame(Scene scene)
        {
            InGameUI inGame = AddScreen<InGameUI>(Screen("InGameUI", scene.Canvas));
            RectTransform root = (RectTransform)inGame.transform;
            Image grayFade = Graphic<Image>("GrayFade", root, Vector2.zero, Vector2.zero);
            // Stretch sets zero size deltas, so the fade covers the whole screen root.
            Stretch(grayFade.rectTransform);
            Set(inGame, "m_grayFadeImage", grayFade);
            Text score = Label("Score", root, new Vector2(0, -70), "0");
            // Anchored at the top centre, so y -70 places the score 70 below the top edge.
            score.rectTransform.anchorMin = score.rectTransform.anchorMax = new Vector2(0.5f, 1);
            Set(inGame, "m_scoreText", score);
            Button pause = Button(scene, "Pause", root, new Vector2(-80, -70), new Vector2(100, 100), "II", inGame.OnPauseBtnClicked);
            // Anchored at the top-right corner, so (-80, -70) measures from that corner.
            pause.GetComponent<RectTransform>().anchorMin = pause.GetComponent<RectTransform>().anchorMax = Vector2.one;
            Set(inGame, "m_pauseBtn", pause);
            RectTransform tutorial = Rect("Tutorial", root, new Vector2(40, 40), new Vector2(800, 150), Vector2.zero);
            // Anchor and pivot are both bottom-left, so (40, 40) puts the panel's lower-left
            // corner 40 units in from the screen's corner.
            tutorial.pivot = Vector2.zero;
            tutorial.Hide();
            Set(inGame, "m_tutorialRT", tutorial);
            Set(inGame, "m_tutorialText1", Label("TutorialText1", tutorial, Vector2.zero, "TAP TO CHANGE THE TRAIL'S DIRECTION"));
            Text second = Label("TutorialText2", tutorial, Vector2.zero, "KEEP THE TRAIL BETWEEN THE LINES");
            // Both tutorial texts sit at the same spot; only the first starts visible.
            second.rectTransform.Hide();
            Set(inGame, "m_tutorialText2", second);
            Image fader = Graphic<Image>("TutorialFader", tutorial, Vector2.zero, new Vector2(800, 150));
            // At alpha 0 the fader is invisible, and IsSeen counts it as not seen.
            fader.color = new Color(0, 0, 0, 0);
            Set(inGame, "m_tutorialFaderImage", fader);
            return inGame;
        }

        private static ResultsUI BuildResults(Scene scene)
        {
            ResultsUI results = AddScreen<ResultsUI>(Screen("ResultsUI", scene.Canvas));
            RectTransform root = (RectTransform)results.transform;
            Set(results, "m_gameConstants", scene.Constants);

            // Landscape: the result texts in a full-height column, the buttons in a row along the
            // bottom; ResultsUI swaps the two panels' anchors for portrait.
            Image textPanel = Graphic<Image>("ResultTextPanel", root, Vector2.zero, new Vector2(900, 0));
            // With the x anchors equal and the y anchors 0 to 1, the panel is 900 wide and as tall
            // as the screen.
            textPanel.rectTransform.anchorMin = new Vector2(0.5f, 0);
            textPanel.rectTransform.anchorMax = new Vector2(0.5f, 1);
            Set(results, "m_resultTextPanel", textPanel);
            Set(results, "m_scoreText", Label("Score", textPanel.rectTransform, new Vector2(0, 60), "0"));
            // Hidden returns the same Text, so each label can be passed straight to Set.
            Set(results, "m_scoreFlavorText", Hidden(Label("ScoreFlavor", textPanel.rectTransform, new Vector2(0, 60), "")));
            Set(results, "m_highScoreFlavorText", Hidden(Label("HighScoreFlavor", textPanel.rectTransform, new Vector2(0, 250), "NEW RECORD!")));
            Set(results, "m_highScoreText", Hidden(Label("HighScore", textPanel.rectTransform, new Vector2(0, -120), "YOU BEAT YOUR BEST")));
            Set(results, "m_doctorsNeverRestText", Hidden(Label("DoctorsNeverRest", textPanel.rectTransform, new Vector2(0, 320), "DOCTORS NEVER REST")));

            Image buttonPanel = Graphic<Image>("ButtonPanel", root, Vector2.zero, new Vector2(0, 180));
            // The panel spans the bottom edge at 180 high; with its pivot at the bottom centre, y
            // -18 on its buttons is measured from the panel's middle.
            buttonPanel.rectTransform.anchorMin = Vector2.zero;
            buttonPanel.rectTransform.anchorMax = new Vector2(1, 0);
            buttonPanel.rectTransform.pivot = new Vector2(0.5f, 0);
            // The ad button's label starts empty.
            Button ad = Button(scene, "AdContinue", buttonPanel.rectTransform, new Vector2(-300, -18), new Vector2(300, 100), "", results.OnAdContinueBtnClicked);
            Set(results, "m_buttonPanel", buttonPanel);
            Set(results, "m_adContinueBtn", ad);
            Set(results, "m_adContinueText", ad.GetComponentsInChildren<Text>()[0]);
            Set(results, "m_tryAgainBtn", Button(scene, "TryAgain", buttonPanel.rectTransform, new Vector2(100, -18), new Vector2(300, 100), "TRY AGAIN", results.OnTryAgainBtnClicked));
            Set(results, "m_returnToMainMenuBtn", Button(scene, "MainMenu", buttonPanel.rectTransform, new Vector2(420, -18), new Vector2(300, 100), "MAIN MENU", results.OnReturnToMainMenuBtnClicked));

            // These calls produce the button keys "Share"/"NoShare" and "Rate"/"NoRate".
            Dialog(scene, results, root, "share", "Share", "SHARE THE GAME WITH YOUR FRIENDS?", "SHARE", "NO THANKS", results.OnShareBtnClicked, results.OnNoShareBtnClicked);
            Dialog(scene, results, root, "rateGame", "Rate", "ENJOYING THE GAME? RATE IT!", "RATE", "NOT NOW", results.OnRateBtnClicked, results.OnNoRateBtnClicked);
            return results;
        }

        // The share and rate dialogs: an overlay, a question, two buttons; hidden until offered.
        private static void Dialog(Scene scene, ResultsUI results, RectTransform root, string field, string name,
            string question, string yes, string no, Action onYes, Action onNo)
        {
            // The first letter is upper-cased, so "share" becomes "Share" and "rateGame" becomes
            // "RateGame"; the field name must not be empty.
            string cap = char.ToUpper(field[0]) + field.Substring(1);
            Image overlay = Graphic<Image>(name + "Overlay", root, Vector2.zero, new Vector2(1280, 800));
            Text text = Label(name + "Text", root, new Vector2(0, 100), question);
            // This font size overrides the 60 that Label sets.
            text.fontSize = 40;
            Button yesBtn = Button(scene, name, root, new Vector2(-200, -150), new Vector2(300, 100), yes, onYes);
            Button noBtn = Button(scene, "No" + name, root, new Vector2(200, -150), new Vector2(300, 100), no, onNo);
            // All four parts start hidden.
            foreach (Component c in new Component[] { overlay, text, yesBtn, noBtn }) ((RectTransform)c.transform).Hide();
            Set(results, "m_" + field + "Overlay", overlay);
            Set(results, "m_" + field + "Text", text);
            // "Game" is removed only in the button field names. For "rateGame" the fields are
            // m_rateGameOverlay, m_rateGameText, m_rateBtn, m_noRateBtn, m_rateBtnText and
            // m_noRateBtnText.
            Set(results, "m_" + field.Replace("Game", "") + "Btn", yesBtn);
            Set(results, "m_no" + cap.Replace("Game", "") + "Btn", noBtn);
            Set(results, "m_" + field.Replace("Game", "") + "BtnText", yesBtn.GetComponentsInChildren<Text>()[0]);
            Set(results, "m_no" + cap.Replace("Game", "") + "BtnText", noBtn.GetComponentsInChildren<Text>()[0]);
        }

        private static TouchUI BuildTouch(Scene scene)
        {
            RectTransform root = Screen("TouchUI", scene.Canvas);
            // Screen hides every root, and only TouchUI is shown again, so it starts visible.
            root.Show();
            TouchUI touch = AddScreen<TouchUI>(root);
            Image ripple = Graphic<Image>("TouchRipple", root, Vector2.zero, new Vector2(80, 80));
            // The ripple image starts inactive.
            ripple.gameObject.SetActive(false);
            Set(touch, "m_touchImage", ripple);
            return touch;
        }

        // Helpers

        private static RectTransform Rect(string name, Transform parent, Vector2 pos, Vector2 size, Vector2? anchor = null)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            // With false, the values set below are local to the parent. A null parent leaves the
            // object at the top level.
            rt.SetParent(parent, false);
            // When both anchors are one point (the centre by default), sizeDelta is the actual
            // size and pos is the offset from that point.
            rt.anchorMin = rt.anchorMax = anchor ?? new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = pos;
            return rt;
        }

        private static RectTransform Stretch(string name, Transform parent)
        {
            return Stretch(Rect(name, parent, Vector2.zero, Vector2.zero));
        }

        private static RectTransform Stretch(RectTransform rt)
        {
            // Anchors at 0 and 1 with zero deltas make the rect exactly as large as its parent.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
            return rt;
        }

        // A full-height strip whose pivot is on the parent's right edge, so that the local x of
        // what is anchored there is measured from that edge.
        private static RectTransform RightEdge(string name, Transform parent)
        {
            // With a 400 width, a right-edge anchor, y anchors 0 to 1 and the pivot on the right,
            // the strip covers the parent's rightmost 400 units at full height.
            RectTransform rt = Rect(name, parent, Vector2.zero, new Vector2(400, 0), new Vector2(1, 0));
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(1, 0.5f);
            return rt;
        }

        // A screen's root: fills the canvas and starts hidden.
        private static RectTransform Screen(string name, Transform canvas)
        {
            RectTransform root = Stretch(name, canvas);
            root.Hide();
            return root;
        }

        private static T AddScreen<T>(RectTransform root) where T : UIBase
        {
            T screen = root.gameObject.AddComponent<T>();
            // Set searches base types too, so m_uiRoot may be declared on UIBase.
            Set(screen, "m_uiRoot", root);
            return screen;
        }

        private static T Graphic<T>(string name, Transform parent, Vector2 pos, Vector2 size) where T : Graphic
        {
            return Rect(name, parent, pos, size).gameObject.AddComponent<T>();
        }

        private static Text Label(string name, Transform parent, Vector2 pos, string text)
        {
            // Every label starts 600x80 at font size 60; callers change the size after this.
            Text label = Graphic<Text>(name, parent, pos, new Vector2(600, 80));
            label.text = text;
            label.fontSize = 60;
            return label;
        }

        private static Text Hidden(Text text)
        {
            text.rectTransform.Hide();
            return text;
        }

        private static Button Button(Scene scene, string name, Transform parent, Vector2 pos, Vector2 size, string label, Action onClick)
        {
            // The object is named name + "Btn", and its Image is the target graphic that IsSeen
            // checks in Describe.
            Image image = Graphic<Image>(name + "Btn", parent, pos, size);
            Button button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            image.gameObject.AddComponent<ButtonSoundPlayer>();
            Label(name + "Label", image.rectTransform, Vector2.zero, label).fontSize = 40;
            // The lambda adapts the Action to the listener type onClick takes.
            button.onClick.AddListener(() => onClick());
            // The button is registered under the bare name; a name used twice keeps only the later
            // button.
            scene.Buttons[name] = button;
            return button;
        }

        // Sets a serialized field as the scene loader would.
        public static void Set(object target, string field, object value)
        {
            // The search walks from the runtime type up through its base types, asking only for
            // fields each type declares, because private fields of a base class are not returned
            // when asking on a derived type. The most derived match wins. If a value does not fit
            // the field's type, SetValue throws.
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
