/*
 * Turns waits and delegates into pooled coroutine commands and starts them on a MonoBehaviour.
 * Each public Run or Yield method hands a cached delegate and its argument to the nested Runner.
 * The Runner obtains a pooled command through YieldCommand, sets the command's CommandRunner and
 * starts a wrapper coroutine on the owning behaviour. It keeps each started Coroutine under the
 * command's Id so Stop can halt it, and when the wrapper finishes it removes that entry and
 * recycles the command. Awake must run before any call, because the delegates and the Runner are
 * created there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Coroutines.Internals;
using UnityEngine;

namespace LANNOLIX.Coroutines {
    /// <summary>
    /// CoroutineCommandRunner implements this explicitly and passes each call straight to
    /// MonoBehaviour.StartCoroutine or StopCoroutine, with no command or Id bookkeeping.
    /// </summary>
    public interface IUnmanagedCoroutineRunner {
        /// <summary>
        /// If the managed environment does not require a separate StartCoroutine handler,
        /// it can be passed in using this method, still using managed commands.
        /// </summary>
        /// <param name="routine"></param>
        /// <returns></returns>
        Coroutine StartCoroutine(IEnumerator routine);

        /// <summary>
        /// If the managed environment does not require a separate StopCoroutine handler,
        /// it can be passed in using this method, still using managed commands.
        /// </summary>
        /// <param name="routine"></param>
        void StopCoroutine(Coroutine routine);
    }

    public class CoroutineCommandRunner : MonoBehaviour, ICoroutineCommandRunner, IUnmanagedCoroutineRunner {
        /// <summary>
        /// Created in Awake. Every pass-through below dereferences it, so calling them before Awake
        /// throws a NullReferenceException.
        /// </summary>
        private Runner _runner;

        #region YieldCommandDelegates for pooling
        /// <summary>
        /// One instance is yielded by every fixed-update wait this runner starts, instead of a new
        /// one per wait.
        /// </summary>
        private readonly WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();

        /// <summary>
        /// Converting a method group to a delegate creates a new delegate object each time, so
        /// Awake builds these once and every Yield call reuses them.
        /// </summary>
        private YieldCommandDelegate<float> _yieldForSecondsCoroutineDelegate;
        private YieldCommandDelegate<int> _yieldForFramesCoroutineDelegate;
        private YieldCommandDelegate<Func<bool>> _yieldUntilTrueCoroutineDelegate;
        private YieldCommandDelegate _yieldForFixedUpdateDelegate;
        private YieldCommandDelegate<YieldInstruction> _yieldForInstructionDelegate;
        #endregion

        /// <summary>
        /// Returns this object as its explicit IUnmanagedCoroutineRunner, whose methods bypass the
        /// Runner entirely.
        /// </summary>
        public IUnmanagedCoroutineRunner unmanaged => this;

        protected virtual void Awake() {
            _yieldForInstructionDelegate = YieldForInstruction;
            _yieldForFixedUpdateDelegate = YieldForFixedUpdateCoroutine;
            _yieldUntilTrueCoroutineDelegate = YieldUntilTrueCoroutine;
            _yieldForSecondsCoroutineDelegate = YieldForSecondsCoroutine;
            _yieldForFramesCoroutineDelegate = YieldForFramesCoroutine;

            _runner = new Runner(this);
        }

        /// <summary>
        /// A magnitude under 0.001 waits a single frame instead of allocating a WaitForSeconds. For
        /// example, 0.0005 yields null once, while 0.5 yields WaitForSeconds(0.5).
        /// </summary>
        private IEnumerator YieldForSecondsCoroutine(float seconds) {
            if (Math.Abs(seconds) < 0.001f) {
                yield return null;
            } else {
                yield return new WaitForSeconds(seconds);
            }
        }

        /// <summary>
        /// Yields null once per frame, so 3 pauses three frames; for 0 or a negative count the body
        /// never runs and nothing is yielded.
        /// </summary>
        private IEnumerator YieldForFramesCoroutine(int frames) {
            for (var i = 0; i < frames; ++i) {
                yield return null;
            }
        }

        /// <summary>
        /// The condition is checked before the first yield, so one that is already true ends the
        /// wait without pausing; otherwise it is polled once per frame.
        /// </summary>
        private IEnumerator YieldUntilTrueCoroutine(Func<bool> condition) {
            while (!condition()) {
                yield return null;
            }
        }

        private IEnumerator YieldForFixedUpdateCoroutine() {
            yield return _waitForFixedUpdate;
        }

        private IEnumerator YieldForInstruction(YieldInstruction instruction) {
            yield return instruction;
        }

        #region ICoroutineCommandRunner pass throughs

        public ICoroutineCommand Run(YieldCommandDelegate enumerator, bool runImmediately = true) {
            return _runner.Run(enumerator, runImmediately);
        }

        public ICoroutineCommand Run(ICoroutineCommand command, bool runImmediately = true) {
            return _runner.Run(command, runImmediately);
        }

        public ICoroutineCommand Yield(YieldInstruction instruction, bool runImmediately = true) {
            return _runner.Run(instruction, _yieldForInstructionDelegate, runImmediately);
        }

        public ICoroutineCommand YieldForSeconds(float seconds, bool runImmediately = true) {
            return _runner.Run(seconds, _yieldForSecondsCoroutineDelegate, runImmediately);
        }

        public ICoroutineCommand YieldForFrame(bool runImmediately = true) {
            return YieldForFrames(1, runImmediately);
        }

        public ICoroutineCommand YieldForFrames(int numFrames, bool runImmediately = true) {
            return _runner.Run(numFrames, _yieldForFramesCoroutineDelegate, runImmediately);
        }

        public ICoroutineCommand YieldForFixedUpdate(bool runImmediately = true) {
            return _runner.Run(_yieldForFixedUpdateDelegate, runImmediately);
        }

        public ICoroutineCommand YieldUntilTrue(Func<bool> condition, bool runImmediately = true) {
            return _runner.Run(condition, _yieldUntilTrueCoroutineDelegate, runImmediately);
        }

        public void Stop(ICoroutineCommand coroutineCommand) {
            _runner.Stop(coroutineCommand);
        }

        #endregion

        #region Unmanaged handlers for proxied managed implementation

        Coroutine IUnmanagedCoroutineRunner.StartCoroutine(IEnumerator routine) {
            return StartCoroutine(routine);
        }

        void IUnmanagedCoroutineRunner.StopCoroutine(Coroutine routine) {
            StopCoroutine(routine);
        }

        #endregion

        /// <summary>
        /// Bookkeeping for one behaviour: scope starts and stops the coroutines, and _coroutines
        /// maps each command Id to the Coroutine started for it.
        /// </summary>
        private class Runner {
            private Dictionary<int, Coroutine> _coroutines = new Dictionary<int, Coroutine>();

            private MonoBehaviour scope;

            internal Runner(MonoBehaviour scope) {
                this.scope = scope;
            }

            internal ICoroutineCommand Run<TArg1>(TArg1 arg1, YieldCommandDelegate<TArg1> runnable, bool runImmediately = true) {
                return Run(YieldCommand.Obtain(arg1, runnable), runImmediately);
            }

            internal ICoroutineCommand Run<TArg1, TArg2>(TArg1 arg1, TArg2 arg2, YieldCommandDelegate<TArg1, TArg2> runnable, bool runImmediately = true) {
                return Run(YieldCommand.Obtain(arg1, arg2, runnable), runImmediately);
            }

            internal ICoroutineCommand Run<TArg1, TArg2, TArg3>(TArg1 arg1, TArg2 arg2, TArg3 arg3, YieldCommandDelegate<TArg1, TArg2, TArg3> runnable, bool runImmediately = true) {
                return Run(YieldCommand.Obtain(arg1, arg2, arg3, runnable), runImmediately);
            }

            internal ICoroutineCommand Run<TArg1, TArg2, TArg3, TArg4>(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, YieldCommandDelegate<TArg1, TArg2, TArg3, TArg4> runnable, bool runImmediately = true) {
                return Run(YieldCommand.Obtain(arg1, arg2, arg3, arg4, runnable), runImmediately);
            }

            internal ICoroutineCommand Run(YieldInstruction yieldInstruction, YieldCommandDelegate<YieldInstruction> coroutine, bool runImmediately = true) {
                return Run(YieldCommand.Obtain(yieldInstruction, coroutine), runImmediately);
            }

            internal ICoroutineCommand Run(YieldCommandDelegate runnable, bool runImmediately = true) {
                return Run(YieldCommand.Obtain(runnable), runImmediately);
            }

            /// <summary>
            /// With runImmediately false the command is returned with no runner set and nothing
            /// started, so it can be passed back here later. Running a command whose Id is already
            /// stored replaces the entry, leaving only the newest Coroutine reachable through Stop.
            /// </summary>
            internal ICoroutineCommand Run(ICoroutineCommand coroutineCommand, bool runImmediately = true) {
                if (runImmediately) {
                    // The cast holds because scope is the CoroutineCommandRunner that built this
                    // Runner in Awake.
                    coroutineCommand.CommandRunner = (ICoroutineCommandRunner) scope;
                    _coroutines[coroutineCommand.Id] = scope.StartCoroutine(RunCoroutine(coroutineCommand));
                }

                return coroutineCommand;
            }

            /// <summary>
            /// Null is ignored. The command's own Stop runs first; the stored Coroutine is then
            /// halted and dropped. A command never started here, or already finished, has no entry,
            /// so only its own Stop applies.
            /// </summary>
            public void Stop(ICoroutineCommand coroutineCommand) {
                if (coroutineCommand != null) {
                    coroutineCommand.Stop();
                    if (_coroutines.TryGetValue(coroutineCommand.Id, out var coroutine)) {
                        scope.StopCoroutine(coroutine);
                        _coroutines.Remove(coroutineCommand.Id);
                    }
                }
            }

            /// <summary>
            /// Removal and recycling happen only when the command's enumerator, follow-ups
            /// included, runs to its end; a coroutine halted through Stop never reaches them.
            /// </summary>
            private IEnumerator RunCoroutine(ICoroutineCommand coroutineCommand) {
                yield return coroutineCommand.ExecuteForYield();
                _coroutines.Remove(coroutineCommand.Id);

                coroutineCommand.Recycle();
            }
        }
    }
}
