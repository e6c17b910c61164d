using System;
using System.Xml.Serialization;

namespace Search.Common
{
	/// <summary>
	/// One message the indexer could not index, kept in failedMessages.xml for a later retry.
	/// </summary>
	[Serializable]
	public class FailedMessage
	{
		private int messageId;

		/// <summary>
		/// Needed by the XML serializer.
		/// </summary>
		public FailedMessage()
		{
		}

		public FailedMessage(int messageId)
		{
			this.messageId = messageId;
		}

		/// <summary>
		/// The store's message id.
		/// </summary>
		[XmlAttribute(AttributeName = "id")]
		public int MessageId
		{
			get { return messageId; }
			set { messageId = value; }
		}
	}
}
