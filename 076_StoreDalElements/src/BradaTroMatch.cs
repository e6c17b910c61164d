/*
 * Holds one serializable link between an archive database Guid, a user string and optional message
 * and tag ids. The nullable ids are read through guarded getters that throw when unset, so callers
 * test ValidMsgId or ValidTagId first. ToString prints "-" for a missing id, and ChangeUser is the
 * only way to alter a value after construction.
 */
using System;

namespace Store.Dal.Elements
{
	/// <summary>
	/// Match between Message Id, Tag and User. Id of the archive database
	/// </summary>
	[Serializable]
	public class BradaTroMatch
	{
		private int? messageId;
		private int? tagId;
		private string userGuid;
		private Guid databaseId;

		public int MessageId
		{
			get
			{
				// An unset id throws NullReferenceException rather than returning a default; for
				// example, a match built with messageId null throws here.
				if(messageId.HasValue)
					return messageId.Value;
				else
					throw new NullReferenceException("message id is not initialised");
			}
		}
		
		public int? TagId
		{
			get
			{			
				// Typed int? but never yields null: an unset tag id throws instead, so check
				// ValidTagId first.
				if(tagId.HasValue)
					return new Nullable<int>(tagId.Value);
				else
					throw new NullReferenceException("tag id is not initialised");
			}
		}
		
		public string UserGuid
		{
			get
			{
				return userGuid;
			}
		}
		
		public Guid DatabaseId
		{
			get
			{
				return databaseId;
			}
		}
		
		public bool ValidMsgId
		{
			get
			{
				return messageId.HasValue;
			}
		}
		
		public bool ValidTagId
		{
			get
			{
				return tagId.HasValue;
			}
		}

		public BradaTroMatch(Guid databaseId, string userGuid, int? messageId, int? tagId)
		{
			this.databaseId = databaseId;
			this.userGuid = userGuid;
			this.tagId = tagId;
			this.messageId = messageId;
		}
		
		public override string ToString()
		{
			// For example, messageId 5 and tagId null format as "messageId: 5, tagId: -".
			return string.Format("Match - dbGuid: [{0}], userGuid: {1}, messageId: {2}, tagId: {3}", 
				databaseId, userGuid, messageId.HasValue ? messageId.Value.ToString() : "-", tagId.HasValue ? tagId.Value.ToString() : "-");
		}	
		
		public void ChangeUser(string userGuid)
		{
			this.userGuid = userGuid;
		}
	}
}
