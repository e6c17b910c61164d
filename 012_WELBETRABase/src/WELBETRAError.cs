/*
 * Error codes: names build localization keys, values become event IDs.
 */
namespace WELBETRA.Base
{
    public enum WELBETRAError
    {
        Empty = 0,

        /// <summary>
        /// Default code for exceptions built without a specific error.
        /// </summary>
        Unknown = 3700,

        ConfigurationFailed = 3701
    }
}
