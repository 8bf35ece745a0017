/*
 * Wraps a delegate and up to four arguments as a reusable coroutine command that runs the
 * delegate's enumerator and then an optional follow-up. Five classes repeat the same logic for
 * zero to four arguments. Each closed type keeps its own static pool, while all of them draw Ids
 * from the single counter in the non-generic class. Obtain takes an instance from the pool and
 * fills it. ExecuteForYield marks the command executing while the delegate's enumerator runs, then
 * chains to a follow-up. Recycle clears the delegate, recycles the follow-ups recursively and
 * returns the instance to its pool.
 */
using System;
using System.Collections;
using LANNOLIX.Commands;
using LANNOLIX.Pools;
using UnityEngine;

namespace LANNOLIX.Coroutines.Internals {
    /// <summary>
    /// Concrete implementation for YieldCommands
    /// </summary>
    internal class BaseCoroutineCommandImpl : ICoroutineCommand {
        /// <summary>
        /// Set by the runner's Run just before the command starts; nothing in these classes reads
        /// it.
        /// </summary>
        public ICoroutineCommandRunner CommandRunner { get; set; }

        public SyncType syncType => SyncType.Yield;

        /// <summary>
        /// Only one follow-up runs. When both are set, ExecuteForYield takes the coroutine and
        /// skips the command, though Recycle recycles both.
        /// </summary>
        private ICommand _followupCommand;
        private ICoroutineCommand _followUpCoroutine;
        protected YieldCommandDelegate _action;

        #region Object Pool

        /// <summary>
        /// A static field of a non-generic class, so this pool holds only zero-argument commands.
        /// </summary>
        private static readonly Pool<BaseCoroutineCommandImpl> _pool = new Pool<BaseCoroutineCommandImpl>(2);

        /// <summary>
        /// The instance may be a reused one. Init overwrites only its delegate, and the Id from its
        /// construction carries over.
        /// </summary>
        internal static BaseCoroutineCommandImpl Obtain(YieldCommandDelegate action) {
            var command = _pool.Obtain();
            command.Init(action);
            return command;
        }

        #endregion

        /// <summary>
        /// One static counter for every command type, so no two commands share an Id. Each
        /// instance gets its Id once, in its constructor, and keeps it across reuse, so the
        /// runner's dictionary keys stay stable.
        /// </summary>
        internal static int _ids = 0;

        public int Id { get; protected set; }

        public bool isExecuting { get; private set; }

        /// <summary>
        /// Post-increment: the first command built across every arity gets 0, the next gets 1, and
        /// so on.
        /// </summary>
        public BaseCoroutineCommandImpl() {
            Id = BaseCoroutineCommandImpl._ids++;
        }

        protected void Init(YieldCommandDelegate value) {
            _action = value;
        }

        /// <summary>
        /// Returns the given command rather than this, so a chain ends with that plain command.
        /// </summary>
        public ICommand ThenExecute(ICommand command) {
            return _followupCommand = command;
        }

        /// <summary>
        /// Nothing runs until the runner first advances this enumerator. A null delegate skips
        /// straight to the follow-up.
        /// </summary>
        public virtual IEnumerator ExecuteForYield() {
            isExecuting = true;
            if (_action != null) {
                yield return _action();
            }

            // Cleared before the follow-up starts, so calling Stop on this command while a
            // follow-up runs does nothing.
            isExecuting = false;
            if (_followUpCoroutine != null) {
                yield return _followUpCoroutine.ExecuteForYield();
            } else if (_followupCommand != null) {
                _followupCommand.Execute();
            }
        }

        /// <summary>
        /// Acts only while the delegate's enumerator runs. The flag is cleared first because
        /// AnywhereCoroutine's Stop calls this Stop again, and with the flag false that nested call
        /// returns at once. The command is halted through the AnywhereCoroutine singleton, which is
        /// created if none exists, and is then recycled.
        /// </summary>
        public void Stop() {
            // Runs on every call, including the nested one from the runner, so one effective stop
            // logs twice: first with true, then with false.
            Debug.Log("Stopping  " + Id + " isExecuting " + isExecuting);
            if (isExecuting) {
                isExecuting = false;
                AnywhereCoroutine.Instance.Stop(this);
                Recycle();
            }
        }

