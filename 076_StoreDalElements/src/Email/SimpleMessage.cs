/*
 * Sealed GenericMessage subtype that adds a sender, sender name, recipients string, attachment
 * flag and an optional database Guid. The filled constructor forwards the shared fields through
 * Init and then sets its own. The empty constructor sets the sender strings to empty but leaves
 * Recipients null.
 */
using System;

namespace Store.Dal.Elements.Email
{
	/// <summary>
	/// Summary description for SimpleMessage.
	/// </summary>
	///
	[Serializable]
	public sealed class SimpleMessage: GenericMessage
	{
		#region private fields

		private string senderName;
		private string recipients;
		private string sender;
		private bool hasAttachments;
		private Guid? databaseId;
		#endregion

		#region properties

		public Guid? DatabaseId
		{
			get
			{
				return databaseId;
			}
			set
			{
				databaseId = value;
			}
		}
	
		public bool HasAttachments
		{
			get
			{
				return hasAttachments;
			}
			set
			{
				hasAttachments = value;
			}
		}

		public string Recipients
		{
			get
			{
				return recipients;
			}
			set
			{
				recipients = value;
			}
		}

		public string Sender
		{
			get
			{
				return sender;
			}
			set
			{
				sender = value;
			}
		}
		public string SenderName
		{
			get
			{
				return senderName;
			}
			set
			{
				senderName= value;
			}
		}
		#endregion
		
		/// <summary>
		/// Recipients is not set, so it stays null while Sender and SenderName start empty.
		/// </summary>
		public SimpleMessage():base()
		{
			sender=string.Empty;
			senderName=string.Empty;
			hasAttachments=false;
			databaseId=null;
		}

		/// <summary>
		/// The empty base constructor runs first and Init then overwrites the shared fields. The
		/// parameters arrive in a different order from Init's, so check positions when editing.
		/// </summary>
		public SimpleMessage(Guid? databaseId, bool hasAttachments, string recipients, string sender, string senderName, int size, int priority, DateTime sentDate, 
			DateTime receivedDate, DateTime? archivedDate, int messageId, string subject, string threadIndex, string threadTopic, long timeStamp)
		{
			Init(archivedDate, receivedDate, sentDate, subject, threadIndex,threadTopic, size, messageId, priority, timeStamp);
			this.hasAttachments =hasAttachments;
			this.recipients=recipients;
			this.sender=sender;
			this.senderName=senderName;
			this.databaseId = databaseId;
		}
	}
}
