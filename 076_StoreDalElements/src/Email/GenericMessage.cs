/*
 * Serializable base record for a message's dates, subject, thread fields, size, id, priority,
 * timestamp and tag list. Init is the single place that assigns the ten scalar fields. This
 * class's filled constructor and the filled constructors of DetailedMessage and SimpleMessage all
 * call it, so a new shared field means updating Init and each of those callers. The tag collection
 * is not touched by Init. ArchivedDate is the only nullable date, so received and sent dates
 * always hold a value.
 */
using System;

namespace Store.Dal.Elements.Email
{
	/// <summary>
	/// Summary description for GenericMessages.
	/// </summary>
	///
	[Serializable]
	public class GenericMessage
	{
		#region private fields
		/// <summary>
		/// The only nullable date; null is accepted and stored as is.
		/// </summary>
		private DateTime? archivedDate;
		private DateTime receivedDate;
		private DateTime sentDate;
		private String subject;
		private String threadIndex;
		private String threadTopic;
		private int size;
		private int messageId;
		private int priority;
		private long timeStamp;
		private TagOwner[] tagCollection;
		#endregion

		/// <summary>
		/// Leaves strings and TagCollection null, numbers at zero and both non-nullable dates at
		/// DateTime.MinValue.
		/// </summary>
		public GenericMessage()
		{
		}

		public GenericMessage(DateTime? archivedDate, DateTime receivedDate, DateTime sentDate, String subject, String threadIndex, 
			String threadTopic, int size, int messageId, int priority, long timeStamp)
		{
			Init(archivedDate, receivedDate, sentDate, subject, threadIndex, threadTopic, size, messageId, priority, timeStamp);
		}

		/// <summary>
		/// Protected so that derived constructors, which run after base(), can fill the shared
		/// fields. Each call overwrites all ten values.
		/// </summary>
		protected void Init(DateTime? archivedDate, DateTime receivedDate, DateTime sentDate, String subject, 
			String threadIndex, String threadTopic, int size, int messageId, int priority, long timeStamp)
		{
			this.archivedDate = archivedDate;
			this.receivedDate = receivedDate;
			this.sentDate = sentDate;
			this.subject = subject;
			this.threadIndex = threadIndex;
			this.threadTopic = threadTopic;
			this.size = size;
			this.messageId = messageId;
			this.priority = priority;
			this.timeStamp = timeStamp;
		}	

		#region properties
	
		public int Priority
		{
			get
			{
				return priority;
			}
			set
			{
				priority=value;
			}
		}
		
		public int MessageId
		{
			get{return messageId;}
			set{messageId=value;}
		}
		
		public int Size
		{
			get
			{
				return size;
			}
			set
			{
				size=value;
			}
		}
		
		public string ThreadTopic
		{
			get
			{
				return threadTopic;
			}
			set
			{
				threadTopic = value;
			}
		}
		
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
		
		public DateTime SentDate
		{
			get
			{
				return sentDate;
			}
			set
			{
				sentDate = value;
			}
		}
		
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
		
		public DateTime? ArchivedDate
		{
			get
			{
				return archivedDate;
			}
			set
			{
				archivedDate = value;
			}
		}
		
		public long TimeStamp
		{
			get
			{
				return timeStamp;
			}
			set
			{
				timeStamp = value;
			}
		}
		
		/// <summary>
		/// No constructor sets this, so it stays null until assigned.
		/// </summary>
		public TagOwner[] TagCollection
		{
			get
			{
				return tagCollection;
			}
			set
			{
				tagCollection=value;
			}
		}
		#endregion
	}
}
