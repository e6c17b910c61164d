namespace dtSearch.Engine
{
	/// <summary>
	/// Codes of JobErrorInfo that callers test for. A search whose request cannot be read fails
	/// with dtsErrorSyntax; a request too generic to run fails with code 137. A search that finds
	/// nothing succeeds with empty results, so this engine never reports dtsErrorNoFilesRetrieved.
	/// </summary>
	public enum ErrorCodes : int
	{
		dtsErrorNoFilesRetrieved = 9,
		dtsErrorSyntax = 10,
	}
}
