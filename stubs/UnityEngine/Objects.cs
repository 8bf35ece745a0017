// Stand-in for the Unity engine, not the engine itself: objects, game objects and behaviours,
// with only the members that the library uses.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public string name { get; set; }

        internal bool destroyed;

        /// <summary>
        /// Destroys a GameObject at once: its behaviours get OnDestroy and lose their coroutines.
        /// </summary>
        public static void Destroy(Object obj) {
            (obj as GameObject)?.DestroyNow();
        }

        /// <summary>
        /// No scene is ever loaded in the stand-in, so every object already survives. As in the
        /// engine, the call is refused outside play mode.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) {
            if (!Application.isPlaying) {
                throw new System.InvalidOperationException("DontDestroyOnLoad can only be used in play mode");
            }
        }

        /// <summary>
        /// As in the engine, a destroyed object tests false.
        /// </summary>
        public static implicit operator bool(Object exists) {
            return (object) exists != null && !exists.destroyed;
        }
    }

    public sealed class GameObject : Object {
        private readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();

        public GameObject(string name) {
            this.name = name;
        }

        /// <summary>
        /// Creates the behaviour on this object and sends it Awake, as the engine does.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour, new() {
            var behaviour = new T { gameObject = this };
            _behaviours.Add(behaviour);
            Send(behaviour, "Awake");
            return behaviour;
        }

        internal void DestroyNow() {
            if (destroyed) {
                return;
            }

            destroyed = true;
            foreach (var behaviour in _behaviours) {
                behaviour.destroyed = true;
                EngineLoop.StopAll(behaviour);
                Send(behaviour, "OnDestroy");
            }
        }

        private static void Send(MonoBehaviour behaviour, string message) {
            behaviour.GetType()
                     .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[0], null)
                     ?.Invoke(behaviour, null);
        }
    }

    public class MonoBehaviour : Object {
        public GameObject gameObject { get; internal set; }

        public Coroutine StartCoroutine(IEnumerator routine) {
            return EngineLoop.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine) {
            EngineLoop.Stop(routine);
        }
    }

    public static class Application {
        /// <summary>
        /// The stand-in is a player; a host may set this false to act as the editor.
        /// </summary>
        public static bool isPlaying { get; set; } = true;
    }

    public static class Debug {
        public static void Log(object message) {
            System.Console.WriteLine(message);
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : System.Attribute {
    }
}
