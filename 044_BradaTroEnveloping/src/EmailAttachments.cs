using System;
using System.Collections;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Collection of email attachments (instances of class <see cref="EmailAttachment"/>).
	/// </summary>
	[Serializable()]
	public partial class EmailAttachments: ICollection
	{
        // Declare variables
        private ArrayList attachs = new ArrayList();
        
		/// <summary>
		/// Index of attachment in <see cref="EmailAttachments"/>.
		/// </summary>
		/// <param name="index">Position of the attachment (from 0 to <c>Count</c> - 1).</param>
		public EmailAttachment this[int index]
		{
			get
			{
				// Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
				return (EmailAttachment)attachs[index];
			}
		}

		/// <summary>
		/// ICollection implementation.
		/// </summary>
		public void CopyTo( Array a, int index)
		{
			attachs.CopyTo(a, index);
		}
	

		/// <summary>
		/// Number of attachments in this collection. Normally it 
		/// represents the number of attachments related to this email.
		/// </summary>
		public int Count
		{
			get
			{
				return attachs.Count;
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

        /// <summary>
        /// XmlSerializer reads the elements from this enumerator on save and writes them through
        /// Add on load.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return attachs.GetEnumerator();
        }

		/// <summary>
		/// Add a new attachment to collection
		/// </summary>
		public void Add(EmailAttachment newAttachment)
		{
			// Null and duplicate attachments are accepted and kept in insertion order.
			attachs.Add(newAttachment);
		}
	}
}
