// Stand-in for the ADODB interop assembly's enumerations (see ExchangeStore.cs): the members the
// Exchange data source uses, with ADO's values.
namespace ADODB
{
	public enum ObjectStateEnum
	{
		adStateClosed = 0,
		adStateOpen = 1
	}

	public enum CursorTypeEnum
	{
		adOpenUnspecified = -1,
		adOpenForwardOnly = 0,
		adOpenKeyset = 1,
		adOpenDynamic = 2,
		adOpenStatic = 3
	}

	public enum LockTypeEnum
	{
		adLockUnspecified = -1,
		adLockReadOnly = 1,
		adLockPessimistic = 2,
		adLockOptimistic = 3,
		adLockBatchOptimistic = 4
	}

	public enum CommandTypeEnum
	{
		adCmdUnspecified = -1,
		adCmdText = 1
	}

	public enum CursorLocationEnum
	{
		adUseServer = 2,
		adUseClient = 3
	}

	public enum ExecuteOptionEnum
	{
		adOptionUnspecified = -1,
		adAsyncFetch = 0x20
	}

	public enum ConnectModeEnum
	{
		adModeUnknown = 0,
		adModeRead = 1
	}

	public enum RecordCreateOptionsEnum
	{
		adFailIfNotExists = -1
	}

	public enum RecordOpenOptionsEnum
	{
		adOpenRecordUnspecified = -1
	}

	public enum AffectEnum
	{
		adAffectCurrent = 1
	}

	public enum StreamTypeEnum
	{
		adTypeBinary = 1,
		adTypeText = 2
	}
}
