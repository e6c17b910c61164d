using System;

namespace dtSearch.Engine
{
	/// <summary>
	/// A request the query translator cannot read; reported as ErrorCodes.dtsErrorSyntax.
	/// </summary>
	internal sealed class QuerySyntaxException : Exception
	{
		internal QuerySyntaxException(string message) : base(message)
		{
		}
	}
}
