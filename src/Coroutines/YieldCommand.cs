/*
 * Gives callers one Obtain entry point per argument count. Each overload forwards to the matching
 * pooled command class, whose instances can be chained and then started on any
 * ICoroutineCommandRunner.
 */
using LANNOLIX.Coroutines.Internals;

namespace LANNOLIX.Coroutines {
    /// <summary>
    /// Ease of use methods for generating yieldable coroutines that can be executed by any
    /// ICoroutineCommandRunner. The yields can be chained together in different orders for
    /// execution with ThenExecuteForYield
    /// </summary>
    public static class YieldCommand {
        public static ICoroutineCommand Obtain(YieldCommandDelegate action) {
            return BaseCoroutineCommandImpl.Obtain(action);
        }

        /// <summary>
        /// The type parameters are inferred from the arguments, which picks the pool of that closed
        /// type.
        /// </summary>
        public static ICoroutineCommand Obtain<TArg1>(TArg1 arg1, YieldCommandDelegate<TArg1> action) {
            return BaseCoroutineCommandImpl<TArg1>.Obtain(arg1, action);
        }

        public static ICoroutineCommand Obtain<TArg1, TArg2>(TArg1 arg1, TArg2 arg2, YieldCommandDelegate<TArg1, TArg2> action) {
            return BaseCoroutineCommandImpl<TArg1, TArg2>.Obtain(arg1, arg2, action);
        }

        public static ICoroutineCommand Obtain<TArg1, TArg2, TArg3>(TArg1 arg1, TArg2 arg2, TArg3 arg3, YieldCommandDelegate<TArg1, TArg2, TArg3> action) {
            return BaseCoroutineCommandImpl<TArg1, TArg2, TArg3>.Obtain(arg1, arg2, arg3, action);
        }

        public static ICoroutineCommand Obtain<TArg1, TArg2, TArg3, TArg4>(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, YieldCommandDelegate<TArg1, TArg2, TArg3, TArg4> action) {
            return BaseCoroutineCommandImpl<TArg1, TArg2, TArg3, TArg4>.Obtain(arg1, arg2, arg3, arg4, action);
        }

        /// <summary>
        /// Needs a non-null command. It returns null so a caller can clear its reference in the
        /// same statement: cmd = YieldCommand.Recycle(cmd).
        /// </summary>
        public static ICoroutineCommand Recycle(ICoroutineCommand iCoroutineCommand) {
            iCoroutineCommand.Recycle();
            return null;
        }
    }
}
