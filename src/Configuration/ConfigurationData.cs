/*
 * Serializable updater settings: locale, manifest and support URLs, install and ignore paths, and
 * cleanup options.
 */
using System;

namespace LANNOLIX.Updater.Configuration
{
    [Serializable]
    public class ConfigurationData
    {
        public string Locale;
        public string ManifestUrl;
        public string SupportUrl;
        public string InstallPath;
        public string IgnorePath;
        public CleanupOptions Cleanup;
    }
}
