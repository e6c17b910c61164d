/*
 * Logging-module error codes: each numeric value becomes the event ID a LoggingException stores,
 * and each name becomes the last segment of its localization key.
 */
namespace BradaTro.Exceptions
{
    public enum LogError
    {
        Empty                      = 0,
        //Logging Module
        Unknown                    = 6301,
        SettingsLoadFailed         = 6302,
        InitFailed                 = 6303,

        FilterAssemblyNotFound     = 6304,
        FilterTypeNotFound         = 6305,
        FilterTypeNotSupported     = 6306,
        FilterInitFailed           = 6307,
        FilterFailed               = 6308,

        SubmitInitFailed           = 6309,
        SubmitFailed               = 6310,
        SubmitFailedLimitReached   = 6311,

        /// <summary>
        /// This code sits outside the 6301–6311 block used by the other logging codes.
        /// </summary>
        CriticalFailureRequireReload = 9999
    }
}
