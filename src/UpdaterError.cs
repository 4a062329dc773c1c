/*
 * Message and, when there is one, stack trace of a failed step.
 */
namespace LANNOLIX.Updater
{
    public class UpdaterError
    {
        public string ErrorMessage;
        public string StackTrace;
    }
}