        /// <summary>
        /// Returns the argument, so calls chain forward:
        /// a.ThenExecuteForYield(b).ThenExecuteForYield(c) runs a, then b, then c.
        /// </summary>
        public ICoroutineCommand ThenExecuteForYield(ICoroutineCommand command) {
            _followUpCoroutine = command;
            return command;
        }

        /// <summary>
        /// Returns null so callers can write cmd = cmd.Recycle() and drop their reference.
        /// Follow-ups are recycled first, which walks the whole chain: recycling a in a -&gt; b
        /// -&gt; c also recycles b and then c.
        /// </summary>
        public virtual ICoroutineCommand Recycle() {
            _action = null;
            RecycleFollowups();
            _pool.Recycle(this);
            return null;
        }

        private void RecycleFollowups() {
            if (_followUpCoroutine != null) {
                _followUpCoroutine.Recycle();
                _followUpCoroutine = null;
            }

            if (_followupCommand != null) {
                _followupCommand.Recycle();
                _followupCommand = null;
            }
        }
    }

    /// <summary>
    /// Same lifecycle as the zero-argument command, with the argument held in Arg1 and passed to
    /// the delegate when execution starts.
    /// </summary>
    internal class BaseCoroutineCommandImpl<TArg1> : ICoroutineCommand {
        public ICoroutineCommandRunner CommandRunner { get; set; }

        public SyncType syncType => SyncType.Yield;

        private ICommand _followupCommand;
        private ICoroutineCommand _followUpCoroutine;
        protected YieldCommandDelegate<TArg1> _action;
        /// <summary>
        /// Recycle leaves this field alone, so a pooled instance keeps its last argument until the
        /// next Init.
        /// </summary>
        public TArg1 Arg1;

        #region Object Pool

        /// <summary>
        /// Static fields are per closed generic type, so commands taking an int and commands taking
        /// a float never share instances.
        /// </summary>
        private static readonly Pool<BaseCoroutineCommandImpl<TArg1>> _pool = new Pool<BaseCoroutineCommandImpl<TArg1>>(2);

        internal static BaseCoroutineCommandImpl<TArg1> Obtain(TArg1 arg1, YieldCommandDelegate<TArg1> action) {
            var command = _pool.Obtain();
            command.Init(arg1, action);
            return command;
        }

        #endregion

        public int Id { get; protected set; }

        public bool isExecuting { get; private set; }

        public BaseCoroutineCommandImpl() {
            // Uses the non-generic class's counter, so Ids stay unique across all arities.
            Id = BaseCoroutineCommandImpl._ids++;
        }

        protected void Init(TArg1 arg1, YieldCommandDelegate<TArg1> value) {
            _action = value;
            Arg1 = arg1;
        }

        public ICommand ThenExecute(ICommand command) {
            return _followupCommand = command;
        }

        public virtual IEnumerator ExecuteForYield() {
            isExecuting = true;
            if (_action != null) {
                yield return _action(Arg1);
            }

            isExecuting = false;
            if (_followUpCoroutine != null) {
                yield return _followUpCoroutine.ExecuteForYield();
            } else if (_followupCommand != null) {
                _followupCommand.Execute();
            }
        }

        /// <summary>
        /// Same guard and order as the zero-argument Stop, but without the log line.
        /// </summary>
        public void Stop() {
            if (isExecuting) {
                isExecuting = false;
                AnywhereCoroutine.Instance.Stop(this);
                Recycle();
            }
        }

        public ICoroutineCommand ThenExecuteForYield(ICoroutineCommand command) {
            _followUpCoroutine = command;
            return command;
        }

        public virtual ICoroutineCommand Recycle() {
            _action = null;
            RecycleFollowups();
            _pool.Recycle(this);
            return null;
        }

        private void RecycleFollowups() {
            if (_followUpCoroutine != null) {
                _followUpCoroutine.Recycle();
                _followUpCoroutine = null;
            }

            if (_followupCommand != null) {
                _followupCommand.Recycle();
                _followupCommand = null;
            }
        }
    }

    /// <summary>
    /// Two-argument variant; the arguments are stored in Arg1 and Arg2 and passed in that order.
    /// </summary>
    internal class BaseCoroutineCommandImpl<TArg1, TArg2> : ICoroutineCommand {
        public ICoroutineCommandRunner CommandRunner { get; set; }

        public SyncType syncType => SyncType.Yield;

