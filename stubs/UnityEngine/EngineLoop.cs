// Stand-in for the Unity engine's player loop, which can't be had here: it sends the messages
// (Awake, OnEnable, Start, Update, OnDestroy), runs frames, Invokes, tweens and delayed Destroys,
// copies objects for Instantiate, loads scenes and passes a click to a named object. The start and
// the tests call Frame, Run and Click in place of the engine and the mouse.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameTime = 0.02f;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<(GameObject target, float time)> delayedDestroys = new List<(GameObject, float)>();
        private static readonly List<GameObject> pendingDestroys = new List<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool building;
        private static bool inFrame;
        private static Action pendingLoad;

        /// <summary>
        /// Every object of the loaded scene, active or not, depth first.
        /// </summary>
        public static IEnumerable<GameObject> SceneObjects()
        {
            return roots.ToList().SelectMany(x => x.Hierarchy());
        }

        /// <summary>
        /// One frame: pending Starts, every active Update, tweens, due Invokes and delayed
        /// Destroys, then the end of the frame.
        /// </summary>
        public static void Frame(float deltaTime = FrameTime)
        {
            inFrame = true;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;

            List<Component> components = SceneObjects().Where(x => x.activeInHierarchy).SelectMany(x => x.components).ToList();
            foreach (Component component in components.Where(x => !x.started).ToList())
            {
                if (IsRunning(component))
                {
                    component.started = true;
                    Send(component, "Start");
                }
            }
            foreach (Component component in components)
            {
                if (component.started && IsRunning(component))
                {
                    Send(component, "Update");
                }
            }

            DG.Tweening.Tween.UpdateAll(Time.deltaTime);

            foreach (var invoke in invokes.Where(x => x.time <= Time.time).ToList())
            {
                invokes.Remove(invoke);
                if (invoke.target != null)
                {
                    Send(invoke.target, invoke.method);
                }
            }
            foreach (var destroy in delayedDestroys.Where(x => x.time <= Time.time).ToList())
            {
                delayedDestroys.Remove(destroy);
                pendingDestroys.Add(destroy.target);
            }
            EndOfFrame();
        }

        /// <summary>
        /// Runs frames of FrameTime each for the given seconds.
        /// </summary>
        public static void Run(float seconds)
        {
            double frames = Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        /// <summary>
        /// Clicks the first active object of that name; false when there is none.
        /// </summary>
        public static bool Click(string name)
        {
            GameObject target = SceneObjects().FirstOrDefault(x => x.name == name && x.activeInHierarchy);
            if (target == null)
            {
                return false;
            }
            inFrame = true;
            foreach (IPointerClickHandler handler in target.components.OfType<IPointerClickHandler>().ToList())
            {
                handler.OnPointerClick(new PointerEventData());
            }
            EndOfFrame();
            return true;
        }

        internal static void LoadScene(Action build)
        {
            pendingLoad = build;
            if (!inFrame)
            {
                EndOfFrame();
            }
        }

        internal static void Destroy(GameObject target, float delay)
        {
            if (delay > 0)
            {
                delayedDestroys.Add((target, Time.time + delay));
            }
            else
            {
                pendingDestroys.Add(target);
            }
        }

        /// <summary>
        /// Awake (once) and OnEnable for every component that has just become active in the
        /// loaded scene.
        /// </summary>
        internal static void Enable(GameObject target)
        {
            if (building || !target.InScene)
            {
                return;
            }
            foreach (GameObject go in target.Hierarchy().Where(x => x.activeInHierarchy).ToList())
            {
                foreach (Component component in go.components.ToList())
                {
                    if (!component.awoken)
                    {
                        component.awoken = true;
                        Send(component, "Awake");
                    }
                    Send(component, "OnEnable");
                }
            }
        }

        /// <summary>
        /// Copies the hierarchy with the serialized fields (public or [SerializeField]) of every
        /// component; references inside the hierarchy point at the copies, lists are copied.
        /// </summary>
        internal static T Clone<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, copies);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in copies.Where(x => x.Key is Component).ToList())
            {
                for (Type type = pair.Key.GetType(); type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        {
                            field.SetValue(pair.Value, CopyValue(field.GetValue(pair.Key), copies));
                        }
                    }
                }
            }
            Enable(copy);
            return (T)copies[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name);
            copy.layer = source.layer;
            copy.activeSelf = source.activeSelf;
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            copy.transform.localScale = source.transform.localScale;
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (Component component in source.components)
            {
                Component componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
                copies[component] = componentCopy;
            }
            foreach (Transform child in source.transform.children)
            {
                CopyHierarchy(child.gameObject, copies).transform.SetParent(copy.transform);
            }
            return copy;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object obj && copies.TryGetValue(obj, out Object copy))
            {
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    listCopy.Add(CopyValue(item, copies));
                }
                return listCopy;
            }
            return value;
        }

        /// <summary>
        /// A component of the frame's snapshot leaves the scene only by being destroyed, since a
        /// scene load waits for the end of the frame.
        /// </summary>
        private static bool IsRunning(Component component)
        {
            return !component.IsDestroyed && component.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Calls the message method found on the class or its base classes, public or not.
        /// </summary>
        private static void Send(Component component, string message)
        {
            Type type = component.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>
        /// Destroys what is pending (OnDestroy first), then loads a requested scene: the old scene
        /// is destroyed, the builder builds the new one, and its active objects wake.
        /// </summary>
        private static void EndOfFrame()
        {
            while (pendingDestroys.Count > 0)
            {
                DestroyNow(pendingDestroys[0]);
                pendingDestroys.RemoveAt(0);
            }
            inFrame = false;
            if (pendingLoad != null)
            {
                Action build = pendingLoad;
                pendingLoad = null;
                roots.ToList().ForEach(DestroyNow);
                invokes.Clear();
                delayedDestroys.Clear();
                building = true;
                build();
                building = false;
                roots.ToList().ForEach(Enable);
            }
        }

        private static void DestroyNow(GameObject target)
        {
            if (target.destroyed)
            {
                return;
            }
            List<GameObject> hierarchy = target.Hierarchy().ToList();
            foreach (Component component in hierarchy.SelectMany(x => x.components).Where(x => x.awoken).ToList())
            {
                Send(component, "OnDestroy");
            }
            hierarchy.ForEach(x => x.destroyed = true);
            if (target.transform.parent != null)
            {
                target.transform.parent.children.Remove(target.transform);
            }
            roots.Remove(target);
        }
    }
}
