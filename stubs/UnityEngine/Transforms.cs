// Stand-in for the game engine (not the engine itself): positions in the hierarchy, with no
// rotation. World position = parent's position + parent's world scale x local position. A rect
// transform's local position is its anchor reference point in the parent's rect plus its
// anchoredPosition.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Vector3 m_localPosition;
        internal Vector3 m_localScale = Vector3.one;
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value); }
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.m_parent)
            {
                if (t == other) return true;
            }
            return false;
        }

        public virtual Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return position + Vector3.Scale(lossyScale, point);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 scale = lossyScale;
            Vector3 d = point - position;
            return new Vector3(Divide(d.x, scale.x), Divide(d.y, scale.y), Divide(d.z, scale.z));
        }

        private static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

        public void Translate(Vector3 translation)
        {
            position = position + translation;
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = newParent;
            if (newParent != null) newParent.m_children.Add(this);
            if (worldPositionStays) position = world;
            if (gameObject != null && gameObject.activeInHierarchy) gameObject.AwakeTree();
        }

        internal virtual void CopyLayoutTo(Transform other)
        {
            other.localPosition = localPosition;
            other.m_localScale = m_localScale;
        }
    }

    /// <summary>
    /// Unlike Unity's Rect, which also offers x, y, center and Contains, this stub has only min and
    /// size with max, width and height derived from them.
    /// </summary>
    public struct Rect
    {
        public Vector2 min;
        public Vector2 size;
        public Rect(Vector2 min, Vector2 size) { this.min = min; this.size = size; }
        public Vector2 max { get { return min + size; } }
        public float width { get { return size.x; } }
        public float height { get { return size.y; } }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        private float m_z;

        // The point in the parent's rect that anchoredPosition is measured from: the pivot's
        // place in the anchors' box.
        private Vector2 AnchorReference()
        {
            RectTransform parentRect = parent as RectTransform;
            if (parentRect == null) return Vector2.zero;
            Rect r = parentRect.rect;
            return r.min + Vector2.Scale(r.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot));
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = AnchorReference() + anchoredPosition;
                return new Vector3(p.x, p.y, m_z);
            }
            set
            {
                anchoredPosition = (Vector2)value - AnchorReference();
                m_z = value.z;
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public Rect rect
        {
            get
            {
                RectTransform parentRect = parent as RectTransform;
                Vector2 parentSize = parentRect == null ? Vector2.zero : parentRect.rect.size;
                Vector2 size = sizeDelta + Vector2.Scale(parentSize, anchorMax - anchorMin);
                return new Rect(-Vector2.Scale(pivot, size), size);
            }
        }

        internal override void CopyLayoutTo(Transform other)
        {
            RectTransform rt = (RectTransform)other;
            rt.sizeDelta = sizeDelta;
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.anchoredPosition = anchoredPosition;
            rt.m_z = m_z;
            rt.m_localScale = m_localScale;
        }
    }
}