        private ICommand _followupCommand;
        private ICoroutineCommand _followUpCoroutine;
        protected YieldCommandDelegate<TArg1, TArg2> _action;
        public TArg1 Arg1;
        public TArg2 Arg2;

        #region Object Pool

        private static readonly Pool<BaseCoroutineCommandImpl<TArg1, TArg2>> _pool = new Pool<BaseCoroutineCommandImpl<TArg1, TArg2>>(2);

        internal static BaseCoroutineCommandImpl<TArg1, TArg2> Obtain(TArg1 arg1, TArg2 arg2, YieldCommandDelegate<TArg1, TArg2> action) {
            var command = _pool.Obtain();
            command.Init(arg1, arg2, action);
            return command;
        }

        #endregion

        public int Id { get; protected set; }

        public bool isExecuting { get; private set; }

        public BaseCoroutineCommandImpl() {
            Id = BaseCoroutineCommandImpl._ids++;
        }

        protected void Init(TArg1 arg1, TArg2 arg2, YieldCommandDelegate<TArg1, TArg2> value) {
            _action = value;
            Arg1 = arg1;
            Arg2 = arg2;
        }

        public ICommand ThenExecute(ICommand command) {
            return _followupCommand = command;
        }

        /// <summary>
        /// Declared without virtual here, unlike the zero- and one-argument forms, so a subclass
        /// cannot override execution for this arity.
        /// </summary>
        public IEnumerator ExecuteForYield() {
            isExecuting = true;
            if (_action != null) {
                yield return _action(Arg1, Arg2);
            }

            isExecuting = false;
            if (_followUpCoroutine != null) {
                yield return _followUpCoroutine.ExecuteForYield();
            } else if (_followupCommand != null) {
                _followupCommand.Execute();
            }
        }

        public void Stop() {
            // As in the zero-argument form, one effective stop logs twice because of the nested
            // call from the runner.
            Debug.Log("Stopping  " + Id + " isExecuting " + isExecuting);
            if (isExecuting) {
                isExecuting = false;
                AnywhereCoroutine.Instance.Stop(this);
                Recycle();
            }
        }

        public ICoroutineCommand ThenExecuteForYield(ICoroutineCommand command) {
            _followUpCoroutine = command;
            return command;
        }

        public virtual ICoroutineCommand Recycle() {
            _action = null;
            RecycleFollowups();
            _pool.Recycle(this);
            return null;
        }

        private void RecycleFollowups() {
            if (_followUpCoroutine != null) {
                _followUpCoroutine.Recycle();
                _followUpCoroutine = null;
            }

            if (_followupCommand != null) {
                _followupCommand.Recycle();
                _followupCommand = null;
            }
        }
    }

    /// <summary>
    /// Three-argument variant with the same pooling, chaining and stop rules.
    /// </summary>
    internal class BaseCoroutineCommandImpl<TArg1, TArg2, TArg3> : ICoroutineCommand {
        public ICoroutineCommandRunner CommandRunner { get; set; }

        public SyncType syncType => SyncType.Yield;

        private ICommand _followupCommand;
        private ICoroutineCommand _followUpCoroutine;
        protected YieldCommandDelegate<TArg1, TArg2, TArg3> _action;
        public TArg1 Arg1;
        public TArg2 Arg2;
        public TArg3 Arg3;

        #region Object Pool

        private static readonly Pool<BaseCoroutineCommandImpl<TArg1, TArg2, TArg3>> _pool = new Pool<BaseCoroutineCommandImpl<TArg1, TArg2, TArg3>>(2);

        internal static BaseCoroutineCommandImpl<TArg1, TArg2, TArg3> Obtain(TArg1 arg1, TArg2 arg2, TArg3 arg3, YieldCommandDelegate<TArg1, TArg2, TArg3> action) {
            var command = _pool.Obtain();
            command.Init(arg1, arg2, arg3, action);
            return command;
        }

        #endregion

        public int Id { get; protected set; }

        public bool isExecuting { get; private set; }

        public BaseCoroutineCommandImpl() {
            Id = BaseCoroutineCommandImpl._ids++;
        }

        protected void Init(TArg1 arg1, TArg2 arg2, TArg3 arg3, YieldCommandDelegate<TArg1, TArg2, TArg3> value) {
            _action = value;
            Arg1 = arg1;
            Arg2 = arg2;
            Arg3 = arg3;
        }

