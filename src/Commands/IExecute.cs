using System.Collections;

namespace LANNOLIX.Commands {
    /// <summary>
    /// A command that a runner can execute as a coroutine and stop while it runs.
    /// </summary>
    public interface IExecute {
        IEnumerator ExecuteForYield();

        void Stop();
    }
}
