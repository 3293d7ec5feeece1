// Stand-in for the Unity engine: objects, components and the scene graph (no scene file: Find
// creates what a scene would hold).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other ? this == other : base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        public static void Destroy(Object obj) { if (obj) Engine.pendingDestroy.Add(obj); }

        public static GameObject Instantiate(GameObject original) { return Instantiate(original, null); }
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<object, object>();
            GameObject clone = original.CloneTree(map, parent);
            clone.name = original.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c) Engine.CopyFields(c, (Component)pair.Value, map);
            foreach (var pair in map)
                if (pair.Value is MonoBehaviour mb) mb.Refresh();
            return clone;
        }
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject go) return Instantiate(go, parent) as T;
            var c = original as Component;
            return Instantiate(c.gameObject, parent).GetComponent(c.GetType()) as T;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset;
        bool active = true;
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, where Unity gives a plain Transform to
            // objects outside a canvas.
            transform = new RectTransform();
            Attach(transform);
            Engine.roots.Add(transform);
        }
        /// <summary>A prefab or loaded asset: never in the scene, so none of its scripts run.</summary>
        public static GameObject CreateAsset(string name) { var go = new GameObject(name); go.asset = true; Engine.roots.Remove(go.transform); return go; }

        internal bool IsAsset { get { var t = transform; while (t.parent != null) t = t.parent; return t.gameObject.asset; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return !destroyed && !IsAsset && ActiveUp(); } }
        internal bool ActiveUp() { return active && (transform.parent == null || transform.parent.gameObject.ActiveUp()); }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            foreach (var mb in transform.Walk().SelectMany(t => t.gameObject.components).OfType<MonoBehaviour>().ToList()) mb.Refresh();
        }

        void Attach(Component c) { c.gameObject = this; components.Add(c); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb) { Engine.behaviours.Add(mb); mb.Refresh(); }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            // Engine and asset components are part of the scene's objects; project scripts are not.
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type.Assembly.GetName().Name != Engine.ProjectAssembly)
                return AddComponent(type);
            return null;
        }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // Only top-level objects are searched, and an inactive one can be returned; Unity
            // searches the whole scene and returns only active objects.
            foreach (var t in Engine.roots) if (!t.gameObject.destroyed && t.gameObject.tag == tag) return t.gameObject;
            return null;
        }

        internal GameObject CloneTree(Dictionary<object, object> map, Transform parent)
        {
            var clone = new GameObject(name) { tag = tag, active = active };
            map[this] = clone;
            map[transform] = clone.transform;
            clone.transform.CopyFrom(transform);
            if (parent != null) clone.transform.SetParent(parent, false);
            foreach (var c in components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.Attach(nc);
                if (nc is MonoBehaviour mb) Engine.behaviours.Add(mb);
                map[c] = nc;
            }
            foreach (Transform child in transform) child.gameObject.CloneTree(map, clone.transform);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>()
        {
            return transform.Walk().Where(t => t.gameObject.activeInHierarchy || t == transform)
                .SelectMany(t => t.gameObject.components).OfType<T>().ToArray();
        }
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled { get { return on; } set { if (on == value) return; on = value; (this as MonoBehaviour)?.Refresh(); } }
        public bool isActiveAndEnabled { get { return on && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, live;

        internal void Refresh()
        {
            if (destroyed) return;
            if (!awoken && gameObject.activeInHierarchy) { awoken = true; Engine.Call(this, "Awake"); }
            bool shouldLive = awoken && !destroyed && enabled && gameObject.activeInHierarchy;
            if (shouldLive && !live) { live = true; Engine.Call(this, "OnEnable"); }
            else if (!shouldLive && live) { live = false; Engine.Call(this, "OnDisable"); }
            if (!gameObject.activeInHierarchy) Engine.coroutines.RemoveAll(c => c.owner == this);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            Engine.coroutines.Add(c);
            Engine.Step(c);
            return c;
        }
        public void StopCoroutine(IEnumerator routine) { Engine.coroutines.RemoveAll(c => c.stack.Count > 0 && c.stack.Last() == routine); }
        public void StopCoroutine(Coroutine routine) { routine.done = true; Engine.coroutines.Remove(routine); }
        public void StopAllCoroutines() { Engine.coroutines.RemoveAll(c => c.owner == this); }
        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentT;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        public Transform parent { get { return parentT; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public int GetSiblingIndex() { return parentT == null ? 0 : parentT.children.IndexOf(this); }
        public void SetAsLastSibling() { if (parentT != null) { parentT.children.Remove(this); parentT.children.Add(this); } }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
        internal IEnumerable<Transform> Walk() { yield return this; foreach (var c in children.ToList()) foreach (var t in c.Walk()) yield return t; }

        public Vector3 position
        {
            // World position here is just the sum of local positions up the parents; unlike Unity,
            // parent rotation and scale are ignored.
            get { return parentT == null ? localPosition : parentT.position + localPosition; }
            set { localPosition = parentT == null ? value : value - parentT.position; }
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 world = position;
            if (parentT != null) parentT.children.Remove(this); else Engine.roots.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this); else if (!gameObject.asset) Engine.roots.Add(this);
            if (worldPositionStays) position = world;
            foreach (var mb in Walk().SelectMany(t => t.gameObject.components).OfType<MonoBehaviour>().ToList()) mb.Refresh();
        }

        /// <summary>The object at that path below this one; a missing one is made, as the scene holds it.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                var next = t.children.FirstOrDefault(c => c.name == part && !c.destroyed);
                // Unity's Find would return null at this point.
                if (next == null) { var go = new GameObject(part); go.transform.SetParent(t, false); next = go.transform; }
                t = next;
            }
            return t;
        }
        /// <summary>Looks a path up without making anything (for the player's commands).</summary>
        public Transform Lookup(string path)
        {
            Transform t = this;
            if (path == "." || path == "") return t;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part && !c.destroyed);
                if (t == null) return null;
            }
            return t;
        }

        internal void CopyFrom(Transform other)
        {
            localPosition = other.localPosition; localScale = other.localScale; localEulerAngles = other.localEulerAngles;
            if (this is RectTransform r && other is RectTransform o) r.sizeDelta = o.sizeDelta;
        }
    }

    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition { get { return new Vector2(localPosition.x, localPosition.y); } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
        /// <summary>
        /// The rectangle is placed as for a top-left pivot: sizeDelta (200, 100) gives x 0, y -100,
        /// width 200, height 100. In Unity, x and y follow the actual pivot, and the size equals
        /// sizeDelta only when the anchors meet.
        /// </summary>
        public Rect rect { get { return new Rect(0, -sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            // Only the size is set: the inset is ignored, and the anchors and position stay. Unity
            // also moves the anchors to that edge and places the rectangle at the inset.
            if (edge == Edge.Top || edge == Edge.Bottom) sizeDelta.y = size; else sizeDelta.x = size;
        }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Vertical) sizeDelta.y = size; else sizeDelta.x = size;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// The instance is only constructed; Unity also sends it Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
    }

    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
}
