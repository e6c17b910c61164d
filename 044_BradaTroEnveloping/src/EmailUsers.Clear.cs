using System;

namespace BradaTro.Enveloping
{
	public partial class EmailUsers
	{
		/// <summary>
		/// Removes every user from the collection.
		/// </summary>
		public void Clear()
		{
			users.Clear();
		}
	}
}
