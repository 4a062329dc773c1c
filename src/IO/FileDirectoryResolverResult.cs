/*
 * Outcome of a FileDirectoryResolver step: a Status plus the exception behind a failure, if any.
 * ToString prints both, for example [FileDirectoryResolverResultstatus:Success, caughtException:].
 */
using System;

namespace LANNOLIX.Updater.IO
{
    public struct FileDirectoryResolverResult
    {
        public Status status;
        public Exception caughtException;

        public override string ToString()
        {
            return String.Format("[{0}{1}:{2}, {3}:{4}]", GetType().Name,
                                                      nameof(status), status,
                                                      nameof(caughtException), caughtException);
        }
    }
}
