using System;

namespace LANNOLIX.Updater.Utility
{
    public static class CommandLineArgs
    {
        /// <summary>
        /// Finds the value that follows a named argument on the process's command line.
        /// </summary>
        public static bool TryGet(string name, out string value)
        {
            string[] args = Environment.GetCommandLineArgs();
            int index = Array.IndexOf(args, name);
            value = index >= 0 && index < args.Length - 1 ? args[index + 1] : null;
            return value != null;
        }
    }
}
