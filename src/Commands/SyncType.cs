namespace LANNOLIX.Commands {
    /// <summary>
    /// How a command is executed. Coroutine commands yield.
    /// </summary>
    public enum SyncType {
        Yield
    }
}
