using System;

namespace BradaTro.UMPolling.Remote
{
	/// <summary>
	/// One mailbox change as a poller reports it: the folder, the item (or folder) source key and its
	/// parent's, the message hash and id, what happened, the sent/received time, the owner's GUID
	/// and the folder's kind. Travels by value over remoting.
	/// </summary>
	[Serializable]
	public class SharedQueueItem
	{
		public string FolderPath;
		public string SourceKey;
		public string ParentSourceKey;
		public string Hash;
		public string MsgId;
		public Operation Operation;
		public DateTime ReceivedDateTime;
		public string UserGuid;
		public FolderType FolderType;

		public SharedQueueItem(string folderPath, string sourceKey, string parentSourceKey, string hash, string msgId,
			Operation operation, DateTime receivedDateTime, string userGuid, FolderType folderType)
		{
			this.FolderPath = folderPath;
			this.SourceKey = sourceKey;
			this.ParentSourceKey = parentSourceKey;
			this.Hash = hash;
			this.MsgId = msgId;
			this.Operation = operation;
			this.ReceivedDateTime = receivedDateTime;
			this.UserGuid = userGuid;
			this.FolderType = folderType;
		}

		public override string ToString()
		{
			return String.Format("{0} {1} [{2}] {3}", this.Operation, this.FolderPath, this.SourceKey, this.MsgId);
		}
	}
}
