using System.Collections.Generic;

namespace LANNOLIX.Pools {
    /// <summary>
    /// Hands out free instances, else new ones, and takes them back for reuse.
    /// </summary>
    public class Pool<T> where T : class, new() {
        private readonly List<T> _free;

        public Pool(int capacity) {
            _free = new List<T>(capacity);
        }

        public T Obtain() {
            if (_free.Count == 0) {
                return new T();
            }

            // Takes from the end of the list so that RemoveAt shifts nothing.
            var instance = _free[_free.Count - 1];
            _free.RemoveAt(_free.Count - 1);
            return instance;
        }

        public void Recycle(T instance) {
            // An instance pooled twice would be handed out to two owners.
            if (!_free.Contains(instance)) {
                _free.Add(instance);
            }
        }
    }
}
