// Stand-in for the Unity engine's objects: GameObject, components, their lifecycle, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = a, bAlive = b;
            return aAlive && bAlive ? ReferenceEquals(a, b) : aAlive == bAlive;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && !this;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// Destroy acts at once here, exactly as DestroyImmediate does; in Unity, Destroy waits
        /// until the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
            {
                return;
            }

            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToList())
                {
                    DestroyImmediate(child.gameObject);
                }
                foreach (Component component in gameObject.components.Skip(1).ToList())
                {
                    DestroyImmediate(component);
                }
                gameObject.transform.SetParent(null);
                gameObject.transform.destroyed = true;
                GameObject.all.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                if (component is MonoBehaviour behaviour && behaviour.awoken)
                {
                    behaviour.Call("OnDestroy");
                }
            }
            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // Only prints a line here; Unity moves the object's root to a scene that survives
            // scene loads.
            UnityStandIn.Engine.Show(target, "kept across scene loads");
        }

        /// <summary>
        /// Clones the original's object and its children with their components and serialized fields;
        /// references into the original point into the clone.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var clones = new Dictionary<Object, Object>();
            GameObject copy = Clone(source, parent, clones);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in clones.Where(pair => pair.Key is MonoBehaviour).ToList())
            {
                for (Type type = pair.Key.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        {
                            field.SetValue(pair.Value, CloneValue(field.GetValue(pair.Key), clones));
                        }
                    }
                }
            }
            copy.activeSelf = source.activeSelf;
            GameObject.Wake(copy);
            return (T)clones[original];
        }

        private static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> clones)
        {
            var copy = new GameObject(source.name);
            copy.activeSelf = false;
            copy.transform.SetParent(parent);
            clones[source] = copy;
            clones[source.transform] = copy.transform;
            foreach (Component component in source.components.Skip(1))
            {
                clones[component] = copy.AddComponent(component.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                Clone(child.gameObject, copy.transform, clones).activeSelf = child.gameObject.activeSelf;
            }
            return copy;
        }

        private static object CloneValue(object value, Dictionary<Object, Object> clones)
        {
            if (value is Object obj)
            {
                return clones.TryGetValue(obj, out Object clone) ? clone : obj;
            }
            // Only generic lists get a fresh copy here; arrays and other reference values stay
            // shared with the original, whereas Unity copies serialized arrays and serializable
            // classes into the clone.
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(CloneValue(item, clones));
                }
                return copy;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            // Every object starts with a RectTransform here; in Unity, a new GameObject gets a
            // plain Transform.
            components.Add(new RectTransform { gameObject = this });
            all.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Creates the component as the engine does, even without a parameterless constructor, and
        /// wakes it at once when the object is active.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)(type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type));
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            // Only Awake runs here; Unity also calls OnEnable on an enabled behaviour added to an
            // active object.
            if (activeInHierarchy)
            {
                (component as MonoBehaviour)?.Wake();
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            activeSelf = value;
            UnityStandIn.Engine.Show(this, value ? "shown" : "hidden");
            // Activating only wakes behaviours not yet awoken here; Unity also calls OnEnable on
            // activation and OnDisable on deactivation.
            Wake(this);
        }

        internal static void Wake(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Wake();
            }
            foreach (Transform child in gameObject.transform.children.ToList())
            {
                Wake(child.gameObject);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; } = new Vector2(1f, 1f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        internal void Wake()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
        }

        internal void Call(string method)
        {
            try
            {
                GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            UnityStandIn.Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake is called here; Unity calls a ScriptableObject's Awake when it is created.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Runs its routine to the first yield at once; a yielded IEnumerator runs inside it, a yielded
    /// Coroutine is waited for, WaitForSeconds waits and anything else waits a frame.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private Coroutine waitingFor;
        private float resumeAt;
        internal int lastFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        internal bool CanResume => !done && owner && (waitingFor == null || waitingFor.done)
            && Time.realtimeSinceStartup >= resumeAt && lastFrame != UnityStandIn.Engine.frameCount;

        internal void Step()
        {
            lastFrame = UnityStandIn.Engine.frameCount;
            waitingFor = null;
            while (routines.Count > 0 && !done)
            {
                IEnumerator routine = routines.Peek();
                try
                {
                    if (!routine.MoveNext())
                    {
                        routines.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }

                switch (routine.Current)
                {
                case IEnumerator nested:
                    routines.Push(nested);
                    continue;
                case Coroutine other:
                    waitingFor = other;
                    if (other.done)
                    {
                        continue;
                    }
                    return;
                case WaitForSeconds wait:
                    // Waits on Time.realtimeSinceStartup, whereas Unity's WaitForSeconds follows
                    // scaled game time.
                    resumeAt = Time.realtimeSinceStartup + wait.seconds;
                    return;
                default:
                    return;
                }
            }
            done = true;
        }
    }
}
