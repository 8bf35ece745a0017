// Stand-in for the Unity engine, not the engine itself: its coroutine loop and yield
// instructions. The host plays each frame with EngineLoop.PlayFrame.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class YieldInstruction {
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction {
    }

    /// <summary>
    /// A running routine with the nested routines that it waits in, innermost on top.
    /// </summary>
    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        internal bool done;
        internal bool waitsForFixedUpdate;
        internal float resumeAt;
        internal int lastFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            this.owner = owner;
            routines.Push(routine);
        }
    }

    public static class EngineLoop {
        private static readonly List<Coroutine> _running = new List<Coroutine>();
        private static int _frame;
        private static float _time;

        /// <summary>
        /// Plays one frame of the given length: a fixed step first, then the frame's update.
        /// </summary>
        public static void PlayFrame(float seconds) {
            _frame++;
            _time += seconds;
            Resume(true);
            Resume(false);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine) {
            var coroutine = new Coroutine(owner, routine);
            Step(coroutine);
            if (!coroutine.done) {
                _running.Add(coroutine);
            }

            return coroutine;
        }

        internal static void Stop(Coroutine coroutine) {
            if (coroutine != null) {
                coroutine.done = true;
                _running.Remove(coroutine);
            }
        }

        internal static void StopAll(MonoBehaviour owner) {
            foreach (var coroutine in _running.FindAll(c => c.owner == owner)) {
                Stop(coroutine);
            }
        }

        private static void Resume(bool fixedStep) {
            foreach (var coroutine in _running.ToArray()) {
                if (!coroutine.done && coroutine.lastFrame != _frame && coroutine.waitsForFixedUpdate == fixedStep &&
                    (fixedStep || _time >= coroutine.resumeAt)) {
                    Step(coroutine);
                }
            }

            _running.RemoveAll(c => c.done);
        }

        /// <summary>
        /// Runs the innermost routine up to its next yield; a yielded IEnumerator runs at once as a
        /// nested routine and its parent resumes as soon as it ends.
        /// </summary>
        private static void Step(Coroutine coroutine) {
            coroutine.lastFrame = _frame;
            while (!coroutine.done) {
                var routine = coroutine.routines.Peek();
                if (!routine.MoveNext()) {
                    coroutine.routines.Pop();
                    coroutine.done |= coroutine.routines.Count == 0;
                } else if (routine.Current is IEnumerator nested) {
                    coroutine.routines.Push(nested);
                } else {
                    coroutine.waitsForFixedUpdate = routine.Current is WaitForFixedUpdate;
                    coroutine.resumeAt = _time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f);
                    return;
                }
            }
        }
    }
}
