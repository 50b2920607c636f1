// Stand-in for the Unity engine: the members the scripts call, in the engine's shapes, and the
// player loop and scene registry that the host drives. No renderer, physics engine or path finding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;
        public string name { get; set; }

        // A destroyed object counts as null, as in the engine.
        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj._destroyed;
        public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = source.Copy(parent);
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.Components[source.Components.IndexOf((Component)(Object)original)];
        }

        /// <summary>
        /// Destroy takes effect at once here, so the object reads as null straight after the call;
        /// Unity delays destruction until after the current update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            obj._destroyed = true;
            if (obj is Component component) component.gameObject.Components.Remove(component);
            if (obj is not GameObject gameObject) return;
            foreach (Component item in gameObject.Components) ((Object)item)._destroyed = true;
            PlayerLoop.Objects.Remove(gameObject);
            foreach (GameObject child in PlayerLoop.Objects.Where(o => ReferenceEquals(o.transform.parent, gameObject.transform)).ToList())
                Destroy(child);
        }

        // The engine's serialization rule: public and [SerializeField] fields.
        internal static bool IsSerialized(FieldInfo field) => field.IsPublic || field.IsDefined(typeof(SerializeField));
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            AddComponent(typeof(Transform));
            PlayerLoop.Objects.Add(this);
        }

        public Transform transform => (Transform)Components[0];
        public int layer { get; set; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        private Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        // Instantiate: serialized fields are copied, and references to the original's own object
        // and components point at the copy's.
        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject(name) { layer = layer };
            foreach (Component component in Components.Skip(1)) copy.AddComponent(component.GetType());
            object Map(object value) => ReferenceEquals(value, this) ? copy
                : value is Component own && Components.Contains(own) ? copy.Components[Components.IndexOf(own)] : value;
            for (int i = 0; i < Components.Count; i++)
                for (Type type = Components[i].GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(IsSerialized))
                        field.SetValue(copy.Components[i], Map(field.GetValue(Components[i])));
            copy.transform.parent = parent;
            copy.transform.position = (parent ? parent.position : new Vector3()) + transform.position;
            copy.transform.eulerAngles = transform.eulerAngles;
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Step(this, routine);
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 eulerAngles { get; set; }
        public Transform parent { get; set; }

        // Turns about the vertical axis only: nothing here tilts.
        public Vector3 forward => new Vector3(MathF.Sin(Yaw), 0, MathF.Cos(Yaw));
        public Vector3 right => new Vector3(MathF.Cos(Yaw), 0, -MathF.Sin(Yaw));
        private float Yaw => eulerAngles.y * MathF.PI / 180;

        public void Rotate(Vector3 eulers) => eulerAngles += eulers;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)_random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; internal set; }
    }

    // The input device: the host sets the axes that a player's hands would.
    public static class Input
    {
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        public static void SetAxis(string axisName, float value) => _axes[axisName] = value;
        /// <summary>
        /// GetAxis returns the raw value here; Unity's GetAxis smooths keyboard axes toward their
        /// target over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName) => _axes.TryGetValue(axisName, out float value) ? value : 0;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>
        /// Settable here and set to an Assets folder under the working directory; in Unity this
        /// property is read-only and its folder depends on the platform.
        /// </summary>
        public static string persistentDataPath { get; set; } = Path.GetFullPath("Assets");
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, _settings);

        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, _settings);

        private class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(Object.IsSerialized).ToList<MemberInfo>();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }

    public class Collider : Component { }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        /// <summary>
        /// A collider counts here when its object's position lies within the radius; Unity tests
        /// the collider's shape, so a collider whose centre is just outside can still count.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            PlayerLoop.Objects.Where(o => (layerMask & 1 << o.layer) != 0).SelectMany(o => o.Components.OfType<Collider>())
                .Where(c => Vector3.Distance(position, c.transform.position) <= radius).ToArray();
    }

    public class Animator : Component
    {
        private readonly Dictionary<string, int> _integers = new Dictionary<string, int>();
        public void SetInteger(string name, int value) => _integers[name] = value;
        public int GetInteger(string name) => _integers.TryGetValue(name, out int value) ? value : 0;
    }

    public class AudioClip : Object { }

    // The sound device: a clip played is a line on standard output.
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip) => Console.WriteLine("sound: " + clip.name);
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    /// <summary>
    /// In this stub a yield of this resumes in the next frame, like any yield that is not
    /// WaitForSeconds; Unity resumes it at the end of the same frame.
    /// </summary>
    public class WaitForEndOfFrame { }

    public class SerializeField : Attribute { }

    /// <summary>
    /// The type is ignored here; in Unity, AddComponent of a class with this attribute also adds
    /// the required component.
    /// </summary>
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }

    // The engine's player loop, run by the host a frame at a time.
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly HashSet<MonoBehaviour> _started = new HashSet<MonoBehaviour>();
        private static readonly List<(MonoBehaviour Owner, IEnumerator Routine, int Frame, double ResumeAt)> _routines = new List<(MonoBehaviour, IEnumerator, int, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static int _frame;
        private static double _time;

        // Start once, then Update and FixedUpdate on each live behaviour, then the coroutines due.
        public static void Frame(float seconds)
        {
            _frame++;
            _time += seconds;
            Time.deltaTime = Time.fixedDeltaTime = seconds;
            List<MonoBehaviour> live = Objects.ToList().SelectMany(o => o.Components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in live)
                if (behaviour && _started.Add(behaviour)) Call(behaviour, "Start");
            foreach (MonoBehaviour behaviour in live)
            {
                if (behaviour) Call(behaviour, "Update");
                // FixedUpdate runs once per frame here, after Update, with the frame time as
                // fixedDeltaTime; Unity runs it on its own fixed clock, zero or more times per
                // frame, before Update.
                if (behaviour) Call(behaviour, "FixedUpdate");
            }
            foreach (var routine in _routines.ToList())
            {
                if (routine.Owner && (routine.Frame == _frame || _time < routine.ResumeAt)) continue;
                _routines.Remove(routine);
                if (routine.Owner) Step(routine.Owner, routine.Routine);
            }
        }

        // Forgets every object, for a fresh start.
        public static void Reset()
        {
            Objects.Clear();
            _started.Clear();
            _routines.Clear();
        }

        // A prefab is an asset, not in the world: nothing runs it and physics doesn't find it.
        public static GameObject Asset(GameObject prefab)
        {
            Objects.Remove(prefab);
            return prefab;
        }

        internal static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                _routines.Add((owner, routine, _frame, _time + (routine.Current is WaitForSeconds wait ? wait.Seconds : 0)));
        }

        private static void Call(MonoBehaviour behaviour, string name)
        {
            Type type = behaviour.GetType();
            if (!_methods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _methods[(type, name)] = method;
            }
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> _calls = new List<Action>();
        public void AddListener(Action call) => _calls.Add(call);
        public void Invoke() => _calls.ToList().ForEach(call => call());
    }

    public class UnityEvent<T0>
    {
        private readonly List<Action<T0>> _calls = new List<Action<T0>>();
        public void AddListener(Action<T0> call) => _calls.Add(call);
        public void Invoke(T0 arg0) => _calls.ToList().ForEach(call => call(arg0));
    }

    public class UnityEvent<T0, T1>
    {
        private readonly List<Action<T0, T1>> _calls = new List<Action<T0, T1>>();
        public void AddListener(Action<T0, T1> call) => _calls.Add(call);
        public void Invoke(T0 arg0, T1 arg1) => _calls.ToList().ForEach(call => call(arg0, arg1));
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct LoadSceneParameters
    {
        public LoadSceneParameters(LoadSceneMode mode) { }
    }

    public struct Scene
    {
        internal GameObject[] Roots;
        public GameObject[] GetRootGameObjects() => Roots.Where(o => o).ToArray();
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();

        // The stand-in for scene files: the host registers what builds a scene's objects.
        public static void Register(string sceneName, Action build) => _scenes[sceneName] = build;

        /// <summary>
        /// The scene's objects are built at once and returned ready; Unity finishes such a load
        /// only in the next frame.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters)
        {
            int first = PlayerLoop.Objects.Count;
            _scenes[sceneName]();
            return new Scene { Roots = PlayerLoop.Objects.Skip(first).Where(o => !o.transform.parent).ToArray() };
        }

        /// <summary>
        /// Destroys the roots at once and returns nothing; Unity's UnloadSceneAsync returns an
        /// AsyncOperation and unloads over later frames.
        /// </summary>
        public static void UnloadSceneAsync(Scene scene)
        {
            foreach (GameObject root in scene.Roots) Object.Destroy(root);
        }
    }
}

namespace UnityEngine.AI
{
    // No path finding: the agent keeps where it was sent.
    public class NavMeshAgent : Component
    {
        public Vector3 destination { get; private set; }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            return true;
        }
    }
}
