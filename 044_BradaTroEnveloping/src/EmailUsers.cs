using System;
using System.Collections;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Collection of email users (instances of <see cref="EmailUser"/> class).
	/// </summary>
	[Serializable]
	public partial class EmailUsers : ICollection
	{
        //Declare variables
        private ArrayList users = new ArrayList();
        

        /// <summary>
		/// Index of user in <see cref="EmailUsers"/>.
		/// </summary>
		/// <param name="index">Position of the user (from 0 to <c>Count</c> - 1).</param>
		public EmailUser this[int index]
		{
			get
			{
				// Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
				return (EmailUser)users[index];
			}
		}

		/// <summary>
		/// ICollection implementation.
		/// </summary>
		public void CopyTo( Array a, int index)
		{
			users.CopyTo(a, index);
		}
	

		/// <summary>
		/// Number of users related to this email.
		/// </summary>
		public int Count
		{
			get
			{
				return users.Count;
			}
		}

		/// <summary>
		/// ICollection implementation.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				// The collection itself is the lock object; callers must lock it themselves for
				// use across threads.
				return this;
			}
		}

		/// <summary>
		/// ICollection implementation.
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

        public IEnumerator GetEnumerator()
        {
            // Used by XmlSerializer to write each User element; list changes during enumeration
            // throw.
            return users.GetEnumerator();
        }

		/// <summary>
		/// Add a new user to collection
		/// </summary>
		public void Add(EmailUser newUser)
		{
			// XmlSerializer calls this for each User on load; no null or duplicate check is made.
			users.Add(newUser);
		}
	}
}
