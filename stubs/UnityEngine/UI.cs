// Stand-in for the game engine (not the engine itself): the UI components and their events,
// kept as data; nothing is drawn. Pointer events are sent by the host.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_listeners.Add(call); }
        public void RemoveAllListeners() { m_listeners.Clear(); }
        public void Invoke() { foreach (UnityAction call in m_listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public enum OriginHorizontal { Left, Right }
        public float fillAmount = 1f;
        public int fillOrigin;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
    }

    /// <summary>
    /// Nothing in this stub Button invokes onClick or checks interactable; Unity's Button invokes
    /// onClick on a pointer click or submit while interactable.
    /// </summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class CanvasScaler : MonoBehaviour
    {
        private Vector2 m_referenceResolution = new Vector2(800, 600);

        // The canvas lays itself out at the reference resolution.
        public Vector2 referenceResolution
        {
            get { return m_referenceResolution; }
            // Here the setter sizes the canvas rect directly; Unity's CanvasScaler instead derives
            // a scale factor from the screen size.
            set
            {
                m_referenceResolution = value;
                if (transform is RectTransform rt) rt.sizeDelta = value;
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }
}
