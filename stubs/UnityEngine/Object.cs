// Stand-in for the Unity engine (UnityEngine), which can't be had here: objects, components and the
// scene hierarchy, with only what the game's scripts, the start and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        internal virtual bool IsDestroyed
        {
            get { return destroyed; }
        }

        /// <summary>
        /// As in Unity, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.IsDestroyed;
            bool bNull = b is null || b.IsDestroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }

        public override bool Equals(object other)
        {
            // Reference equality only in this stub. Unity's Equals, like its ==, also counts a
            // destroyed object as equal to null.
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return EngineLoop.Clone(original);
        }

        /// <summary>
        /// The object goes at the end of the frame, or after the delay in game time.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            // Because of the cast, only a GameObject can be destroyed here: passing a component
            // throws InvalidCastException, where Unity removes just that component.
            EngineLoop.Destroy((GameObject)obj, t);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab;

        public int layer;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            EngineLoop.roots.Add(this);
        }

        /// <summary>
        /// A prefab: an asset outside every scene, never updated, that Instantiate copies into the
        /// scene.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.isPrefab = true;
            EngineLoop.roots.Remove(prefab);
            return prefab;
        }

        public Transform transform { get; }

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal bool InScene
        {
            get { return transform.parent == null ? EngineLoop.roots.Contains(this) : transform.parent.gameObject.InScene; }
        }

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            // Only activation sends messages in this stub. Deactivating sends nothing, where Unity
            // sends OnDisable.
            if (!wasActive && activeInHierarchy)
            {
                EngineLoop.Enable(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            // No Awake or OnEnable is sent when the component is added; in this stub they come
            // only through EngineLoop.Enable. Unity sends them at once on an active object.
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            // Inactive objects are included here, unlike Unity, whose GetComponentsInChildren
            // skips them unless includeInactive is true.
            return Hierarchy().SelectMany(x => x.components.OfType<T>()).ToArray();
        }

        /// <summary>
        /// This object and everything below it, depth first.
        /// </summary>
        internal IEnumerable<GameObject> Hierarchy()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
            {
                foreach (GameObject go in child.gameObject.Hierarchy())
                {
                    yield return go;
                }
            }
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        internal override bool IsDestroyed
        {
            get { return destroyed || gameObject.destroyed; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Calls the named method of this object after the delay in game time.
        /// </summary>
        public void Invoke(string methodName, float time)
        {
            EngineLoop.invokes.Add((this, methodName, Time.time + time));
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class Transform : Component
    {
        private Vector3 worldPosition;
        internal readonly List<Transform> children = new List<Transform>();

        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }

        /// <summary>
        /// The world position; children move along with it.
        /// </summary>
        public Vector3 position
        {
            get { return worldPosition; }
            set
            {
                Vector3 shift = value - worldPosition;
                worldPosition = value;
                foreach (Transform child in children)
                {
                    child.position += shift;
                }
            }
        }

        /// <summary>
        /// Keeps the world position, as Unity does by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            else
            {
                EngineLoop.roots.Remove(gameObject);
            }
            parent = newParent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
            else if (!gameObject.isPrefab)
            {
                EngineLoop.roots.Add(gameObject);
            }
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        /// <summary>
        /// Turns about the vertical axis to face the point.
        /// </summary>
        public void LookAt(Vector3 point)
        {
            Vector3 direction = point - position;
            // Only the yaw is set in this stub; Unity's LookAt also tilts toward a point above or
            // below.
            rotation.eulerAngles = new Vector3(0, (float)(Math.Atan2(direction.x, direction.z) * 180 / Math.PI), 0);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            rotation.eulerAngles += axis * angle;
        }
    }
}
