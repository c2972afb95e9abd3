// Stands in for the Unity engine, which is not rebuilt here: its objects, components and player
// loop, with only the members that the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// No scene is ever loaded here, so every object already outlives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }

    public class GameObject : Object
    {
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            gameObjects.Add(this);
            AddComponent<Transform>();
        }

        public static GameObject Find(string name)
        {
            return gameObjects.Find(gameObject => gameObject.name == name);
        }

        public T GetComponent<T>() where T : Component
        {
            return (T) components.Find(component => component is T);
        }

        /// <summary>
        /// Calls the new component's Awake at once; its Start waits for the next frame.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            FrameLoop.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.GetComponent<Transform>(); }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine)
        {
            FrameLoop.coroutines.Add(routine);
        }
    }

    /// <summary>
    /// The player loop. Each frame calls every new component's Start once, then steps every
    /// running coroutine by one yield. What Awake, Start or a step throws is logged and ends only
    /// that call or coroutine.
    /// </summary>
    public static class FrameLoop
    {
        private static readonly List<Component> unstarted = new List<Component>();
        internal static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        internal static void Add(Component component)
        {
            unstarted.Add(component);
            Call(component, "Awake");
        }

        /// <summary>
        /// Runs frames until no component waits for Start and no coroutine is left.
        /// </summary>
        public static void Run()
        {
            while (unstarted.Count > 0 || coroutines.Count > 0)
            {
                Component[] starting = unstarted.ToArray();
                unstarted.Clear();
                foreach (Component component in starting)
                {
                    Call(component, "Start");
                }
                foreach (IEnumerator routine in coroutines.ToArray())
                {
                    bool running = false;
                    try
                    {
                        running = routine.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                    if (!running)
                    {
                        coroutines.Remove(routine);
                    }
                }
                Thread.Sleep(10);
            }
        }

        private static void Call(Component component, string method)
        {
            MethodInfo info = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                info?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}
