// Stand-in for the game engine (not the engine itself): objects, components and the scene's
// hierarchy, kept in one world that the host (EngineHost) runs frame by frame. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool m_destroyed;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.m_destroyed;
            bool bNull = ReferenceEquals(b, null) || b.m_destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public static implicit operator bool(Object o) { return o != null; }

        public static T Instantiate<T>(T original) where T : Object
        {
            // The copy keeps the original's name here; the engine appends (Clone) to it.
            if (original is GameObject go) return (T)(Object)go.Clone(null);
            if (original is Component c) return (T)(Object)c.gameObject.Clone(null).GetComponent(c.GetType());
            // Any other object is copied shallowly, so its reference fields are shared with the
            // original; the engine gives the copy its own serialized lists and arrays.
            return (T)original.MemberwiseClone();
        }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // Destruction happens at once here, OnDestroy included; the engine waits until the end
            // of the current frame, so code after Destroy still sees the object alive there.
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.m_destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in World.Objects.ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                {
                    if (c is T t) return t;
                }
            }
            return null;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_activeSelf = true;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            World.Objects.Add(this);
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            m_components.Add(transform);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform)) AddComponent(type);
            }
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get { return m_activeSelf && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            // Activation only awakes behaviours not yet awake, and nothing is sent on
            // deactivation, whereas the engine sends OnEnable and OnDisable on SetActive.
            if (activeInHierarchy) AwakeTree();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }
            if (type == typeof(RectTransform))
            {
                if (!(transform is RectTransform)) ReplaceTransform(new RectTransform());
                return transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb)
            {
                World.Behaviours.Add(mb);
                if (activeInHierarchy) mb.DoAwake();
            }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            return m_components.FirstOrDefault(c => type.IsInstanceOfType(c));
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        internal void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(m_components.OfType<T>());
            foreach (Transform child in transform.m_children)
            {
                child.gameObject.CollectInChildren(found, includeInactive);
            }
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb) mb.DoDestroy();
            m_components.Remove(c);
            c.m_destroyed = true;
        }

        internal void DestroyNow()
        {
            foreach (Transform child in transform.m_children.ToList()) child.gameObject.DestroyNow();
            foreach (Component c in m_components.ToList()) RemoveComponent(c);
            transform.SetParent(null);
            World.Objects.Remove(this);
            m_destroyed = true;
        }

        internal void AwakeTree()
        {
            foreach (MonoBehaviour mb in m_components.OfType<MonoBehaviour>().ToList()) mb.DoAwake();
            foreach (Transform child in transform.m_children.ToList())
            {
                if (child.gameObject.activeSelf) child.gameObject.AwakeTree();
            }
        }

        private void ReplaceTransform(Transform replacement)
        {
            Transform old = transform;
            replacement.gameObject = this;
            replacement.m_parent = old.m_parent;
            replacement.localPosition = old.localPosition;
            replacement.m_localScale = old.m_localScale;
            replacement.m_children.AddRange(old.m_children);
            foreach (Transform child in old.m_children) child.m_parent = replacement;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = replacement;
            m_components[m_components.IndexOf(old)] = replacement;
            transform = replacement;
        }

        // A copy of this object, its components' field values and its children. References to
        // objects inside the copied tree point at their copies, as the engine does.
        internal GameObject Clone(Transform parent)
        {
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy = CloneTree(parent, map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component source && !(source is Transform)) CopyFields(source, (Component)pair.Value, map);
            }
            if (copy.activeInHierarchy) copy.AwakeTree();
            return copy;
        }

        private GameObject CloneTree(Transform parent, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.m_activeSelf = false;
            map[this] = copy;
            map[transform] = copy.transform;
            transform.CopyLayoutTo(copy.transform);
            copy.transform.m_parent = parent;
            if (parent != null) parent.m_children.Add(copy.transform);
            foreach (Component c in m_components)
            {
                if (c is Transform) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                copy.m_components.Add(cc);
                if (cc is MonoBehaviour mb) World.Behaviours.Add(mb);
                map[c] = cc;
            }
            foreach (Transform child in transform.m_children) child.gameObject.CloneTree(copy.transform, map);
            copy.m_activeSelf = m_activeSelf;
            return copy;
        }

        private static void CopyFields(Component source, Component target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != null; t = t.BaseType)
            {
                // Every instance field is copied, private and non-serialized ones too, and a list
                // or array outside the tree is shared by reference; the engine copies only
                // serialized fields and gives the copy its own lists and arrays.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(source);
                    if (value != null && map.TryGetValue(value, out object mapped)) value = mapped;
                    f.SetValue(target, value);
                }
            }
            if (source is Behaviour b) ((Behaviour)target).enabled = b.enabled;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            instance.name = typeof(T).Name;
            // Only OnEnable is invoked here; the engine sends Awake before OnEnable to a new
            // ScriptableObject.
            MethodInfo onEnable = MonoBehaviour.FindMessage(typeof(T), "OnEnable", 0);
            if (onEnable != null) onEnable.Invoke(instance, null);
            return instance;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }

    public class UnassignedReferenceException : Exception
    {
        public UnassignedReferenceException(string message) : base(message) { }
    }
}