        public ICommand ThenExecute(ICommand command) {
            return _followupCommand = command;
        }

        public IEnumerator ExecuteForYield() {
            isExecuting = true;
            if (_action != null) {
                yield return _action(Arg1, Arg2, Arg3);
            }

            isExecuting = false;
            if (_followUpCoroutine != null) {
                yield return _followUpCoroutine.ExecuteForYield();
            } else if (_followupCommand != null) {
                _followupCommand.Execute();
            }
        }

        public void Stop() {
            Debug.Log("Stopping  " + Id + " isExecuting " + isExecuting);
            if (isExecuting) {
                isExecuting = false;
                AnywhereCoroutine.Instance.Stop(this);
                Recycle();
            }
        }

        public ICoroutineCommand ThenExecuteForYield(ICoroutineCommand command) {
            _followUpCoroutine = command;
            return command;
        }

        public virtual ICoroutineCommand Recycle() {
            _action = null;
            RecycleFollowups();
            _pool.Recycle(this);
            return null;
        }

        private void RecycleFollowups() {
            if (_followUpCoroutine != null) {
                _followUpCoroutine.Recycle();
                _followUpCoroutine = null;
            }

            if (_followupCommand != null) {
                _followupCommand.Recycle();
                _followupCommand = null;
            }
        }
    }

    /// <summary>
    /// Four-argument variant. Its pool is separate for each combination of the four argument types.
    /// </summary>
    internal class BaseCoroutineCommandImpl<TArg1, TArg2, TArg3, TArg4> : ICoroutineCommand {
        public ICoroutineCommandRunner CommandRunner { get; set; }

        public SyncType syncType => SyncType.Yield;

        private ICommand _followupCommand;
        private ICoroutineCommand _followUpCoroutine;
        protected YieldCommandDelegate<TArg1, TArg2, TArg3, TArg4> _action;
        public TArg1 Arg1;
        public TArg2 Arg2;
        public TArg3 Arg3;
        public TArg4 Arg4;

        #region Object Pool

        private static readonly Pool<BaseCoroutineCommandImpl<TArg1, TArg2, TArg3, TArg4>> _pool =
            new Pool<BaseCoroutineCommandImpl<TArg1, TArg2, TArg3, TArg4>>(2);

        internal static BaseCoroutineCommandImpl<TArg1, TArg2, TArg3, TArg4> Obtain(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4,
                                                                                    YieldCommandDelegate<TArg1, TArg2, TArg3, TArg4> action) {
            var command = _pool.Obtain();
            command.Init(arg1, arg2, arg3, arg4, action);
            return command;
        }

        #endregion

        public int Id { get; protected set; }

        public bool isExecuting { get; private set; }

        public BaseCoroutineCommandImpl() {
            Id = BaseCoroutineCommandImpl._ids++;
        }

        protected void Init(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, YieldCommandDelegate<TArg1, TArg2, TArg3, TArg4> value) {
            _action = value;
            Arg1 = arg1;
            Arg2 = arg2;
            Arg3 = arg3;
            Arg4 = arg4;
        }

        public ICommand ThenExecute(ICommand command) {
            return _followupCommand = command;
        }

        public IEnumerator ExecuteForYield() {
            isExecuting = true;
            if (_action != null) {
                yield return _action(Arg1, Arg2, Arg3, Arg4);
            }

            isExecuting = false;
            if (_followUpCoroutine != null) {
                yield return _followUpCoroutine.ExecuteForYield();
            } else if (_followupCommand != null) {
                _followupCommand.Execute();
            }
        }

        public void Stop() {
            Debug.Log("Stopping  " + Id + " isExecuting " + isExecuting);
            if (isExecuting) {
                isExecuting = false;
                AnywhereCoroutine.Instance.Stop(this);
                Recycle();
            }
        }

        public ICoroutineCommand ThenExecuteForYield(ICoroutineCommand command) {
            _followUpCoroutine = command;
            return command;
        }

        public virtual ICoroutineCommand Recycle() {
            _action = null;
            RecycleFollowups();
            _pool.Recycle(this);
            return null;
        }

        private void RecycleFollowups() {
            if (_followUpCoroutine != null) {
                _followUpCoroutine.Recycle();
                _followUpCoroutine = null;
            }

            if (_followupCommand != null) {
                _followupCommand.Recycle();
                _followupCommand = null;
            }
        }
    }
}
