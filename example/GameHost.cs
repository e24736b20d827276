// The start program's part of the engine host: runs the frames at 60 per second and turns a
// player's commands into the engine's input and application messages, then tells what can be
// seen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Nordarex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Runs the engine one fixed step at a time and turns text-level commands into engine input, so
    /// a console can play the scene that SceneBuilder makes. Frame is the one place time advances:
    /// Click, Tap, Back, Rotate and Resume each end with one Frame, Wait repeats it, and Suspend
    /// and Quit send their messages without stepping. HasQuit is shared state; it is set by Quit
    /// and checked by Frame, Wait and the caller's loop. Describe reads the shown screens and their
    /// visible texts and buttons through IsSeen and IsOnScreen, which test a graphic's pivot
    /// against the canvas rectangle.
    /// </summary>
    public class GameHost
    {
        /// <summary>
        /// The step passed to EngineHost.Step on every Frame; Wait turns seconds into a count of
        /// these steps.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        public Scene Scene { get; private set; }
        /// <summary>
        /// Becomes true only in Quit and never goes back, so Frame will not call Quit twice and
        /// Wait stops early.
        /// </summary>
        public bool HasQuit { get; private set; }

        /// <summary>
        /// The world must exist before SceneBuilder adds objects to it. The first Frame runs before
        /// any command is read, so the scene has had one step before the first description.
        /// </summary>
        public GameHost(int width = 1280, int height = 800)
        {
            EngineHost.NewWorld(width, height);
            Social.ResetStandIn();
            Scene = SceneBuilder.Build();
            Frame();
        }

        public void Frame()
        {
            EngineHost.Step(FrameTime);
            // The HasQuit test keeps this to one Quit even if isQuitting stays true on later
            // frames.
            if (Application.isQuitting && !HasQuit) Quit();
        }

        public void Wait(float seconds)
        {
            // The count is rounded. For example, 0.5 s gives 30 frames, 0.01 s gives 0.6, which
            // rounds to 1 frame, and 0.005 s gives 0.3, which rounds to 0 frames. Zero or a
            // negative time runs nothing.
            for (int i = 0; i < Math.Round(seconds / FrameTime) && !HasQuit; i++) Frame();
        }

        // Pointer down to the button's handlers, then its onClick if it is interactable.
        public bool Click(string name)
        {
            // An unknown name throws ArgumentException, which Program prints as a "?" line.
            if (!Scene.Buttons.TryGetValue(name, out Button button)) throw new ArgumentException("No button named " + name);
            // Shown means three things: the button is active in the hierarchy, its world x scale
            // is positive, and its pivot lies inside the canvas rectangle.
            bool shown = button.gameObject.activeInHierarchy && button.transform.lossyScale.x > 0f
                && IsOnScreen(button.transform.position);
            // A button that is shown but not interactable still gets its pointer-down handlers,
            // but not onClick, and the method returns false. A button that is not shown gets
            // neither.
            bool pressed = shown && button.interactable;
            if (shown)
            {
                foreach (IPointerDownHandler handler in button.gameObject.GetComponentsInChildren<IPointerDownHandler>())
                {
                    // The event data has no EventSystem, so the handlers receive default values.
                    handler.OnPointerDown(new PointerEventData(null));
                }
                if (pressed) button.onClick.Invoke();
            }
            // One frame passes whether or not the press happened.
            Frame();
            return pressed;
        }

        // Pointer down and up on the game area, and a touch at that screen point.
        public void Tap(float? x = null, float? y = null)
        {
            // An omitted coordinate means the screen centre; on 1280x800 a bare tap lands at (640,
            // 400).
            Vector2 point = new Vector2(x ?? UnityEngine.Screen.width / 2f, y ?? UnityEngine.Screen.height / 2f);
            PointerEventData data = new PointerEventData(null) { position = point };
            // The same data object goes to down and then up, so both events carry one position.
            // EngineHost.Touch then reports the same point.
            Scene.InputHandler.OnPointerDown(data);
            Scene.InputHandler.OnPointerUp(data);
            EngineHost.Touch(point);
            Frame();
        }

        public void Back()
        {
            EngineHost.PressKey(KeyCode.Escape);
            Frame();
        }

        public void Rotate()
        {
            // Width and height are swapped, so 1280x800 becomes 800x1280 and a second call
            // restores it.
            EngineHost.SetScreenSize(UnityEngine.Screen.height, UnityEngine.Screen.width);
            Frame();
        }

        // As when the store page opens, and when the player comes back.
        public void Suspend()
        {
            // Focus is lost before the pause. No Frame runs, so the engine stands still until the
            // next command that steps.
            EngineHost.SendApplicationMessage("OnApplicationFocus", false);
            EngineHost.SendApplicationMessage("OnApplicationPause", true);
        }

        public void Resume()
        {
            // Resume is the reverse of Suspend, pause off before focus on, and then one frame
            // runs.
            EngineHost.SendApplicationMessage("OnApplicationPause", false);
            EngineHost.SendApplicationMessage("OnApplicationFocus", true);
            Frame();
        }

        public void Quit()
        {
            // The flag is set before the message, so the Program loop and Wait stop even when the
            // quit comes from inside a frame.
            HasQuit = true;
            EngineHost.SendApplicationMessage("OnApplicationQuit");
        }

        // The screens that are shown, the texts on them that can be seen and their buttons.
        public string Describe()
        {
            List<string> lines = new List<string>();
            // Produces a line like "screen 1280x800 landscape, canvas ..."; the text says portrait
            // when Locator.GetMain() returns null.
            lines.Add("screen " + UnityEngine.Screen.width + "x" + UnityEngine.Screen.height
                + (Locator.GetMain() != null && Locator.GetMain().IsLandscape ? " landscape" : " portrait")
                + ", canvas " + Scene.Canvas.sizeDelta.x + "x" + Scene.Canvas.sizeDelta.y);
            foreach (UIBase screen in Scene.Screens.Where(s => s.IsShown))
            {
                // Runs of whitespace become one space; texts left empty are dropped and the rest
                // are joined with " | ".
                string texts = string.Join(" | ", screen.GetComponentsInChildren<Text>().Where(IsSeen)
                    .Select(t => Regex.Replace(t.text, @"\s+", " ").Trim()).Where(t => t.Length > 0));
                // Buttons appear by their Scene.Buttons key, and only when their target graphic is
                // seen and they sit under this screen.
                string buttons = string.Join(" ", Scene.Buttons.Where(b => IsSeen(b.Value.targetGraphic)
                    && b.Value.transform.IsChildOf(screen.transform)).Select(b => b.Key));
                string line = screen.GetType().Name + ": " + texts + (buttons.Length > 0 ? "  [buttons: " + buttons + "]" : "");
                // TouchUI is reported only as its count of PooledGO children, and is left out
                // entirely when that count is zero.
                if (screen is TouchUI)
                {
                    int ripples = screen.GetComponentsInChildren<PooledGO>().Length;
                    if (ripples == 0) continue;
                    line = "TouchUI: " + ripples + " ripple(s)";
                }
                lines.Add(line);
            }
            // The builder puts exactly one TrailRenderer under PlayerTrail and starts it disabled,
            // so the game line appears only once something enables it.
            TrailRenderer trail = Scene.Trail.GetComponentsInChildren<TrailRenderer>()[0];
            if (trail.enabled)
            {
                // The cast to Vector2 drops z; "F0" rounds the camera x to a whole number.
                lines.Add("game: trail at " + (Vector2)Scene.Trail.CurTrailPos
                    + ", upper line " + Scene.UpperLine.EndPoints.Count + " points, lower line "
                    + Scene.LowerLine.EndPoints.Count + " points, camera x " + Scene.GameCamera.transform.position.x.ToString("F0"));
            }
            return string.Join(Environment.NewLine, lines);
        }

        private bool IsSeen(Graphic graphic)
        {
            // A null graphic, an inactive one, or one with alpha 0 or below counts as unseen.
            if (graphic == null || !graphic.gameObject.activeInHierarchy || graphic.color.a <= 0f) return false;
            Vector3 scale = graphic.transform.lossyScale;
            return scale.x > 0f && scale.y > 0f && IsOnScreen(graphic.transform.position);
        }

        private bool IsOnScreen(Vector3 position)
        {
            // Only the pivot is tested, not the element's extent. Edges count as inside: with a
            // 1280-wide canvas, an x offset of 640 passes and 641 fails.
            Vector2 size = Scene.Canvas.rect.size;
            Vector3 offset = position - Scene.Canvas.position;
            return Math.Abs(offset.x) <= size.x / 2f && Math.Abs(offset.y) <= size.y / 2f;
        }
    }
}
