using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.Remoting;
using BradaTro.Ada.Security;
using BradaTro.UMPolling.Remote;
using Store.Core;
using Store.Dal.Elements;
using FolderType = Store.Core.FolderType;

namespace BradaTro.UMPolling.Core
{
	/// <summary>
	/// The consumer of the mailbox-sync queue: applies the pollers' changes to the owners' archives
	/// through the Store's /EmailRetrieval, folder changes first, then the e-mail changes. An item
	/// is removed once applied; one whose message is not archived yet (or that the Store refused)
	/// is aged and tried again on a later pass (FindMatch then looks in every store). A folder item
	/// is given up past MaxRetries; an e-mail item, whose message reaches the store through the
	/// logging step minutes after it lands in a mailbox, is tried on every pass MaxRetries times,
	/// then every RetrySpacing-th pass, and given up once it was queued more than GiveUpAfter ago.
	/// </summary>
	internal class QueueProcessor
	{
		const string _cat = "UMPoll";
		/// <summary>The passes an item is tried again one after the other.</summary>
		const int MaxRetries = 10;
		/// <summary>Past MaxRetries an e-mail item is tried on every RetrySpacing-th pass only.</summary>
		const int RetrySpacing = 3;
		/// <summary>How long after it was queued (LASTCHECKED) an e-mail item is tried before it is given up.</summary>
		static readonly TimeSpan GiveUpAfter = TimeSpan.FromHours(1);

		private readonly Queue queue;

		public QueueProcessor(Queue queue)
		{
			this.queue = queue;
		}

		/// <summary>
		/// One pass over the queued items.
		/// </summary>
		public void Process()
		{
			List<QueueItem> foldersUpdate;
			List<QueueItem> emailsUpdate;
			this.queue.getItems(0, MaxRetries, out foldersUpdate, out emailsUpdate);
			if (foldersUpdate.Count == 0 && emailsUpdate.Count == 0)
				return;

			EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();
			using (AdaCallContext.Enter(false))
			{
				foreach (QueueItem item in foldersUpdate)
				{
					if (item.Retries > MaxRetries || Apply(retrieval, item, true))
						this.queue.Remove(item.Key);
					else
						this.queue.Age(item.Key);
				}
				foreach (QueueItem item in emailsUpdate)
				{
					if (item.Retries > MaxRetries && DateTime.Now - item.LastChecked > GiveUpAfter)
					{
						retrieval.NoMatch(item.UserGuid, item.Hash, item.Msg_ID, item.Received_DT);
						this.queue.Remove(item.Key);
					}
					else if (item.Retries > MaxRetries && item.Retries % RetrySpacing != 0)
						this.queue.Age(item.Key);
					else if (Apply(retrieval, item, false))
						this.queue.Remove(item.Key);
					else
						this.queue.Age(item.Key);
				}
			}
			Trace.WriteLine(String.Format("Processed {0} folder and {1} e-mail item(s)", foldersUpdate.Count, emailsUpdate.Count), _cat);
		}

		/// <summary>
		/// False when the item is to be tried again: its message not archived (yet), or the Store
		/// refused the change. An unreachable Store ends the pass, the items untouched.
		/// </summary>
		private static bool Apply(EmailMessageRetrieval retrieval, QueueItem item, bool folder)
		{
			try
			{
				if (folder)
				{
					ProcessFolder(retrieval, item);
					return true;
				}
				return ProcessEmail(retrieval, item);
			}
			catch (Exception ex)
			{
				if (ex is RemotingException || ex is SocketException)
					throw;
				Trace.WriteLine(String.Format("warning: {0} {1}: {2}", item.Operation, item.FolderURL, ex.Message), _cat);
				return false;
			}
		}

		/// <summary>
		/// A renamed or moved folder takes its new path in every store that has it; a deleted one
		/// loses its messages. A new folder is made in the store with its first message.
		/// </summary>
		private static void ProcessFolder(EmailMessageRetrieval retrieval, QueueItem item)
		{
			BradaTroMatch[] matches = retrieval.FindFolder(item.UserGuid, item.SourceKey);
			if (matches.Length == 0)
				return;
			if (item.Operation == Operation.FOLDelete)
				retrieval.RemoveAllMessagesFromFolder(matches);
			else
				retrieval.RenameFolder(matches, StoreFolderType(item.FFolderType), FolderName(item.FolderURL), item.UserGuid, new List<Folder>());
		}

		/// <summary>
		/// True when the change is applied: a new message filed into its folder (the store's
		/// folder key is the folder's source key), a deleted one taken out of it, a read status
		/// set. False when the message is not found in the archive (yet).
		/// </summary>
		private static bool ProcessEmail(EmailMessageRetrieval retrieval, QueueItem item)
		{
			switch (item.Operation)
			{
				case Operation.ItemAdded:
				case Operation.ItemAddedRead:
					BradaTroMatch match = retrieval.FindMatch(item.UserGuid, item.Hash, item.Received_DT, item.Retries);
					if (match == null)
						return false;
					retrieval.AddItemToFolder(match, FolderName(item.FolderURL), StoreFolderType(item.FFolderType), item.SourceKey, item.ParentSourceKey,
						new List<Folder>(), item.Operation == Operation.ItemAddedRead);
					return true;
				case Operation.ItemDeleted:
					return retrieval.RemoveItemFromFolder(item.UserGuid, item.SourceKey, item.ParentSourceKey, item.Retries) != null;
				default:
					return retrieval.UpdateReadStatus(item.UserGuid, item.SourceKey, item.ParentSourceKey,
						item.Operation == Operation.ReadStatusChange, item.Retries) != null;
			}
		}

		/// <summary>
		/// The store's folder value of a poller's folder path: "\\Mailbox - bob\Inbox\Projects" (MAPI)
		/// or "\\\Inbox\Projects" (EWS) gives "Inbox|Projects", a '|' in a name written "\|" as the
		/// web's mailbox tree reads it.
		/// </summary>
		private static string FolderName(string folderURL)
		{
			string[] names = folderURL.Split('\\');
			List<string> path = new List<string>();
			for (int i = 3; i < names.Length; i++)
				path.Add(names[i].Replace("|", "\\|"));
			return String.Join("|", path.ToArray());
		}

		private static FolderType StoreFolderType(BradaTro.UMPolling.Remote.FolderType folderType)
		{
			switch (folderType)
			{
				case BradaTro.UMPolling.Remote.FolderType.Inbox:
					return FolderType.Inbox;
				case BradaTro.UMPolling.Remote.FolderType.Sent:
					return FolderType.SentItems;
				case BradaTro.UMPolling.Remote.FolderType.DeletedItems:
					return FolderType.DeletedItems;
				default:
					return FolderType.Other;
			}
		}
	}
}
