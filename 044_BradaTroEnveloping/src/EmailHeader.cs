using System;
using System.Xml.Serialization;

namespace BradaTro.Enveloping
{
	/// <summary>
	/// Class containing email headers.
	/// </summary>
	[Serializable]
	public partial class EmailHeader
	{
        //Declare variables 
		private EmailAddresses addresses;
		/// <summary>
		/// Only Addresses is built in the constructor; the string fields stay null and are left out
		/// of the XML until set.
		/// </summary>
		private string messageId;
		private string subject;
		private string threadSubject;
		private string threadIndex;
		/// <summary>
		/// Unset dates serialize as DateTime.MinValue rather than being left out.
		/// </summary>
		private DateTime messageDate;
		private DateTime receivedDate;
		/// <summary>
		/// Priority is stored as given; no range is enforced.
		/// </summary>
		private int priority;
		/// <summary>
		/// Int size caps the recorded message size at int.MaxValue bytes.
		/// </summary>
		private int size;
		private string ticket;
		private bool signed;
		private bool encrypted;
		private bool spam;
		private string folder;
		private EmailDirection direction;

		/// <summary>
		/// Constructor of class. Initializes Addresses.
		/// </summary>
		public EmailHeader()
		{
			// Addresses has no setter, so loading fills this instance; without it deserialization
			// fails.
			addresses = new EmailAddresses();
		}

		/// <summary>
		/// Received date of message.
		/// </summary>
		public DateTime ReceivedDate
		{
			get
			{
				return receivedDate; 
			}
			set
			{
				receivedDate = value;
			}
		}
		/// <summary>
		/// Message ID provided by the mail server for each unique email.
		/// </summary>
		public string MessageId
		{
			get
			{
				return messageId; 
			}
			set
			{
				messageId = value;
			}
		}
		/// <summary>
		/// Subject.
		/// </summary>
		public string Subject
		{
			get
			{
				return subject; 
			}
			set
			{
				subject = value;
			}
		}
		/// <summary>
		/// Thread subject.
		/// </summary>
		public string ThreadSubject
		{
			get
			{
				return threadSubject; 
			}
			set
			{
				threadSubject = value;
			}
		}
		/// <summary>
		/// Thread index.
		/// </summary>
		public string ThreadIndex
		{
			get
			{
				return threadIndex; 
			}
			set
			{
				threadIndex = value;
			}
		}
		/// <summary>
		/// The date of email message.
		/// </summary>
		public DateTime MessageDate
		{
			get
			{
				return messageDate; 
			}
			set
			{
				messageDate = value;
			}
		}
		/// <summary>
		/// Priority of email message.
		/// </summary>
		public int Priority
		{
			get
			{
				return priority; 
			}
			set
			{
				priority = value;
			}
		}
		/// <summary>
		/// Size of email message in bytes.
		/// </summary>
		public int Size
		{
			get
			{
				return size; 
			}
			set
			{
				size = value;
			}
		}
		/// <summary>
		/// Indicates whether message is signed.
		/// </summary>
		public bool Signed
		{
			get
			{
				return signed; 
			}
			set
			{
				signed = value;
			}
		}
		/// <summary>
		/// Indicates whether message is encrypted.
		/// </summary>
		public bool Encrypted
		{
			get
			{
				return encrypted; 
			}
			set
			{
				encrypted = value;
			}
		}
		/// <summary>
		/// Indicates whether message is spam.
		/// </summary>
		public bool Spam
		{
			get
			{
				return spam; 
			}
			set
			{
				spam = value;
			}
		}
		/// <summary>
		/// Direction of message.
		/// </summary>
		public EmailDirection Direction
		{
			get
			{
				return direction; 
			}
			set
			{
				direction = value;
			}
		}
		/// <summary>
		/// Unique identification for each email.
		/// </summary>
		public string Ticket
		{
			get
			{
				return ticket; 
			}
			set
			{
				ticket = value;
			}
		}
		/// <summary>
		/// Logical folder.
		/// </summary>
		public string Folder
		{
			get
			{
				return folder; 
			}
			set
			{
				folder = value;
			}
        }

        /// <summary>
        /// List of addresses for this message (instance of EmailAddresses class).
        /// </summary>
        [XmlArrayItem("Address")]
        public EmailAddresses Addresses
        {
            // Read-only so the list instance stays the one filled by the constructor and by
            // deserialization.
            get
            {
                return addresses;
            }
        }
    }
}
