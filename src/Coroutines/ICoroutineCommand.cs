using System;
using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Commands;
using LANNOLIX.Coroutines.Internals;
using UnityEngine;
using Object = System.Object;

namespace LANNOLIX.Coroutines {
    /// <summary>
    /// This method can be passed into Run with arguments. First one is where it's
    /// executed so can call private methods directly, some additional object for
    /// passing in loop control, etc.
    /// </summary>
    public delegate IEnumerator YieldCommandDelegate();

    /// <summary>
    /// The first argument is named scope, but it carries whatever value the runner binds, such as
    /// seconds or a condition.
    /// </summary>
    public delegate IEnumerator YieldCommandDelegate<T>(T scope);

    public delegate IEnumerator YieldCommandDelegate<T, U>(T scope, U arg1);

    public delegate IEnumerator YieldCommandDelegate<T, U, V>(T scope, U arg1, V arg2);

    public delegate IEnumerator YieldCommandDelegate<T, U, V, W>(T scope, U arg1, V arg2, W arg3);

    /// <summary>
    /// A pooled, chainable wait. After Recycle the instance may be handed out again, so callers
    /// must drop their references to it.
    /// </summary>
    public interface ICoroutineCommand : IExecute {
        /// <summary>
        /// The monobehaviour that executes the yield instruction when command is started
        /// </summary>
        ICoroutineCommandRunner CommandRunner { get; set; }

        /// <summary>
        /// flag to detect if the coroutine is actively running
        /// </summary>
        bool isExecuting { get; }

        /// <summary>
        /// One way to quickly access if we should execute, then remove the coroutine from the dictionary
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Follow after this by any non-yielding Command/type of action.
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        ICommand ThenExecute(ICommand command);

        /// <summary>
        /// Follow after this by any other yielding Coroutine Command
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        ICoroutineCommand ThenExecuteForYield(ICoroutineCommand command);

        /// <summary>
        /// Recycles the given Coroutine and recursively its ThenExecuteForYield/ThenExecute
        /// followup methods.
        /// </summary>
        /// <returns>Currently, only returns null</returns>
        ICoroutineCommand Recycle();
    }
}
