/*
 * Numeric codes for management failures, passed to ManagementException by the other files; Empty
 * is zero and the failure codes run from 3500 to 3511.
 */
namespace BradaTro.Exceptions
{
	public enum ManagementError
	{
        Empty = 0,
        Unknown = 3500,
        SettingsLoadFailed = 3501,
        InitFailed = 3502,
        ConnectionFailed = 3503,
        BuilderNotFound = 3504,
        QueryFailed = 3505,
        CorruptedSchema = 3506,
        PathNotFound = 3507,
        AccessDenied = 3508,
        IncorrectBinaryGuid = 3509,
        InvalidSqlUser = 3510,
        InvalidPathSpecified = 3511
	}
}
