namespace dtSearch.Engine
{
	/// <summary>
	/// Error codes this engine reports besides the ErrorCodes its callers test for.
	/// </summary>
	internal static class EngineErrors
	{
		internal const int NotAnIndex = 1001;
		internal const int IndexFailed = 1002;
		internal const int Aborted = 1003;
		internal const int DocumentFailed = 1004;
		internal const int BadArgument = 1005;
		internal const int ConversionFailed = 1006;
		internal const int TypeNotSupported = 1007;
		internal const int Timeout = 1008;
		/// <summary>
		/// The request matches too many words (a wildcard that is too wide); callers read this
		/// code as "query too generic".
		/// </summary>
		internal const int TooGeneric = 137;
	}
}
