// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform and RectTransform, and the inspector attributes. The frame loop lives in Player.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Unity writes the full type name with its namespace; this stub uses the short name.
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>
        /// Unity defers destruction to the end of the current frame; here a delay of zero destroys
        /// the object at once, so it already compares equal to null on the caller's next line, as
        /// with DestroyImmediate.
        /// </summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj is null) return;
            if (t > 0f) Player.Schedule(t, () => Destroy(obj, 0f));
            else obj.DestroyNow();
        }

        public static void DestroyImmediate(Object obj) => Destroy(obj, 0f);

        internal virtual void DestroyNow() { destroyed = true; }

        /// <summary>
        /// Unity applies this only to root objects or components on them and warns otherwise; here
        /// the root of the given object's hierarchy is marked instead.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.persistent = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Player.Clone(original, null, null, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Player.Clone(original, parent, null, null, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Player.Clone(original, parent, null, null, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Player.Clone(original, null, position, rotation, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Player.Clone(original, parent, position, rotation, true);
        public static Object Instantiate(Object original) => Player.Clone(original, null, null, null, false);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T)).Cast<T>().ToArray();

        static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var go in Player.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool persistent;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            // Unity gives a new GameObject a plain Transform; here every object starts with a
            // RectTransform, so GetComponent<RectTransform>() finds one on any object.
            var t = new RectTransform();
            t.gameObject = this;
            components.Add(t);
            Player.Register(this);
            foreach (var type in types) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Unity gives the scene the object belongs to; here it is always the active scene.
        /// </summary>
        public Scene scene => SceneManager.GetActiveScene();

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Unity also adds the components named by RequireComponent and enforces
        /// DisallowMultipleComponent; this stub does neither.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Player.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            bool before = activeInHierarchy;
            activeSelfField = value;
            if (before != activeInHierarchy) Player.ActiveChanged(this, activeInHierarchy);
        }

        public void SendMessage(string methodName, object value = null)
        {
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
                Player.Call(mb, methodName, value == null ? Array.Empty<object>() : new[] { value });
        }

        /// <summary>
        /// Unity treats a name containing '/' as a path through the hierarchy; here it is compared
        /// with the whole name of each object.
        /// </summary>
        public static GameObject Find(string name) =>
            Player.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        /// <summary>
        /// Unity throws for a tag that is not defined; here any string is accepted and simply finds
        /// no object.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Player.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Player.AllObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            bool wasActive = activeInHierarchy;
            foreach (var child in transform.Children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in components.ToArray())
            {
                if (wasActive && c is Behaviour b && b.enabled && c is MonoBehaviour mb && mb.awoken)
                    Player.Call(mb, "OnDisable");
                if (c is MonoBehaviour m && m.awoken) Player.Call(m, "OnDestroy");
                c.destroyed = true;
            }
            transform.parent?.Children.Remove(transform);
            destroyed = true;
            Player.Unregister(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is MonoBehaviour mb && mb.awoken)
            {
                if (mb.isActiveAndEnabled) Player.Call(mb, "OnDisable");
                Player.Call(mb, "OnDestroy");
            }
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy)
                {
                    if (value && !mb.awoken) Player.Awake(mb);
                    else if (mb.awoken) Player.Call(mb, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Player.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            return Player.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) => Player.StopCoroutines(c => c.Owner == this && c.Root == routine);
        public void StopCoroutine(Coroutine routine) => Player.StopCoroutines(c => c == routine);
        public void StopCoroutine(string methodName) => Player.StopCoroutines(c => c.Owner == this && c.MethodName == methodName);
        public void StopAllCoroutines() => Player.StopCoroutines(c => c.Owner == this);

        public void Invoke(string methodName, float time) => Player.Invoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Player.Invoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Player.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Player.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => Player.IsInvoking(this, methodName);
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentField;
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentField; set => SetParent(value, true); }
        public Transform root => parentField is null ? this : parentField.root;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();

        public Vector3 position
        {
            get => parentField is null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField is null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField is null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField is null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentField is null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parentField is null ? local : parentField.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = parentField is null ? p : parentField.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var pos = position; var rot = rotation;
            bool before = gameObject.activeInHierarchy;
            parentField?.Children.Remove(this);
            parentField = newParent;
            newParent?.Children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            bool after = gameObject.activeInHierarchy;
            if (before != after) Player.ActiveChanged(gameObject, after);
        }

        public void SetAsLastSibling() { if (parentField != null) { parentField.Children.Remove(this); parentField.Children.Add(this); } }
        public void SetAsFirstSibling() { if (parentField != null) { parentField.Children.Remove(this); parentField.Children.Insert(0, this); } }
        public void SetSiblingIndex(int i) { if (parentField != null) { parentField.Children.Remove(this); parentField.Children.Insert(Math.Min(i, parentField.Children.Count), this); } }
        public int GetSiblingIndex() => parentField?.Children.IndexOf(this) ?? 0;
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentField) if (t == p) return true; return false; }

        /// <summary>Finds a child by name, or by a path of names joined with '/'.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.Children.FirstOrDefault(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public void DetachChildren() { foreach (var c in Children.ToArray()) c.SetParent(null); }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        /// <summary>
        /// In Unity these are properties computed from and written through anchoredPosition and
        /// sizeDelta; here they are plain fields linked to nothing else in this stub.
        /// </summary>
        public Vector2 offsetMin, offsetMax;
        /// <summary>
        /// Unity adds the parent's size times (anchorMax - anchorMin) to sizeDelta; here the size
        /// is sizeDelta alone, e.g. sizeDelta (100, 100) with pivot (0.5, 0.5) gives x = -50, y =
        /// -50, 100 by 100 whatever the anchors.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }

    /// <summary>
    /// Each constructor here discards its arguments, so these attributes carry no values when read
    /// by reflection, unlike Unity's, which keep them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
}
