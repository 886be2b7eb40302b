// Stand-in for the Unity engine (UnityEngine), which can't be had here: only the types and members
// that src/ and play/ call. Nothing is drawn or heard and no gravity or motion is simulated; the
// host program (play/) builds the scene and drives the player loop of PlayerLoop.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Copies the object with its children and components into the scene. As in Unity, the
        /// public fields of scripts and the engine's own state are copied, and references that lead
        /// inside the original point at the copy's own parts.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            var map = new Dictionary<object, object>();
            var copy = Copy(original, null, map);
            copy.name += "(Clone)";

            foreach (var pair in map.Where(pair => pair.Key is Component).ToList())
            {
                for (var type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((field.IsPublic || type.Assembly == typeof(Object).Assembly) && !field.IsDefined(typeof(NonSerializedAttribute)))
                        {
                            var value = field.GetValue(pair.Key);
                            field.SetValue(pair.Value, value is GameObject[] objects ? objects.Select(obj => map.GetValueOrDefault(obj, obj)).Cast<GameObject>().ToArray() : value == null ? null : map.GetValueOrDefault(value, value));
                        }
                    }
                }
            }

            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = Instantiate(original);
            copy.transform.position = position;
            return copy;
        }

        public static void Destroy(GameObject obj, float t)
        {
            PlayerLoop.destroyAt.Add((obj, Time.time + t));
        }

        static GameObject Copy(GameObject original, GameObject parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(original.name, parent) { tag = original.tag, activeSelf = original.activeSelf };
            map[original] = copy;

            foreach (var component in original.components)
            {
                map[component] = component is Transform ? copy.transform : copy.Attach((Component)Activator.CreateInstance(component.GetType()));
            }

            foreach (var child in original.children)
            {
                Copy(child, copy, map);
            }

            return copy;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();
        internal GameObject parent;
        internal bool inScene;

        /// <summary>
        /// As in Unity, a new object joins the scene; a child joins with its parent.
        /// </summary>
        public GameObject(string name, GameObject parent = null)
        {
            this.name = name;
            this.parent = parent;
            AddComponent<Transform>();

            if (parent != null)
            {
                parent.children.Add(this);
            }

            if (parent == null || parent.inScene)
            {
                PlayerLoop.Join(this);
            }
        }

        public Transform transform => GetComponent<Transform>();

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy => activeSelf && (parent == null || parent.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)Attach(new T());
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            return GetComponent<T>() ?? children.Select(child => child.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        public Vector3 position;

        public void Translate(Vector3 translation)
        {
            position = new Vector3(position.x + translation.x, position.y + translation.y, position.z + translation.z);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized]
        internal bool started;

        /// <summary>
        /// Each running coroutine, with the scaled time at which it resumes.
        /// </summary>
        [NonSerialized]
        internal readonly Dictionary<IEnumerator, double> coroutines = new Dictionary<IEnumerator, double>();

        public void StartCoroutine(IEnumerator routine)
        {
            Resume(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            coroutines.Remove(routine);
        }

        internal void Resume(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines[routine] = Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0);
            }
            else
            {
                coroutines.Remove(routine);
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1f;

        /// <summary>
        /// Scaled seconds since launch.
        /// </summary>
        internal static double time;
    }

    public static class Screen
    {
        public static int width;
        public static int height;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Input
    {
        /// <summary>
        /// The phone's tilt, set by the host.
        /// </summary>
        public static Vector3 acceleration;
    }

    public static class Random
    {
        // A fixed seed, so that runs repeat.
        private static readonly System.Random random = new System.Random(1);

        public static int Range(int minInclusive, int maxExclusive)
        {
            return random.Next(minInclusive, maxExclusive);
        }

        public static float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }
    }

    public static class Mathf
    {
        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3();

        public float sqrMagnitude => x * x + y * y + z * z;

        public void Normalize()
        {
            this = this * (1f / (float)Math.Sqrt(sqrMagnitude));
        }

        public static Vector3 operator *(Vector3 v, float f)
        {
            return new Vector3(v.x * f, v.y * f, v.z * f);
        }
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Bounds
    {
        public Vector3 extents;
    }

    public class Logger
    {
        public bool logEnabled = true;
    }

    public static class Debug
    {
        public static readonly Logger unityLogger = new Logger();

        public static void Log(object message)
        {
            if (unityLogger.logEnabled)
            {
                Console.WriteLine(message);
            }
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize;

        public static Camera main => PlayerLoop.objects.Where(obj => obj.tag == "MainCamera").Select(obj => obj.GetComponent<Camera>()).FirstOrDefault(camera => camera != null);

        /// <summary>
        /// For an orthographic camera: the screen spans 2 × orthographicSize in height, and the
        /// screen's aspect gives the width, around the camera's position.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var center = transform.position;
            float halfWidth = orthographicSize * Screen.width / Screen.height;

            return new Vector3(center.x + (2f * position.x / Screen.width - 1f) * halfWidth, center.y + (2f * position.y / Screen.height - 1f) * orthographicSize, center.z + position.z);
        }
    }

    /// <summary>
    /// A blank sprite: the host sets its bounds.
    /// </summary>
    public class Renderer : Component
    {
        public Bounds bounds;
    }

    /// <summary>
    /// Keeps what the scripts set; its position is its transform's.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public bool freezeRotation;
        public float gravityScale = 1f;
        public bool useAutoMass;
        public float mass = 1f;

        public Vector2 position => transform.position;

        public void MovePosition(Vector2 position)
        {
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }

        public void AddTorque(float torque)
        {
            angularVelocity += torque * Time.deltaTime;
        }
    }

    public class Collider2D : Behaviour
    {
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
    }

    public class Collision2D
    {
        public readonly GameObject gameObject;
        public readonly Collider2D collider;

        internal Collision2D(GameObject other)
        {
            gameObject = other;
            collider = other.GetComponent<Collider2D>();
        }
    }

    /// <summary>
    /// A blank placeholder: a name and a length.
    /// </summary>
    public class AudioClip : Object
    {
        public readonly float length;

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    /// <summary>
    /// Sounds nothing: it keeps what plays since when, on audio time, which runs on while
    /// timeScale is 0.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public int priority = 128;
        private bool playing;
        private double start;
        private AudioClip oneShot;
        private double oneShotStart;

        public bool isPlaying => enabled && playing && clip != null && (loop || PlayerLoop.audioTime < start + clip.length);

        /// <summary>
        /// The clip heard now, for the host's screen print.
        /// </summary>
        public AudioClip heard => isPlaying && PlayerLoop.audioTime >= start ? clip : oneShot != null && PlayerLoop.audioTime < oneShotStart + oneShot.length ? oneShot : null;

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            playing = enabled;
            start = PlayerLoop.audioTime + delay;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            oneShot = clip;
            oneShotStart = PlayerLoop.audioTime;
        }

        public void Stop()
        {
            playing = false;
        }
    }

    /// <summary>
    /// Kept in a file in the folder the game runs in, read at launch; a missing key reads 0.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FILE = "PlayerPrefs.txt";
        private static readonly Dictionary<string, string> prefs = File.Exists(FILE) ? File.ReadAllLines(FILE).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]) : new Dictionary<string, string>();

        public static int GetInt(string key)
        {
            return prefs.TryGetValue(key, out var value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0;
        }

        public static float GetFloat(string key)
        {
            return prefs.TryGetValue(key, out var value) ? float.Parse(value, CultureInfo.InvariantCulture) : 0f;
        }

        public static void SetInt(string key, int value)
        {
            prefs[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value)
        {
            prefs[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public static void Save()
        {
            File.WriteAllLines(FILE, prefs.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public static class Application
    {
        public static int loadedLevel => 0;

        /// <summary>
        /// Prints the address that a browser would open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("browser opens " + url);
        }

        /// <summary>
        /// Nothing to unload here: the host ends at Quit.
        /// </summary>
        public static void Unload()
        {
        }

        /// <summary>
        /// Saves PlayerPrefs, as Unity does, and ends the player loop.
        /// </summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            PlayerLoop.quit = true;
        }

        /// <summary>
        /// At the end of the step every scene object goes and the scene is built again; statics
        /// survive.
        /// </summary>
        public static void LoadLevel(int index)
        {
            PlayerLoop.reload = true;
        }
    }
}
