using System.Collections;
using UnityEngine;

namespace LANNOLIX.Coroutines {
    /// <summary>
    /// Yields the given IEnumerator as a non-blocking Unity Coroutine but a different
    /// monobehaviour is used than the yielding class. This is efficient when you want
    /// the same class to yield blocking gameplay processes without blocking itself.
    /// </summary>
    [ExecuteInEditMode]
    public class AnywhereCoroutine : CoroutineCommandRunner {
        /// <summary>
        /// Creates the runner on first use, so callers never need one placed in a scene. In play mode
        /// the object survives scene loads.
        /// </summary>
        public static ICoroutineCommandRunner Instance {
            get {
                if (_instance == null) {
                    var obj = new GameObject("AnywhereCoroutine");
                    _instance = obj.AddComponent<AnywhereCoroutine>();
                    if (Application.isPlaying) {
                        DontDestroyOnLoad(obj);
                    }
                }

                return _instance;
            }
        }

        protected override void Awake() {
            // Outside play mode this only builds the runner, so edit-mode instances never claim the
            // singleton.
            if (Application.isPlaying) {
                // A second runner in play mode destroys itself, leaving only one persistent
                // instance.
                if (_instance != null) {
                    Destroy(this.gameObject);
                    return;
                }

                _instance = this;
                base.Awake();
                DontDestroyOnLoad(this.gameObject);
            } else {
                base.Awake();
            }
        }

        private static ICoroutineCommandRunner _instance;

        protected virtual void Start() {
        }

        protected virtual void OnDestroy() {
            // Clears the field only when this object is the singleton, so a destroyed
            // duplicate cannot unset the real one.
            if (_instance == this) {
                _instance = null;
            }
        }
    }
}
