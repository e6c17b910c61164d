using System;

namespace dtSearch.Engine
{
	/// <summary>
	/// Options.FieldFlags. Every index this engine makes keeps its field definitions, so the flag
	/// is accepted and changes nothing.
	/// </summary>
	[Flags]
	public enum FieldFlags : int
	{
		dtsFieldDefsForNewIndex = 1,
	}
}
