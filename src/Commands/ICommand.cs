namespace LANNOLIX.Commands {
    /// <summary>
    /// A caller's non-yielding follow-up, executed once a coroutine command's wait has ended and
    /// recycled together with that command.
    /// </summary>
    public interface ICommand {
        void Execute();

        void Recycle();
    }
}
