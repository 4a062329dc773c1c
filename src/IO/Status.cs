namespace LANNOLIX.Updater.IO
{
    /// <summary>
    /// Result codes for file operations. Success is 0, so a default Status reads as Success.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Indicates success.
        /// </summary>
        Success,

        /// <summary>
        /// Path is null or empty.
        /// </summary>
        PathNullOrEmpty,

        /// <summary>
        /// Source path did not exist.
        /// </summary>
        SourcePathDidNotExist,

        /// <summary>
        /// Source path could not be copied.
        /// </summary>
        SourcePathCouldNotBeCopied,

        /// <summary>
        /// Path could not be deleted.
        /// </summary>
        CouldNotBeDeleted,

        /// <summary>
        /// Path could not be created.
        /// </summary>
        CouldNotBeCreated,

        /// <summary>
        /// Could not find the provided directory info.
        /// </summary>
        InvalidDirectoryInfo,

        /// <summary>
        /// Could not construct path to file.
        /// </summary>
        CouldNotConstructPathToFile,

        /// <summary>
        /// Failed and we don't necessarily know why.
        /// </summary>
        Unknown = int.MaxValue,
    }
}
