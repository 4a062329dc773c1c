/*
 * Three cleanup choices; None is 0 and the enum's default value.
 */
namespace LANNOLIX.Updater.Configuration
{
    public enum CleanupOptions
    {
        None,
        DeleteWriteable,
        DeleteAll
    }
}
