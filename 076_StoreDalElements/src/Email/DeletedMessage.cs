/*
 * Serializable record that pairs a deleted message's id with a long timestamp; both are plain
 * settable values with no validation.
 */
using System;

namespace Store.Dal.Elements.Email
{
	/// <summary>
	/// Summary description for DeletedMessage.
	/// </summary>
	///
	[Serializable]
	public class DeletedMessage
	{
		#region private fields
		private int messageId;
		private long timeStamp;
		#endregion
		/// <summary>
		/// Leaves both the id and the timestamp at zero.
		/// </summary>
		public DeletedMessage()
		{}
		public DeletedMessage(int messageId,long timeStamp)
		{
			this.messageId=messageId;
			this.timeStamp=timeStamp;
		}
		#region properties
		public int MessageId
		{
			get{return messageId;}
			set{messageId=value;}
		}
		
		public long TimeStamp
		{
			get
			{
				return timeStamp;
			}
			set
			{
				timeStamp=value;
			}
		}
		#endregion
	}
}
