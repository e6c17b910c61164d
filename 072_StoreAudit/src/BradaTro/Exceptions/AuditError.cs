/*
 * Numeric audit error codes: Empty is 0, the enum's default value, and the error codes run
 * consecutively from 3800 (Unknown) to 3811.
 */
namespace BradaTro.Exceptions
{
	public enum AuditError : int
	{
		#region Fields

		#region Informational codes
		Empty							= 0,
		#endregion

		#region Error codes
		Unknown							= 3800,
		SettingsLoadFailed				= 3801,
		InitFailed						= 3802,
		ConnectionFailed				= 3803,
		BuilderNotFound					= 3804,
		QueryFailed						= 3805,
		ServerRoleFailed				= 3806,
		InvalidTracePath                = 3807,
		UploadError						= 3808,
		TraceFailed						= 3809,
		ForeignKeyFailed				= 3810,
		OldAuditSchema					= 3811,
		#endregion
		#endregion
	}
}
