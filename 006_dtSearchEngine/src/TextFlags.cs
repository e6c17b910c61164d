using System;

namespace dtSearch.Engine
{
	/// <summary>
	/// Options.TextFlags. Hyphenated words are always split into their parts here, so the flag is
	/// accepted and changes nothing.
	/// </summary>
	[Flags]
	public enum TextFlags : int
	{
		dtsTextFlagSkipWebStyleHyphenatedWords = 1,
	}
}
