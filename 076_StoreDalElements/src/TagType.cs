using System;

namespace Store.Dal.Elements
{
	/// <summary>
	/// Type of the tag.
	/// </summary>
	public enum TagType
	{
		/// <summary>
		/// Explicit numbers fix each stored value, so reordering these members keeps them stable.
		/// </summary>
		System=0,Custom=1,User=2,None=3
	}
}
