/*
 * Pools boolean lock flags. Obtain hands out a locked instance, taking the most recently recycled
 * one first, and Recycle returns it at most once.
 */
using System.Collections.Generic;

namespace LANNOLIX {
    /// <summary>
    /// Temporarily prevents looping by unmanaged IEnumerable coroutines
    /// </summary>
    public class LoopLock {
        /// <summary>
        /// Flag for implementing objects to check
        /// </summary>
        public bool isLocked;

        private LoopLock() {
            isLocked = true;
        }

        private static List<LoopLock> _pool = new List<LoopLock>();
        public static LoopLock Obtain() {
            LoopLock loopLock;
            if (_pool.Count == 0) {
                loopLock = new LoopLock();
            } else {
                loopLock = _pool[_pool.Count - 1];
                _pool.RemoveAt(_pool.Count - 1);
            }

            // Also resets recycled instances, since Recycle does not touch the flag.
            loopLock.isLocked = true;
            return loopLock;
        }

        public static void Recycle(LoopLock instance) {
            if (instance == null) {
                return;
            }

            // This linear scan keeps an instance from entering the pool twice, which would let two
            // callers obtain the same lock.
            for (var i = 0; i < _pool.Count; ++i) {
                if (_pool[i] == instance) {
                    return;
                }
            }

            _pool.Add(instance);
        }
    }
}
