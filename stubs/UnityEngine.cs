// Stand-in for the game engine's scripting core (UnityEngine): objects, components, the scene tree and
// the host's frame loop. Only what the game's scripts call, with the engine's semantics; no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static Object Instantiate(Object original)
        {
            // Only a GameObject can be instantiated here, and a component throws
            // InvalidCastException, whereas Unity also copies a component's object; the copy keeps
            // the plain name, without the "(Clone)" suffix that Unity appends.
            return ((GameObject)original).clone(null);
        }

        /// <summary>Takes effect at the end of the frame, as in the engine.</summary>
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) Engine.destroyQueue.Add(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : false; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool inScene;
        private bool activeSelf = true;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene_in)
        {
            this.name = name;
            inScene = inScene_in;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            if (inScene) Engine.sceneObjects.Add(this);
        }

        public GameObject gameObject { get { return this; } }

        public bool activeInHierarchy
        {
            get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>Awake runs at once for objects of the scene (not for prefab templates).</summary>
        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            // Awake runs here even when the object or a parent is inactive, whereas Unity waits
            // until it becomes active; OnEnable is never sent in this stub.
            if (inScene && component is MonoBehaviour behaviour)
            {
                Engine.behaviours.Add(behaviour);
                Engine.sendMessage(behaviour, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
                if (component is T found && !component.destroyed) return found;
            return null;
        }

        public static GameObject Find(string name)
        {
            // Only an exact name matches here, whereas Unity's Find also takes a path with
            // slashes.
            foreach (GameObject obj in Engine.sceneObjects)
                if (obj.name == name && obj.activeInHierarchy) return obj;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that was never defined gives an empty array here, unlike Unity, which throws.
            return Engine.sceneObjects.FindAll(obj => obj.tag == tag && obj.activeInHierarchy).ToArray();
        }

        internal GameObject clone(Transform parent)
        {
            GameObject copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            foreach (Transform child in transform.children) child.gameObject.clone(copy.transform);
            foreach (Component component in components)
                if (!(component is Transform)) copy.AddComponent(component.GetType());
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject == null ? null : gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.Invocation { owner = this, methodName = methodName, dueTime = Engine.time + time });
        }

        /// <summary>Runs the coroutine to its first yield at once; it then resumes one frame per yield.</summary>
        public void StartCoroutine(string methodName)
        {
            IEnumerator routine = (IEnumerator)Engine.call(this, Engine.findMethod(GetType(), methodName));
            Engine.Coroutine coroutine = new Engine.Coroutine { owner = this, methodName = methodName, routine = routine };
            // Unlike Unity, the yielded value is never read, so yielding a WaitForSeconds waits
            // one frame rather than its time.
            if (routine.MoveNext()) Engine.coroutines.Add(coroutine);
        }

        public void StopCoroutine(string methodName)
        {
            Engine.coroutines.RemoveAll(c => c.owner == this && c.methodName == methodName);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        /// <summary>Setting the parent keeps the world position.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                if (parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null) value.children.Add(this);
                position = world;
            }
        }

        public Vector3 position
        {
            // The parent's scale plays no part here, unlike Unity, where a scaled parent also
            // scales its children's offsets.
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Transform FindChild(string name)
        {
            return children.Find(child => child.name == name);
        }
    }

    /// <summary>
    /// The host side of the engine: one call runs a frame. Start once for new components, then Update,
    /// coroutines, due Invokes, end-of-frame destroys and level loads.
    /// </summary>
    public static class Engine
    {
        internal class Invocation { public MonoBehaviour owner; public string methodName; public float dueTime; }
        internal class Coroutine { public MonoBehaviour owner; public string methodName; public IEnumerator routine; }

        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<AsyncOperation> levelLoads = new List<AsyncOperation>();
        internal static float time;
        internal static bool anyKeyDown;
        private static bool keyPressedForNextFrame;

        public static bool QuitRequested;

        /// <summary>The player presses a key: Input.anyKeyDown is true during the next frame.</summary>
        public static void PressAnyKey() { keyPressedForNextFrame = true; }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) RunFrame();
        }

        public static void RunFrame()
        {
            anyKeyDown = keyPressedForNextFrame;
            keyPressedForNextFrame = false;
            time += Time.deltaTime;

            List<MonoBehaviour> current = new List<MonoBehaviour>(behaviours);
            foreach (MonoBehaviour behaviour in current)
            {
                if (!behaviour.started && isRunning(behaviour))
                {
                    behaviour.started = true;
                    sendMessage(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in current)
            {
                if (behaviour.started && isRunning(behaviour)) sendMessage(behaviour, "Update");
            }

            foreach (Coroutine coroutine in new List<Coroutine>(coroutines))
            {
                if (!coroutines.Contains(coroutine)) continue;
                if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy || !coroutine.routine.MoveNext())
                    coroutines.Remove(coroutine);
            }

            foreach (Invocation invocation in invokes.FindAll(i => i.dueTime <= time + 0.0001f))
            {
                invokes.Remove(invocation);
                if (!invocation.owner.destroyed) call(invocation.owner, findMethod(invocation.owner.GetType(), invocation.methodName));
            }

            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (obj is GameObject gameObject) destroyGameObject(gameObject);
                else if (obj is Component component && !component.destroyed) destroyComponent(component);
            }

            if (levelLoads.Count > 0)
            {
                foreach (GameObject obj in sceneObjects.ToArray())
                    if (obj.transform.parent == null) destroyGameObject(obj);
                foreach (AsyncOperation operation in levelLoads)
                {
                    Application.loadedLevelName = operation.levelName;
                    operation.isDone = true;
                }
                levelLoads.Clear();
            }
            anyKeyDown = false;
        }

        private static bool isRunning(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        private static void destroyGameObject(GameObject obj)
        {
            if (obj.destroyed) return;
            foreach (Transform child in obj.transform.children.ToArray()) destroyGameObject(child.gameObject);
            foreach (Component component in obj.components.ToArray()) destroyComponent(component);
            obj.destroyed = true;
            obj.transform.parent = null;
            sceneObjects.Remove(obj);
        }

        private static void destroyComponent(Component component)
        {
            component.destroyed = true;
            component.gameObject.components.Remove(component);
            if (component is MonoBehaviour behaviour && behaviours.Remove(behaviour))
            {
                sendMessage(behaviour, "OnDestroy");
                invokes.RemoveAll(i => i.owner == behaviour);
                coroutines.RemoveAll(c => c.owner == behaviour);
            }
        }

        /// <summary>Engine messages are looked up by name up the base-class chain, private ones too.</summary>
        internal static void sendMessage(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = findMethod(behaviour.GetType(), message);
            if (method != null) call(behaviour, method);
        }

        internal static object call(object target, MethodInfo method)
        {
            return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static MethodInfo findMethod(Type type, string methodName)
        {
            for (; type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) return method;
            }
            return null;
        }
    }
}
