// Stand-in for the Unity engine, which cannot be had here: game objects with components, a frame
// loop with coroutines in scaled time, and the few math and physics members the plugin calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

// == compares references or values; Equals and GetHashCode stay as they are.
#pragma warning disable 660, 661

namespace UnityEngine
{
    /// <summary>
    /// The stand-in's own entry: runs frames and holds the world.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        static List<(IEnumerator routine, float at)> coroutines = new List<(IEnumerator, float)>();

        internal static IEnumerable<Component> Components()
        {
            return objects.SelectMany(o => o.components).ToList();
        }

        /// <summary>
        /// One frame of realStep seconds: Start on components not yet started, Update on the
        /// enabled ones, then the coroutines that are due.
        /// </summary>
        public static void Frame(float realStep)
        {
            // Unlike Unity, which caps deltaTime at maximumDeltaTime, a long step counts in full:
            // Frame(6f) at timeScale 0.5 adds 3 seconds at once.
            Time.deltaTime = realStep * Time.timeScale;
            Time.time += Time.deltaTime;
            List<MonoBehaviour> behaviours = Components().OfType<MonoBehaviour>().ToList();
            // Start runs even on disabled components, where Unity waits until they are enabled.
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.enabled))
                Call(b, "Update");
            // A routine that yields anything but WaitForSeconds is due at once, so one started in
            // Update resumes in this same frame, where Unity waits a frame.
            foreach (var c in coroutines.Where(c => c.at <= Time.time).ToList())
            {
                coroutines.Remove(c);
                Run(c.routine);
            }
        }

        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
            Time.timeScale = 1f;
            Time.time = 0f;
        }

        internal static void Call(Component c, string method)
        {
            try
            {
                c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void Run(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                WaitForSeconds wait = routine.Current as WaitForSeconds;
                coroutines.Add((routine, Time.time + (wait == null ? 0f : wait.seconds)));
            }
        }
    }

    public class Object
    {
        /// <summary>
        /// Only null is false here; in Unity a destroyed object is also false and compares equal to
        /// null.
        /// </summary>
        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null);
        }

        public static bool operator ==(Object a, Object b)
        {
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !ReferenceEquals(a, b);
        }

        /// <summary>
        /// There are no scenes here, so every object already outlives a scene change.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public string name;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = AddComponent<Transform>();
        }

        /// <summary>
        /// Adds the component and calls its Awake at once.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            Engine.Call(c, "Awake");
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
        }

        public T GetComponentInParent<T>() where T : class
        {
            return GetComponent<T>() ?? (transform.parent ? transform.parent.GetComponentInParent<T>() : null);
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 position;
        /// <summary>
        /// In Unity, up, right and forward follow the rotation, and setting one turns the others;
        /// here each is a separate field that changes only when set.
        /// </summary>
        public Vector3 up = Vector3.up;
        public Vector3 right = new Vector3(1f, 0f, 0f);
        public Vector3 forward = new Vector3(0f, 0f, 1f);

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform)
                    parentTransform.children.Remove(this);
                parentTransform = value;
                if (value)
                    value.children.Add(this);
            }
        }

        public Transform root
        {
            get { return parentTransform ? parentTransform.root : this; }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// Runs the routine at once up to its first yield.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Run(routine);
        }
    }

    public enum ForceMode
    {
        Acceleration
    }

    public class Rigidbody : Component
    {
        const float fixedStep = 0.02f;
        public float mass = 1f;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        public Vector3 position
        {
            get { return transform.position; }
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Velocity changes at once by force times a fixed 0.02 s, where Unity applies forces
            // at its next physics step.
            velocity = velocity + force * fixedStep;
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            angularVelocity = angularVelocity + torque * fixedStep;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static readonly Vector3 up = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 down = new Vector3(0f, -1f, 0f);
        public static readonly Vector3 zero = new Vector3(0f, 0f, 0f);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        /// <summary>
        /// A (near) zero vector becomes exactly zero, never NaN.
        /// </summary>
        public void Normalize()
        {
            float length = (float)Math.Sqrt(x * x + y * y + z * z);
            this = length > 1e-5f ? this / length : zero;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator *(Vector3 a, float f)
        {
            return new Vector3(a.x * f, a.y * f, a.z * f);
        }

        public static Vector3 operator /(Vector3 a, float f)
        {
            return new Vector3(a.x / f, a.y / f, a.z / f);
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime;
        /// <summary>
        /// Scaled seconds since the world was cleared; coroutines wait on it.
        /// </summary>
        internal static float time;
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine(message);
        }
    }
}
