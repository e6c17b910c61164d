using System;
using System.Collections;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Collection of Email addresses (instances of class <see cref="EmailAddress"/>).
	/// </summary>
	[Serializable]
	public partial class EmailAddresses : ICollection
	{
        /// <summary>
        /// Backing list keeps insertion order; Add does no null or duplicate check, so the indexer
        /// can return null and the same address can appear twice.
        /// </summary>
        private ArrayList addresses = new ArrayList();

		/// <summary>
		/// Index of address in <see cref="EmailAddresses"/>.
		/// </summary>
		/// <param name="index">Position of the email address (from 0 to <c>Count</c> - 1).</param>
		public EmailAddress this[int index]
		{
			get
			{
				// Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1; the cast
				// throws if a non-EmailAddress got into the list.
				return (EmailAddress)addresses[index];
			}
		}

		/// <summary>
		/// ICollection implementation.
		/// </summary>
		public void CopyTo( Array a, int index)
		{
			addresses.CopyTo(a,index);
		}
	

		/// <summary>
		/// Number of email addresses in this collection.
		/// </summary>
		public int Count
		{
			get
			{
				return addresses.Count;
			}
		}

		/// <summary>
		/// ICollection implementation.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				// The collection itself is the lock object; nothing here takes it, so callers must
				// lock it themselves when sharing an instance across threads.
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
            // XmlSerializer writes each element from this enumerator; changing the list while
            // enumerating throws InvalidOperationException.
            return addresses.GetEnumerator();
        }

		/// <summary>
		/// Add email address to collection
		/// </summary>
		public void Add(EmailAddress newAddress)
		{
			// XmlSerializer fills the collection through this public Add, so its name and single
			// parameter must stay.
			addresses.Add(newAddress);
		}
	}
}
