// Stand-in for the Unity engine, which cannot run on this machine: only the types and members that src/ calls.
// It draws and plays nothing. Engine holds the scene's objects; animator calls, sounds played and log lines
// are printed, one line each, so that a run can be read in place of the screen and speakers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // The engine's part: the scenes, the frame loop, and the printed log
    public static class Engine
    {
        public static readonly List<string> log = new List<string>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly HashSet<Component> started = new HashSet<Component>();
        private static List<(Collider2D, Collider2D)> touching = new List<(Collider2D, Collider2D)>();
        private static List<Component> awaiting; // components added while a scene is built: woken once it stands
        private static string sceneToLoad;

        public static string sceneName { get; private set; }
        public static IEnumerable<GameObject> Objects => objects;

        public static void AddScene(string name, Action build)
        {
            scenes.Add((name, build));
        }

        // A prefab: an asset, never in the scene
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            objects.Remove(prefab);
            return prefab;
        }

        // Starts afresh at game time 0 with the named scene
        public static void Open(string name)
        {
            log.Clear();
            Time.frameCount = 0;
            Time.time = 0f;
            Input.down.Clear();
            Load(name);
        }

        public static void Frame(IEnumerable<KeyCode> keysDown)
        {
            Time.frameCount++;
            Time.time = Time.frameCount * Time.deltaTime;
            Input.up = Input.down;
            Input.down = new HashSet<KeyCode>(keysDown);

            foreach (MonoBehaviour behaviour in Running().Where(b => started.Add(b)).ToList())
            {
                Call(behaviour, "Start");
            }
            Triggers();
            foreach (MonoBehaviour behaviour in Running().ToList())
            {
                Call(behaviour, "Update");
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutine.owner == null) coroutines.Remove(coroutine);
                else if (coroutine.frame < Time.frameCount && coroutine.resumeAt <= Time.time) coroutine.Step();
            }

            foreach (Object obj in destroyQueue.ToList())
            {
                Remove(obj);
            }
            destroyQueue.Clear();
            if (sceneToLoad != null) Load(sceneToLoad);
        }

        public static void Print(string line)
        {
            log.Add(line);
            Console.WriteLine($"[{Time.time,6:F2}] {line}");
        }

        internal static void Destroy(Object obj) => destroyQueue.Add(obj);

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
        }

        internal static void LoadScene(string name)
        {
            sceneToLoad = name;
        }

        internal static void LoadScene(int buildIndex)
        {
            LoadScene(buildIndex >= 0 && buildIndex < scenes.Count ? scenes[buildIndex].name : buildIndex.ToString());
        }

        internal static void Added(Component component)
        {
            if (!(component is MonoBehaviour) || !objects.Contains(component.gameObject)) return;
            if (awaiting != null) awaiting.Add(component);
            else Call(component, "Awake");
        }

        private static void Load(string name)
        {
            sceneToLoad = null;
            int index = scenes.FindIndex(scene => scene.name == name);
            if (index < 0)
            {
                Print($"Error: Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject obj in objects.ToList())
            {
                Remove(obj);
            }
            coroutines.Clear();
            touching.Clear();
            awaiting = new List<Component>();
            scenes[index].build();
            List<Component> woken = awaiting;
            awaiting = null;
            woken.ForEach(component => Call(component, "Awake"));
            sceneName = name;
            Print("Scene loaded: " + name);
        }

        private static void Remove(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                objects.Remove(gameObject);
                gameObject.components.ForEach(component => component.destroyed = true);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
        }

        // The components of type T on the scene's active objects
        internal static IEnumerable<T> Active<T>()
        {
            return objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>();
        }

        private static IEnumerable<MonoBehaviour> Running()
        {
            return Active<MonoBehaviour>().Where(b => b.enabled);
        }

        // OnTriggerEnter2D on both objects when two enabled colliders on active objects begin to overlap
        private static void Triggers()
        {
            List<Collider2D> colliders = Active<Collider2D>().Where(c => c.enabled).ToList();
            var overlapping = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Vector3 d = a.transform.position - b.transform.position;
                    if (Math.Sqrt(d.x * d.x + d.y * d.y) >= a.radius + b.radius) continue;
                    overlapping.Add((a, b));
                    if (touching.Contains((a, b))) continue;
                    foreach (MonoBehaviour behaviour in a.gameObject.components.OfType<MonoBehaviour>().ToList()) Call(behaviour, "OnTriggerEnter2D", b);
                    foreach (MonoBehaviour behaviour in b.gameObject.components.OfType<MonoBehaviour>().ToList()) Call(behaviour, "OnTriggerEnter2D", a);
                }
            }
            touching = overlapping;
        }

        // Calls the script's message, as the engine does; an exception is printed and the game goes on
        private static void Call(Component component, string message, params object[] args)
        {
            MethodInfo method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(component, args);
            }
            catch (TargetInvocationException e)
            {
                Print($"Exception in {component.GetType().Name}.{message}: {e.InnerException.GetType().Name}: {e.InnerException.Message}");
            }
        }

        private class Coroutine
        {
            internal readonly MonoBehaviour owner;
            private readonly IEnumerator routine;
            internal int frame;
            internal float resumeAt;

            internal Coroutine(MonoBehaviour owner, IEnumerator routine)
            {
                this.owner = owner;
                this.routine = routine;
            }

            // Runs up to the next yield: resumes the next frame, or once WaitForSeconds' game time has passed
            internal void Step()
            {
                bool running;
                try
                {
                    running = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Print($"Exception in {owner.GetType().Name} coroutine: {e.GetType().Name}: {e.Message}");
                    running = false;
                }
                if (!running)
                {
                    coroutines.Remove(this);
                    return;
                }
                frame = Time.frameCount;
                // Any other yield value, a nested IEnumerator or WaitForEndOfFrame included, just
                // waits one frame here. Unity runs a nested routine to its end before going on.
                resumeAt = Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f);
            }
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            // Each copied script gets Awake as soon as it is attached, before the later components
            // exist and even when the original is inactive. Unity copies all components first and
            // wakes only active clones. Fields are copied shallowly here, so arrays and lists stay
            // shared with the original, whereas Unity copies serialized ones.
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                copy.Attach(component.CopyTo(copy));
            }
            copy.SetActive(original.activeSelf);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            Engine.Destroy(obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.Active<T>().FirstOrDefault();
        }

        // As in Unity, a destroyed object compares equal to null
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only sets the flag: unlike in Unity, activating sends no Awake or OnEnable, and
        /// deactivating sends no OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)Attach(new T());
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Engine.Added(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;

        internal Component CopyTo(GameObject target)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = target;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Returns nothing, where Unity returns a Coroutine. The routine stops only when its owner
        /// is destroyed, while Unity also stops it when the object is deactivated.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.StartCoroutine(this, routine);
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        public void SetBool(string name, bool value) => Engine.Print($"{gameObject.name} Animator: {name} = {value}");
        public void SetTrigger(string name) => Engine.Print($"{gameObject.name} Animator: {name}");
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    /// <summary>
    /// Every collider here is a circle of this radius around its object's position. Unity's
    /// Collider2D has no radius, and its OnTriggerEnter2D needs a trigger collider and a
    /// Rigidbody2D, neither of which is checked here.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public float radius = 0.5f;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;

        /// <summary>
        /// Gives the first Camera on any active object, whatever its tag or enabled flag. Unity's
        /// Camera.main is the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// Ignores the camera's rotation and passes z through, whereas Unity's takes z as a
        /// distance in front of the camera.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (position.x * 2 - 1) * orthographicSize * aspect, centre.y + (position.y * 2 - 1) * orthographicSize, position.z);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920×1080 screen, so aspect is 16/9. Unity gives the real window size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 1/60 s, whereas Unity's deltaTime is the measured time of the
        /// last frame.
        /// </summary>
        public static float deltaTime { get; internal set; } = 1f / 60;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { Escape = 27, Space = 32, A = 97, D = 100, J = 106, K = 107 }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> up = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// A key is up in the frame after the one it was down in, so no key is ever held. Unity
        /// reports a key up in the frame it is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Print(message.ToString());
        public static void LogError(object message) => Engine.Print("Error: " + message);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color green => new Color(0f, 1f, 0f);
        public static Color red => new Color(1f, 0f, 0f);
    }

    // Gizmos are drawn by the Unity editor only: here they draw nothing
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class Application
    {
        public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static bool isPlaying => true;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        // As in Unity, vectors closer than 1e-5 are equal
        public static bool operator ==(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return d.x * d.x + d.y * d.y + d.z * d.z < 1e-10f;
        }

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion identity => new Quaternion();
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }
}

// Unity keeps AudioClip and AudioSource in UnityEngine; here they stand in UnityEngine.Audio, the namespace that Sound.cs uses
namespace UnityEngine.Audio
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) => Engine.Print("Sound: " + clip.name);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
    }
}
