using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using Facebook.Unity;
using Nordarex;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Each test starts a fresh world of the engine stand-in with its own save file, and drives the
    // scene that the start program builds.
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// The GUID gives each test its own prefs file, so saves from one test never reach another.
        /// </summary>
        private readonly string m_prefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");
        private readonly TextWriter m_console = Console.Out;
        protected readonly StringWriter Output = new StringWriter();
        protected GameHost Host;
        private int m_dir;

        protected GameTest()
        {
            Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", m_prefsFile);
            Advertisement.StandInReady = true;
            Advertisement.StandInNotReadyPlacements.Clear();
            Advertisement.StandInNextResult = ShowResult.Finished;
            FB.StandInNextAnswer = FB.StandInAnswer.Posted;
            UnityEngine.Random.InitState(3);
            Console.SetOut(Output);
            Host = new GameHost();
        }

        public void Dispose()
        {
            Console.SetOut(m_console);
            File.Delete(m_prefsFile);
        }

        protected void Restart()
        {
            // The old host quits before the new one is built, and the environment variable still
            // names the same prefs file.
            Host.Quit();
            Host = new GameHost();
        }

        protected Scene Scene { get { return Host.Scene; } }
        /// <summary>
        /// Single throws unless exactly one screen of type T exists.
        /// </summary>
        protected T Screen<T>() where T : UIBase { return Scene.Screens.OfType<T>().Single(); }
        protected GameDataManager Data { get { return (GameDataManager)Locator.GetDataManager(); } }

        protected Text Text(string screen, string name)
        {
            // Matches the screen by exact runtime type name and the text by object name, including
            // inactive children; throws unless exactly one of each matches.
            return Scene.Screens.Single(s => s.GetType().Name == screen).GetComponentsInChildren<Text>(true).Single(t => t.name == name);
        }

        protected bool Seen(string screen, string text)
        {
            // A line counts only if it starts with the screen name plus a colon; the text may
            // appear anywhere on that line.
            return Host.Describe().Split('\n').Any(l => l.StartsWith(screen + ":") && l.Contains(text));
        }

        /// <summary>
        /// DeclaredOnly finds only fields declared on that exact type, so the loop climbs the base
        /// types to reach private fields of ancestors; only non-public instance fields are found.
        /// </summary>
        protected static object Field(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(target);
            }
            throw new MissingFieldException(name);
        }

        protected static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        protected bool Playing(string clip)
        {
            return Locator.GetSoundManager().GetComponentsInChildren<AudioSource>().Any(a => a.isPlaying && a.clip != null && a.clip.name == clip);
        }

        // From the title: Start, then wait until the HUD has faded in.
        protected void StartRound()
        {
            Host.Wait(3.5f);
            Assert.True(Host.Click("Start"));
            Host.Wait(2.5f);
            // With direction 0, Fly's first wanted turn always taps and sets direction 1; if it
            // wanted -1, the next iteration taps again to reach -1.
            m_dir = 0;
        }

        protected bool ResultsShown { get { return Screen<ResultsUI>().IsShown; } }

        protected void WaitForResults(float maxSeconds = 60f)
        {
            // 60 iterations per second, so the default allows 3600 frames; the loop stops early
            // once results show.
            for (int i = 0; i < maxSeconds * 60 && !ResultsShown; i++) Host.Frame();
            Host.Wait(1.5f);
        }

        // Steers the trail toward the middle of the gap ahead; a tap turns right -> up -> down -> up.
        protected void Fly(float seconds)
        {
            for (int i = 0; i < seconds * 60 && !ResultsShown; i++)
            {
                Vector2 p = Scene.Trail.CurTrailPos;
                // Looks 150 units ahead; the highest lower-line end point there, or -120 if none.
                float low = Scene.LowerLine.EndPoints.Where(e => e.x > p.x && e.x < p.x + 150).Select(e => e.y).DefaultIfEmpty(-120).Max();
                float high = Scene.UpperLine.EndPoints.Where(e => e.x > p.x && e.x < p.x + 150).Select(e => e.y).DefaultIfEmpty(120).Min();
                // Both bounds are clamped to [-120, 120] and averaged: low -40 and high 80 give a
                // target of 20.
                float target = (Math.Max(low, -120) + Math.Min(high, 120)) / 2f;
                // Within 3 units of the target the current direction is kept, so the trail does
                // not tap on every frame.
                int want = p.y < target - 3 ? 1 : p.y > target + 3 ? -1 : m_dir;
                if (want != m_dir && want != 0)
                {
                    Host.Tap();
                    m_dir = m_dir == 1 ? -1 : 1;
                    // A tap iteration runs no frame here but still counts against the seconds
                    // budget.
                    continue;
                }
                Host.Frame();
            }
        }
    }
}
