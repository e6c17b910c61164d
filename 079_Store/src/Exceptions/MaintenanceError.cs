/*
 * Maintenance error codes; Unknown is fixed at 3300.
 */
namespace Store.Exceptions
{
	public enum MaintenanceError
	{
        Empty = 0,
        /// <summary>
        /// Numbering continues from Unknown, so InitFailed is 3301 and ShutdownInProgress 3305.
        /// </summary>
        InitFailed = Unknown + 1,
        MaintenanceFailed,
        SettingsLoadFailed,
        VSSFailure,
        ShutdownInProgress,
        Unknown = 3300
	}
}
