// Stand-in for Unity's player loop and its 2D physics messages, driven by the host program (play/):
// it keeps the scene, steps scaled time, starts behaviours, calls FixedUpdate and Update, resumes
// coroutines and delivers the contacts that the host reports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public const float STEP = 0.02f;

        // Sums of steps land a hair off a wait's end.
        private const double SLACK = 1e-6;

        /// <summary>
        /// Every object in the scene, in the order it joined.
        /// </summary>
        public static readonly List<GameObject> objects = new List<GameObject>();

        public static bool quit;
        internal static bool reload;
        internal static double audioTime;
        internal static readonly List<(GameObject obj, double at)> destroyAt = new List<(GameObject, double)>();
        private static Action build;

        /// <summary>
        /// Builds the scene, and again at each LoadLevel.
        /// </summary>
        public static void Load(Action buildScene)
        {
            build = buildScene;
            build();
            Settle();
        }

        /// <summary>
        /// An object kept out of the scene, to be copied by Instantiate; it never starts.
        /// </summary>
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            objects.Remove(prefab);
            prefab.inScene = false;
            return prefab;
        }

        internal static void Join(GameObject obj)
        {
            obj.inScene = true;
            objects.Add(obj);
        }

        /// <summary>
        /// One step of 0.02 s times Time.timeScale; nothing but audio time moves while it is 0.
        /// </summary>
        public static void Step()
        {
            audioTime += STEP;
            Time.deltaTime = STEP * Time.timeScale;

            if (Time.timeScale > 0)
            {
                Time.time += Time.deltaTime;

                Send(Behaviours().Where(behaviour => behaviour.started), "FixedUpdate");
                Send(Behaviours().Where(behaviour => behaviour.started), "Update");

                foreach (var behaviour in Behaviours())
                {
                    foreach (var routine in behaviour.coroutines.Where(pair => pair.Value <= Time.time + SLACK).Select(pair => pair.Key).ToList())
                    {
                        if (behaviour.coroutines.ContainsKey(routine))
                        {
                            behaviour.Resume(routine);
                        }
                    }
                }

                foreach (var due in destroyAt.Where(due => due.at <= Time.time + SLACK).ToList())
                {
                    destroyAt.Remove(due);
                    Remove(due.obj);
                }
            }

            Settle();
        }

        /// <summary>
        /// Ends a step or a host's action: a pending LoadLevel rebuilds the scene, then each new
        /// behaviour of an active object starts, in the order the objects joined.
        /// </summary>
        public static void Settle()
        {
            if (reload)
            {
                reload = false;
                objects.ToList().ForEach(Remove);
                destroyAt.Clear();
                build();
            }

            foreach (var behaviour in Behaviours().Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                Send(new[] { behaviour }, "Start");
            }
        }

        /// <summary>
        /// Both objects get OnCollisionEnter2D, each told of the other.
        /// </summary>
        public static void Collide(GameObject a, GameObject b)
        {
            if (Touchable(a) && Touchable(b))
            {
                Send(a.components.OfType<MonoBehaviour>(), "OnCollisionEnter2D", new Collision2D(b));
                Send(b.components.OfType<MonoBehaviour>(), "OnCollisionEnter2D", new Collision2D(a));
            }
        }

        public static void Trigger(GameObject trigger, GameObject other)
        {
            if (Touchable(trigger) && Touchable(other))
            {
                Send(trigger.components.OfType<MonoBehaviour>(), "OnTriggerEnter2D", other.GetComponent<Collider2D>());
            }
        }

        private static bool Touchable(GameObject obj)
        {
            return obj.inScene && obj.activeInHierarchy && obj.GetComponent<Collider2D>() is Collider2D collider && collider.enabled;
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(obj => obj.activeInHierarchy).SelectMany(obj => obj.components.OfType<MonoBehaviour>()).Where(behaviour => behaviour.enabled).ToList();
        }

        private static void Send(IEnumerable<MonoBehaviour> behaviours, string message, params object[] arguments)
        {
            foreach (var behaviour in behaviours.ToList())
            {
                behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, arguments, null);
            }
        }

        /// <summary>
        /// The object and its children leave the scene; their coroutines end.
        /// </summary>
        private static void Remove(GameObject obj)
        {
            obj.inScene = false;
            objects.Remove(obj);

            foreach (var behaviour in obj.components.OfType<MonoBehaviour>())
            {
                behaviour.coroutines.Clear();
            }

            obj.children.ForEach(Remove);
        }
    }
}
