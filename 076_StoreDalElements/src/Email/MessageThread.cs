/*
 * Serializable summary of a message thread: its id, thread index string, topic, message count and
 * last date. All values are plain settable fields. The empty constructor leaves strings null,
 * numbers zero and LastDate at DateTime.MinValue; the five-argument constructor stores what it is
 * given without checks.
 */
using System;

namespace Store.Dal.Elements.Email
{
	/// <summary>
	/// Summary description for MessageThread.
	/// </summary>
	[Serializable]
	public class MessageThread
	{
		private int messagesCount;
		private string topic;
		private int threadId;
		private string threadIndex;
		private DateTime lastDate;

		public int MessagesCount
		{
			get
			{
				return messagesCount;
			}
			set
			{
				messagesCount = value;
			}
		}

		public string Topic
		{
			get
			{
				return topic;
			}
			set
			{
				topic = value;
			}
		}
	
		public int ThreadId
		{
			get
			{
				return threadId;
			}
			set
			{
				threadId = value;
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
		
		public DateTime LastDate
		{
			get
			{
				return lastDate;
			}
			set
			{
				lastDate = value;
			}
		}
		public MessageThread()
		{
		}
		/// <summary>
		/// The argument order (id, index, topic, count, date) differs from the field order.
		/// </summary>
		public MessageThread(int threadId,string threadIndex,string topic,int messagesCount,DateTime lastDate)
		{
			this.threadId=threadId;
			this.threadIndex=threadIndex;
			this.topic=topic;
			this.messagesCount=messagesCount;
			this.lastDate=lastDate;
		}
	}
}
