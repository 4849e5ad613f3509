// Stand-in for the Unity engine's core (UnityEngine), not the engine: only the members that the plugin
// and the example host call. Scene objects are root GameObjects with their hierarchies; assets (what
// AssetBundle and Addressables hand out) stay out of the scene, so they are never woken or updated.
// Every transform is a RectTransform, as in a UI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object obj) => (object)obj != null && !obj.destroyed;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Copies a GameObject's whole hierarchy and its components' public fields; references into the
        /// copied hierarchy point at the copies. Then wakes what is active in the scene.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var copies = new Dictionary<Object, Object>();
            var copy = Copy(original as GameObject, parent, copies);
            copy.name += "(Clone)";
            foreach (var pair in copies.Where(pair => pair.Key is Component))
            {
                foreach (var field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    var value = field.GetValue(pair.Key);
                    field.SetValue(pair.Value, value is Object reference && copies.TryGetValue(reference, out var target) ? target : value);
                }
            }
            Engine.Wake(copy);
            return copy as T;
        }

        private static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(original.name, parent) { activeSelf = original.activeSelf };
            copies[original] = copy;
            foreach (var component in original.components)
                copies[component] = component is Transform ? copy.transform : copy.Add(component.GetType());
            foreach (Transform child in original.transform)
                Copy(child.gameObject, copy.transform, copies);
            return copy;
        }

        /// <summary>
        /// Destroys a GameObject with its hierarchy: it leaves its parent, and it and its components test false.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var gameObject = (GameObject)obj;
            gameObject.transform.SetParent(null);
            Engine.sceneRoots.Remove(gameObject);
            MarkDestroyed(gameObject);
        }

        private static void MarkDestroyed(GameObject gameObject)
        {
            gameObject.destroyed = true;
            gameObject.components.ForEach(component => component.destroyed = true);
            foreach (Transform child in gameObject.transform)
                MarkDestroyed(child.gameObject);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name) : this(name, null) { }

        internal GameObject(string name, Transform parent)
        {
            this.name = name;
            components.Add(new RectTransform { gameObject = this });
            transform.SetParent(parent);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        internal bool inScene => Engine.sceneRoots.Contains(transform.root.gameObject);

        /// <summary>
        /// Adds a component; on an active scene object its Awake runs at once, on an asset never.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = Add(typeof(T));
            Engine.Wake(this);
            return (T)component;
        }

        internal Component Add(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
        internal Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>
        /// Activating an object wakes what in it was not woken yet.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.Wake(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Transform root => parent ? parent.root : this;
        public int childCount => children.Count;

        /// <summary>
        /// A null parent makes the object a root of the scene.
        /// </summary>
        internal void SetParent(Transform newParent)
        {
            if (parent) parent.children.Remove(this);
            else Engine.sceneRoots.Remove(gameObject);
            parent = newParent;
            if (newParent) newParent.children.Add(this);
            else Engine.sceneRoots.Add(gameObject);
        }

        /// <summary>
        /// Finds a descendant by a path of child names separated by "/".
        /// </summary>
        public Transform Find(string path)
        {
            var found = this;
            foreach (var childName in path.Split('/'))
            {
                found = found.children.FirstOrDefault(child => child.name == childName);
                if (!found) return null;
            }
            return found;
        }

        public Transform GetChild(int index) => children[index];

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            parent.children.Insert(index, this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Rect rect;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;

        internal void Call(string methodName)
        {
            var method = GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (method != null && !destroyed)
                ((Action)Delegate.CreateDelegate(typeof(Action), this, method))();
        }
    }

    public class ScriptableObject : Object { }

    /// <summary>Art is a blank placeholder.</summary>
    public class Texture : Object { }

    /// <summary>
    /// The engine's loop, which Unity runs itself: waking objects and running frames.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> sceneRoots = new List<GameObject>();

        internal static void Wake(GameObject gameObject)
        {
            if (!gameObject.inScene || !gameObject.activeInHierarchy) return;
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().Where(behaviour => !behaviour.awoken).ToList())
            {
                behaviour.awoken = true;
                behaviour.Call("Awake");
            }
            foreach (Transform child in gameObject.transform)
                Wake(child.gameObject);
        }

        /// <summary>
        /// One frame: Update on every behaviour of every active scene object.
        /// </summary>
        public static void RunFrame()
        {
            foreach (var root in sceneRoots.ToList())
                Update(root);
        }

        private static void Update(GameObject gameObject)
        {
            if (!gameObject.activeSelf || !gameObject) return;
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
                behaviour.Call("Update");
            foreach (Transform child in gameObject.transform)
                Update(child.gameObject);
        }
    }

    public struct Rect
    {
        public float width, height;
    }

    public struct Vector2
    {
        public float x, y;
    }

    public struct Color
    {
        public float r, g, b, a;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }
}
