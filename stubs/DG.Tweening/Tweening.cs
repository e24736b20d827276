// Small working replacement for the tweening library DG.Tweening (not the library itself), written
// from the project's calls: values change frame by frame, driven by a behaviour this replacement
// creates in the engine stand-in's world, and the callbacks fire as the project expects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only five eases exist in this stub, unlike DOTween's much larger Ease set; Unset falls to
    /// the OutQuad curve in Evaluate.
    /// </summary>
    public enum Ease { Unset, Linear, OutQuad, OutCirc, OutBack }

    public static class DOTween
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();
        private static TweenDriver s_driver;

        public static Sequence Sequence()
        {
            Sequence sequence = new Sequence();
            Register(sequence);
            return sequence;
        }

        internal static void Register(Tween tween)
        {
            // A fresh world has no driver yet: the tweens of the old one are dropped with it.
            if (s_driver == null)
            {
                s_tweens.Clear();
                s_driver = new GameObject("[DOTween]").AddComponent<TweenDriver>();
            }
            tween.m_createdFrame = Time.frameCount;
            s_tweens.Add(tween);
        }

        internal static void Unregister(Tween tween) { s_tweens.Remove(tween); }

        // Tweens update in the order they were created; a new one plays from the next frame.
        internal static void UpdateAll(float deltaTime)
        {
            foreach (Tween tween in s_tweens.ToList())
            {
                if (!tween.m_killed && tween.m_createdFrame != Time.frameCount) tween.Advance(deltaTime);
            }
            s_tweens.RemoveAll(t => t.m_killed);
        }

        internal static int ForTarget(object target, Action<Tween> action)
        {
            List<Tween> found = s_tweens.Where(t => !t.m_killed && ReferenceEquals(t.target, target)).ToList();
            found.ForEach(action);
            return found.Count;
        }
    }

    internal class TweenDriver : MonoBehaviour
    {
        private void Update() { DOTween.UpdateAll(Time.deltaTime); }
    }

    public abstract class Tween
    {
        public object target;
        public bool isBackwards;

        internal float m_duration;
        internal int m_loops = 1;
        internal int m_completedLoops;
        internal float m_position;
        internal bool m_isPlaying = true;
        internal bool m_playCallbackPending = true;
        internal bool m_autoKill = true;
        internal bool m_killed;
        internal bool m_complete;
        internal bool m_started;
        internal bool m_fresh = true;
        internal int m_createdFrame;
        internal Sequence m_parent;
        internal float m_overshoot = 1.70158f;
        internal Ease m_ease = Ease.OutQuad;
        internal TweenCallback m_onPlay, m_onComplete, m_onRewind, m_onStepComplete;

        internal virtual void Startup() { }

        internal void EnsureStarted()
        {
            if (m_started) return;
            m_started = true;
            Startup();
        }

        // Puts the tween at position 'to' within its loop, coming from 'from'.
        internal abstract void ApplyTime(float from, float to, bool withCallbacks);

        internal bool IsAtStart { get { return m_position <= 0f && m_completedLoops == 0 && !m_complete; } }

        internal void Fire(TweenCallback callback) { callback?.Invoke(); }

        internal void SetPlaying(bool playing)
        {
            m_playCallbackPending = false;
            if (playing == m_isPlaying) return;
            m_isPlaying = playing;
            if (playing) Fire(m_onPlay);
        }

        internal void Advance(float deltaTime)
        {
            if (!m_isPlaying || m_killed || m_parent != null) return;
            if (m_playCallbackPending)
            {
                m_playCallbackPending = false;
                Fire(m_onPlay);
                if (m_killed || !m_isPlaying) return;
            }
            EnsureStarted();
            if (isBackwards) StepBackward(deltaTime);
            else StepForward(deltaTime);
        }

        private void StepForward(float deltaTime)
        {
            float remaining = deltaTime;
            while (true)
            {
                float to = m_position + remaining;
                if (to < m_duration)
                {
                    float from = m_position;
                    m_position = to;
                    ApplyTime(from, to, true);
                    return;
                }
                remaining = to - m_duration;
                float start = m_position;
                m_position = m_duration;
                ApplyTime(start, m_duration, true);
                if (m_killed) return;
                bool last = m_loops != -1 && m_completedLoops + 1 >= m_loops;
                if (last)
                {
                    m_complete = true;
                    m_isPlaying = false;
                }
                Fire(m_onStepComplete);
                if (m_killed) return;
                if (last)
                {
                    Fire(m_onComplete);
                    if (m_autoKill && m_complete) Kill(false);
                    return;
                }
                if (!m_isPlaying || m_position != m_duration) return;
                m_completedLoops++;
                m_position = 0f;
                ApplyTime(m_duration, 0f, false);
                m_fresh = true;
                if (m_duration <= 0f) return;
            }
        }

        private void StepBackward(float deltaTime)
        {
            float from = m_position;
            m_position = Math.Max(0f, m_position - deltaTime);
            m_complete = false;
            ApplyTime(from, m_position, true);
            if (m_killed || m_position > 0f) return;
            m_completedLoops = 0;
            m_isPlaying = false;
            Fire(m_onRewind);
        }

        internal void DoRewind()
        {
            bool wasAtStart = IsAtStart;
            m_playCallbackPending = false;
            m_isPlaying = false;
            float from = m_position;
            m_position = 0f;
            m_completedLoops = 0;
            m_complete = false;
            if (!wasAtStart) ApplyTime(from, 0f, false);
            m_fresh = true;
            if (!wasAtStart) Fire(m_onRewind);
        }

        internal void DoComplete()
        {
            if (m_loops == -1 || m_complete) return;
            EnsureStarted();
            float from = m_position;
            m_position = m_duration;
            m_completedLoops = Math.Max(0, m_loops - 1);
            m_complete = true;
            m_isPlaying = false;
            m_playCallbackPending = false;
            ApplyTime(from, m_duration, true);
            if (m_killed) return;
            Fire(m_onStepComplete);
            Fire(m_onComplete);
            if (m_autoKill && m_complete) Kill(false);
        }

        internal void DoGoto(float time, bool andPlay)
        {
            EnsureStarted();
            float total = m_loops == -1 ? float.MaxValue : m_duration * m_loops;
            time = Mathf.Clamp(time, 0f, total);
            int loop = m_duration > 0f ? Math.Min((int)(time / m_duration), m_loops == -1 ? int.MaxValue : m_loops - 1) : 0;
            float from = loop == m_completedLoops ? m_position : (loop > m_completedLoops ? 0f : m_duration);
            m_completedLoops = loop;
            m_position = time - loop * m_duration;
            m_complete = time >= total;
            ApplyTime(from, m_position, false);
            SetPlaying(andPlay && !m_complete);
        }

        internal void Kill(bool complete)
        {
            if (m_killed) return;
            if (complete) DoComplete();
            m_killed = true;
            m_isPlaying = false;
            OnKilled();
        }

        internal virtual void OnKilled() { }

        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.OutCirc:
                    return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.OutBack:
                    float u = t - 1f;
                    return u * u * ((overshoot + 1f) * u + overshoot) + 1f;
                default:
                    return -t * (t - 2f);
            }
        }
    }

    public class Tweener : Tween
    {
        private readonly Func<Vector3> m_getter;
        private readonly Action<Vector3> m_setter;
        private Vector3 m_start;
        private Vector3 m_end;
        private Vector3 m_punch;
        private int m_vibrato;
        private bool m_isPunch;
        internal bool m_isRelative;
        internal bool m_isSpeedBased;

        internal Tweener(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
        {
            this.target = target;
            m_getter = getter;
            m_setter = setter;
            m_end = end;
            m_duration = duration;
            DOTween.Register(this);
        }

        internal static Tweener Punch(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 punch, float duration, int vibrato)
        {
            Tweener t = new Tweener(target, getter, setter, Vector3.zero, duration);
            t.m_isPunch = true;
            t.m_punch = punch;
            t.m_vibrato = vibrato;
            return t;
        }

        // The start value is read when the tween first starts and kept for rewinds and restarts.
        internal override void Startup()
        {
            m_start = m_getter();
            if (m_isPunch) m_end = m_start;
            else if (m_isRelative) m_end = m_start + m_end;
            if (m_isSpeedBased && m_duration > 0f) m_duration = (m_end - m_start).magnitude / m_duration;
        }

        internal void MakeFrom()
        {
            m_started = true;
            m_start = m_end;
            m_end = m_getter();
            m_setter(m_start);
        }

        internal override void ApplyTime(float from, float to, bool withCallbacks)
        {
            if (!m_started) return;
            float t = m_duration > 0f ? Mathf.Clamp01(to / m_duration) : 1f;
            if (m_isPunch)
            {
                float swing = (float)Math.Sin(Math.PI * t * (m_vibrato + 1)) * (m_vibrato == 0 ? 1f : 1f - t);
                m_setter(t >= 1f ? m_start : m_start + m_punch * swing);
                return;
            }
            m_setter(t >= 1f ? m_end : m_start + (m_end - m_start) * Evaluate(m_ease, t, m_overshoot));
        }
    }

    public sealed class Sequence : Tween
    {
        private class Item
        {
            public float start;
            public Tween tween;
            public TweenCallback callback;
            /// <summary>
            /// This span counts a nested tween's loops, but Tweener.ApplyTime clamps to a single
            /// pass. So in this stub, a nested Tweener with duration 1 and loops 2 plays once, then
            /// holds its end value for the second second, unlike DOTween, where nested loops play
            /// out.
            /// </summary>
            public float Duration { get { return tween == null ? 0f : tween.m_duration * Math.Max(1, tween.m_loops); } }
        }

        private readonly List<Item> m_items = new List<Item>();
        private float m_lastStart;

        internal Sequence() { }

        public Sequence Append(Tween tween) { return Insert(m_duration, tween); }
        public Sequence Join(Tween tween) { return Insert(m_lastStart, tween); }

        public Sequence AppendInterval(float interval)
        {
            m_lastStart = m_duration;
            m_duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            m_lastStart = m_duration;
            return InsertCallback(m_duration, callback);
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            AddItem(new Item { start = atPosition, callback = callback });
            return this;
        }

        private Sequence Insert(float atPosition, Tween tween)
        {
            DOTween.Unregister(tween);
            tween.m_parent = this;
            m_lastStart = atPosition;
            AddItem(new Item { start = atPosition, tween = tween });
            return this;
        }

        private void AddItem(Item item)
        {
            // Kept in time order; items at the same time stay in the order they were added.
            int index = m_items.FindLastIndex(i => i.start <= item.start) + 1;
            m_items.Insert(index, item);
            m_duration = Math.Max(m_duration, item.start + item.Duration);
        }

        internal override void ApplyTime(float from, float to, bool withCallbacks)
        {
            bool fresh = m_fresh;
            if (to >= from)
            {
                m_fresh = false;
                foreach (Item item in m_items.ToList())
                {
                    if (m_killed) return;
                    float end = item.start + item.Duration;
                    bool reached = to >= item.start && (fresh ? from <= end : from < end);
                    if (!reached) continue;
                    if (item.callback != null)
                    {
                        if (withCallbacks) item.callback();
                        continue;
                    }
                    Tween nested = item.tween;
                    nested.EnsureStarted();
                    float local = to >= end ? item.Duration : to - item.start;
                    nested.ApplyTime(nested.m_position, local, withCallbacks);
                    nested.m_position = local;
                    if (withCallbacks && to >= end) nested.Fire(nested.m_onComplete);
                }
            }
            else
            {
                for (int i = m_items.Count - 1; i >= 0 && i < m_items.Count; i--)
                {
                    if (m_killed) return;
                    Item item = m_items[i];
                    float end = item.start + item.Duration;
                    if (from < item.start || to > end) continue;
                    if (item.callback != null)
                    {
                        if (withCallbacks && from > item.start) item.callback();
                        continue;
                    }
                    if (!item.tween.m_started) continue;
                    float local = to <= item.start ? 0f : to - item.start;
                    item.tween.ApplyTime(item.tween.m_position, local, withCallbacks);
                    item.tween.m_position = local;
                }
            }
        }

        internal override void OnKilled()
        {
            foreach (Item item in m_items)
            {
                if (item.tween != null) item.tween.m_killed = true;
            }
        }
    }

    public class WaitForTweenCompletion : CustomYieldInstruction
    {
        private readonly Tween m_tween;
        internal WaitForTweenCompletion(Tween tween) { m_tween = tween; }
        public override bool keepWaiting { get { return m_tween != null && !m_tween.m_killed && !m_tween.m_complete; } }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_ease = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.m_ease = ease; t.m_overshoot = overshoot; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.m_loops = loops == 0 ? 1 : loops; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.m_autoKill = autoKillOnCompletion; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { ((Tweener)(Tween)t).m_isSpeedBased = isSpeedBased; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { ((Tweener)(Tween)t).m_isRelative = isRelative; return t; }
        public static T From<T>(this T t) where T : Tweener { t.MakeFrom(); return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.m_onPlay = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_onComplete = action; return t; }
        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { t.m_onRewind = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_onStepComplete = action; return t; }
    }

    // Control: each does nothing on a null or killed tween.
    public static class TweenExtensions
    {
        private static bool Alive(Tween t) { return t != null && !t.m_killed; }

        public static T Play<T>(this T t) where T : Tween
        {
            if (!Alive(t) || t.m_isPlaying) return t;
            if (t.isBackwards ? t.IsAtStart : t.m_complete) return t;
            t.SetPlaying(true);
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (Alive(t)) t.SetPlaying(false);
            return t;
        }

        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (!Alive(t)) return;
            t.DoRewind();
            t.isBackwards = false;
            if (!t.m_killed) t.SetPlaying(true);
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (Alive(t)) t.DoRewind();
        }

        public static void PlayBackwards(this Tween t)
        {
            if (!Alive(t)) return;
            t.isBackwards = true;
            if (!t.IsAtStart) t.SetPlaying(true);
        }

        public static void Complete(this Tween t)
        {
            if (Alive(t)) t.DoComplete();
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (Alive(t)) t.Kill(complete);
        }

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (Alive(t)) t.DoGoto(to, andPlay);
        }

        public static bool IsPlaying(this Tween t) { return Alive(t) && t.m_isPlaying; }
        public static bool IsComplete(this Tween t) { return Alive(t) && t.m_complete; }

        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (!Alive(t)) return 0f;
            return (includeLoops ? t.m_completedLoops * t.m_duration : 0f) + t.m_position;
        }

        public static CustomYieldInstruction WaitForCompletion(this Tween t) { return new WaitForTweenCompletion(t); }
    }

    // Tweens on a target, and control of the running tweens whose target it is.
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return new Tweener(target, () => new Vector3(target.color.a, 0f), v =>
            {
                Color c = target.color;
                c.a = v.x;
                target.color = c;
            }, new Vector3(endValue, 0f), duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return new Tweener(target, () => new Vector3(target.fillAmount, 0f), v => target.fillAmount = Mathf.Clamp01(v.x), new Vector3(endValue, 0f), duration);
        }

        /// <summary>
        /// Here and in the next two moves, snapping is ignored in this stub, unlike DOTween, where
        /// true rounds the moved value to whole numbers.
        /// </summary>
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Move(target, true, 0, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Move(target, true, 1, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Move(target, false, 1, endValue, duration);
        }

        // One axis (0 x, 1 y) of the local or world position.
        private static Tweener Move(Transform target, bool local, int axis, float endValue, float duration)
        {
            Func<Vector3> get = () => local ? target.localPosition : target.position;
            return new Tweener(target, () => new Vector3(axis == 0 ? get().x : get().y, 0f), v =>
            {
                Vector3 p = get();
                if (axis == 0) p.x = v.x;
                else p.y = v.x;
                if (local) target.localPosition = p;
                else target.position = p;
            }, new Vector3(endValue, 0f), duration);
        }

        /// <summary>
        /// Elasticity is ignored in this stub, unlike DOTween, where it sets how far the scale
        /// swings back past its start. Here the swing is a sine of vibrato + 1 half-waves that
        /// fades to the start value.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Tweener.Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato);
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.ForTarget(target, t => t.Kill(complete)); }
        public static int DOPause(this Component target) { return DOTween.ForTarget(target, t => t.SetPlaying(false)); }
        public static int DOPlay(this Component target) { return DOTween.ForTarget(target, t => t.Play()); }
        public static int DOComplete(this Component target) { return DOTween.ForTarget(target, t => t.DoComplete()); }
    }
}
