namespace ArchiveStoresUpgrader
{
    /// <summary>
    /// Container class for constants. All constants are public static scope.
    /// </summary>
    class Constants
    {
        public const string APP_NAME = "Contoso MailArchiver Bulk Schema Upgrader";
        /// <summary>
        /// Number of worker threads used for upgrades.
        /// </summary>
        public const int THREAD_COUNT = 4;

    }
}
