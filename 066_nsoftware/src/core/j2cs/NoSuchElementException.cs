using System;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// Thrown when an enumeration has no more elements.
	/// </summary>
	internal class NoSuchElementException : Exception
	{
		/// <summary>
		/// Thrown by JavaEnumeration.nextElement past the last element.
		/// </summary>
		internal NoSuchElementException() : base("No more elements.")
		{
		}
	}
}
