using System;

namespace dtSearch.Engine
{
	/// <summary>
	/// How FileConverter reads its input. With both or neither HTML flag the converter decides
	/// from InputTypeId and the content itself.
	/// </summary>
	[Flags]
	public enum ConvertFlags : int
	{
		dtsConvertInputIsHtml = 1,
		dtsConvertInputIsNotHtml = 2,
	}
}
