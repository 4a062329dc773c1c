namespace LANNOLIX.Updater
{
    /// <summary>
    /// The outcome of an update step or run: whether it succeeded, how far it got, and its error.
    /// </summary>
    public class UpdaterResult
    {
        public bool Success;
        public float Progress;
        public UpdaterError Error;
    }
}
