/*
 * Extends GenericMessage with the internet message id, encryption and signature flags, direction,
 * and arrays of addresses, attachments and owners. Both filled constructors route the shared
 * fields through the base class's protected Init and then set the three extra scalar fields. The
 * arrays stay null and Direction stays at Imported (value 0) until they are assigned through their
 * setters.
 */
using System;

namespace Store.Dal.Elements.Email
{
	///
	/// <summary>
	/// Summary description for DetailedMessage.
	/// </summary>
	///
	[Serializable]
	public class DetailedMessage: GenericMessage
	{
		#region private fields
		private string inetMessageId;
		private bool encrypted;
		private bool signed;
		private MessageDirection direction;
		private Address[] addressCollection;
		private Attachment[] attachmentCollection;
		private Owner[] ownerCollection;
		#endregion
		
		public DetailedMessage()
		{
		}

		/// <summary>
		/// Copies from a Message: ArchivedDate is wrapped as a non-null DateTime?, and the thread
		/// index and topic are set to empty strings rather than read from the Message.
		/// </summary>
		public DetailedMessage(Message message):base()
		{
			Init(new DateTime?(message.ArchivedDate),message.ReceivedDate,message.SentDate,
				message.Subject,string.Empty,string.Empty,message.Size,message.MessageId,
				message.Priority,message.TimeStamp);
			this.inetMessageId=message.InetMessageId;
			this.encrypted=message.Encrypted;
			this.signed=message.Signed;
		}
		
		/// <summary>
		/// The parameter order differs from Init's, so check positions when editing; archivedDate
		/// may be null here and is stored as given.
		/// </summary>
		public DetailedMessage(int messageId,string threadIndex, DateTime receivedDate, DateTime? archivedDate, DateTime sentDate, 
			string subject, string threadTopic, string inetMessageId, int size, int priority, bool encrypted, bool signed,
			long timeStamp):base()
		{
			Init(archivedDate, receivedDate, sentDate, subject, threadIndex, threadTopic, 
				size, messageId, priority,timeStamp);
			this.inetMessageId=inetMessageId;
			this.encrypted=encrypted;
			this.signed=signed;
		}

		#region properties
		public Owner[] OwnerCollection
		{
			get
			{
				return ownerCollection;
			}
			set
			{
				ownerCollection = value;
			}
		}

		public Attachment[] AttachmentCollection
		{
			get
			{
				return attachmentCollection;
			}
			set
			{
				attachmentCollection=value;
			}
		}

		public Address[] AddressCollection
		{
			get
			{
				return addressCollection;
			}
			set
			{
				addressCollection=value;
			}
		}
		
		public MessageDirection Direction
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
		
		public bool Signed
		{
			get
			{
				return signed;
			}
			set
			{
				signed=value;
			}
		}
		
		public bool Encrypted
		{
			get
			{
				return encrypted;
			}
			set
			{
				encrypted=value;
			}
		}

		public string InetMessageId
		{
			get
			{
				return inetMessageId;
			}
			set
			{
				inetMessageId=value;
			}
		}
		#endregion
	}
}
