using System;
using System.Collections;
using UnityEngine;
using Object = System.Object;

namespace LANNOLIX.Coroutines {
    /// <summary>
    /// Implementation of an IEnumerator controller that uses object pooling for extreme memory
    /// performance optimization on iOS and mobile devices, etc. Can be called to obj.StartCoroutine
    /// actions. Also uses some flags that can be used to stop the coroutines using return statements
    /// as well as commands.
    ///
    /// Also allows passing in callback types for work that is easily chained following the chain of
    /// events.
    /// </summary>
    public interface ICoroutineCommandRunner {
        /// <summary>
        /// Use this intentionally to put an object in the execution state that does not
        /// run managed code.
        /// </summary>
        IUnmanagedCoroutineRunner unmanaged{get;}
        
        /// <summary>
        /// Pass in an object that implements IEnumerator for building your own status control
        /// coroutines that can be extremely efficiently pooled for additional performance.
        ///
        /// The object will be executed once.
        /// </summary>
        /// <param name="enumerator">The object to harvest or execute as a coroutine</param>
        /// <param name="runImmediately">defaults as true, used to separate Scene initialization List
        ///                              of coroutines</param>
        /// <returns>A pooled object that contains the coroutine and used for running followup
        ///          calls after the coroutine's execution. </returns>
        ICoroutineCommand Run(YieldCommandDelegate enumerator, bool runImmediately = true);

        /// <summary>
        /// Run a previously created Coroutine after the existing Coroutine has run.
        /// </summary>
        /// <param name="command">The PooledCoroutine to also execute</param>
        /// <param name="runImmediately"></param>
        /// <returns></returns>
        ICoroutineCommand Run(ICoroutineCommand command, bool runImmediately = true);

        /// <summary>
        /// Yields for the given YieldInstruction as a pooled coroutine command.
        /// </summary>
        /// <param name="instruction">The YieldInstruction to yield for in our coroutine</param>
        /// <param name="runImmediately">should the command run immediately, or just return the command
        ///                              so it can be done later</param>
        /// <returns>An executable coroutine command</returns>
        ICoroutineCommand Yield(YieldInstruction instruction, bool runImmediately = true);

        /// <summary>
        /// Yield for the given seconds
        /// </summary>
        /// <param name="seconds"></param>
        /// <param name="runImmediately"></param>
        /// <returns></returns>
        ICoroutineCommand YieldForSeconds(float seconds, bool runImmediately = true);

        /// <summary>
        /// Ensures a full frame will display before next step takes place
        /// </summary>
        /// <param name="runImmediately"></param>
        /// <returns></returns>
        ICoroutineCommand YieldForFrame(bool runImmediately = true);

        /// <summary>
        /// Yield a number of frames before the rest of the coroutine can take place
        /// </summary>
        /// <param name="numFrames"></param>
        /// <param name="runImmediately"></param>
        /// <returns></returns>
        ICoroutineCommand YieldForFrames(int numFrames, bool runImmediately = true);

        /// <summary>
        /// Waits until the next fixed update frame
        /// </summary>
        /// <param name="runImmediately"></param>
        /// <returns></returns>
        ICoroutineCommand YieldForFixedUpdate(bool runImmediately = true);

        /// <summary>
        /// Waits until some condition is true, without causing the unity to freeze.
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="runImmediately"></param>
        /// <returns></returns>
        ICoroutineCommand YieldUntilTrue(Func<bool> condition, bool runImmediately = true);

        /// <summary>
        /// Attempts to stop the coroutine if it's running.
        /// </summary>
        /// <param name="coroutineCommand">The command to stop and recycle</param>
        void Stop(ICoroutineCommand coroutineCommand);
    }
}
