namespace Store.Dal
{
	using System;
	using System.IO;

	using BradaTro.CS;
	using BradaTro.Ada.Security;

	using Store.Dal.Elements;
	using Store.Dal.Elements.Email;
	using System.Collections.Generic;
	
	/// <summary>
	/// Delete message delegate 
	/// </summary>
	public delegate void RetainMessageDelegate(int messageId, TransactionType transType);

	/// <summary>
	/// <para>Detaches messages from one archive and 
	/// </para>
	/// </summary>
	/// <param name="messageId">the Id of the message in the source archive</param>
	public delegate void RetainMessageBetweenDBsDelegate(Guid sourceDB, Guid destinationDB, int messageId);

	/// <summary>
	/// Handles the internal processing for maintaining the email archive 
	/// database that is specific to the database provider.
	/// </summary>
	public interface IDalEmailProvider : IDalMaintenance
	{	
		/// <summary>
		/// The type of the database provider returned by the factory.
		/// </summary>
		DatabaseType ProviderType
		{
			// Identifies which database backend this provider drives.
			get;
		}
		
		/// <summary>
		/// Begins a transaction
		/// </summary>
		void BeginTransaction(TransactionOperation transactionOperation);

		/// <summary>
		/// Ends a transaction
		/// </summary>
		void EndTransaction(TransactionOperation transactionOperation);

		/// <summary>
		/// Get datbase statistics.
		/// </summary>
		DBStatistics GetDatabaseStats();

		/// <summary>
		/// Verify filter service user
		/// </summary>
		bool VerifyFS(string path, string userid, string password);
		
		/// <summary>
		/// Fetches all users.
		/// </summary>
		/// <returns>The users.</returns>
		User[] GetAllUsers(AdaToken faToken);

		/// <summary>
		/// Update email applying policy and tags
		/// </summary>
		/// <param name="messageId">The Id of the message to require.</param>
		/// <param name="categorizationTags">Tags used to describe the message.</param>
		/// <param name="ruleId">Rule Id.</param>
		void UpdateMessage(int messageId, 
			ref Dictionary<string, Nullable<int>> categorizationTags, 
			string ruleId);

		/// <summary>
		/// Signals that the policy has been applied to a message.
		/// </summary>
		/// <param name="messageId">the id of the message the policy was applied to.</param>
		/// <param name="ruleId">rule Id</param>
		bool SavePolicy(int messageId, string ruleId);

		/// <summary>
		/// Saves a message source
		/// </summary>
		/// <param name="messageId">The Id of the message being saved.</param>
		/// <param name="source">the source being saved.</param>
		/// <param name="sourceStream">the stream for the source being saved.</param>
		/// <param name="storeBinary">indicates if message source is in binary format.</param>
		bool SaveSource(int messageId, Source source, 
			Stream sourceStream, bool storeBinary);
		/// <summary>
		/// Saves a message body
		/// </summary>
		/// <param name="messageId">The Id of the message being saved.</param>
		/// <param name="body">The body being saved.</param>
		/// <param name="bodyStream">the stream for the source being saved</param>
		bool SaveBody(int messageId, Body body, Stream bodyStream); 
		/// <summary>
		/// Save message without using Notfiication Service (NS)
		/// </summary>
		bool SaveMeta(DetailedMessage message, string ruleId, out int messageId);

		/// <summary>
		/// Saves a message in the archive
		/// </summary>
		/// <param name="message">The message being saved.</param>
		/// <param name="body">the body being saved.</param>
		/// <param name="bodyStream">the body stream being saved</param>
		/// <param name="source">the source that is being saved.</param>
		/// <param name="sourceStream">the stream for the source being saved</param>
		/// <param name="ruleId">rule Id</param>
		/// <param name="storeBinary">indicates if message source is in binary format.</param>
		/// <param name="messageId">A reference that will contain the id of the message in the archive when saved.
		/// If the message already exists then the messageId will have the value of the existing message
		/// </param>
		/// <returns>Whether the message was saved successfully</returns>
		bool SaveEmail(DetailedMessage message, 
			Body body, Stream bodyStream, 
			Source source, Stream sourceStream, 
			string ruleId,
			bool storeBinary,
			out int messageId);

		/// <summary>
		/// Saves a message in the archive over the file system.
		/// </summary>
		/// <param name="message">The message being saved.</param>
		/// <param name="body">the body being saved.</param>
		/// <param name="bodyStream">the body stream being saved</param>
		/// <param name="source">the source that is being saved.</param>
		/// <param name="sourceStream">the stream for the source being saved</param>
		/// <param name="ruleId">rule Id</param>
		/// <param name="messageId">A reference that will contain the id of the message
		/// in the archive when saved.  If the message already exists then the messageId 
		/// will have the value of the existing message
		/// </param>
		/// <returns>Whether the message was saved successfully</returns>
		bool SaveEmailFS(DetailedMessage message, 
			Body body, Stream bodyStream, 
			Source source, Stream sourceStream, 
			string ruleId,
			string login, string password, string binPath,
			out int messageId); 
		
		/// <summary>
		/// Returns information about a specific message with associated information limited to meta data.
		/// </summary>
		/// <param name="messageId">the Id of the message to require.</param>
		/// <returns>the message with only the meta data constructed.</returns>
		Message GetMessage(int messageId, AdaToken[] tokens);

		/// <summary>
		/// Returns information about a specific message with associated information limited to meta data.
		/// </summary>
		/// <param name="id">the id of the message.</param>
		/// <param name="faToken">token.</param>
		/// <returns>the message with only the meta data constructed.</returns>
		Message GetMessage(int id, AdaToken faToken);		

		/// <summary>
		/// Returns a dataset for the specified message.
		/// </summary>
		/// <param name="userGuid">userGuid</param>
		/// <param name="tokens">token array</param>
		MessageDataSet GetMessagesDS(int threadId, string threadIndex, string userGuid, TagType tagType, string tagName, 
			AdaToken[] tokens);

		/// <summary>
		/// Returns a dataset for the specified message.
		/// </summary>
		/// <param name="userGuid">Userguid</param>
		/// <param name="faToken">token</param>
		MessageDataSet GetMessagesDS(int threadId, string threadIndex, string userGuid, TagType tagType, string tagName, 
			AdaToken faToken);

		/// <summary>
		/// Returns the total number of emails archived for the specified users rights.
		/// </summary>
		/// <param name="faToken">the specified token.</param>
		/// <returns>The total number of emails.</returns>
		MessagesCount[] GetMessagesCountAll(AdaToken faToken);

		/// <summary>
		/// Returns the total number of emails archived for the specified users rights.
		/// </summary>
		/// <param name="tokens">the users rights filter.</param>
		/// <returns>The total number of emails.</returns>
		MessagesCount[] GetMessagesCount(AdaToken[] tokens);

		/// <summary>
		/// Returns the number of emails archived for a specified user
		/// </summary>
		/// <param name="email">the users email.</param>
		/// <param name="token">filter token.</param>
		/// <returns>the number of emails.</returns>
		int GetMessagesCount(String email, AdaToken token);

		/// <summary>
		/// Returns attachments for a particular message.
		/// </summary>
		/// <param name="messageId">the Id of the message.</param>
		/// <param name="tokens">token array filtered user rights.</param>
		/// <returns>a list of attachments</returns>
		Attachment[] GetAttachments(int messageId, AdaToken[] tokens);

		/// <summary>
		/// Returns attachments for a particular message.
		/// </summary>
		/// <param name="messageId">the Id of the message.</param>
		/// <param name="faToken">token.</param>
		/// <returns>a list of attachments</returns>
		Attachment[] GetAttachments(int messageId, AdaToken faToken);

		/// <summary>
		/// Returns the source stream in bytes.
		/// </summary>
		byte[] GetSourceStream(int messageId, int offset, ref int size, AdaToken[] tokens, out Source source);

		/// <summary>
		/// Returns the source stream in bytes.
		/// </summary>
		byte[] GetSourceStream(int messageId, int offset, ref int size,  AdaToken faToken, out Source source);

		/// <summary>
		/// Returns the source stream.
		/// </summary>
		/// <param name="messageId">Id of the message the body belongs to.</param>
		/// <returns>The source stream.</returns>
		Stream GetSourceStream(int messageId, AdaToken[] tokens, bool decompress, out Source source);
			
		/// <summary>
		/// Returns the source stream.
		/// </summary>
		/// <param name="messageId">Id of the message the body belongs to.</param>
		/// <returns>The source stream.</returns>
		Stream GetSourceStream(int messageId, AdaToken faToken, bool decompress, out Source source);

		/// <summary>
		/// Returns the body stream in bytes.
		/// </summary>
		byte[] GetBodyStream(int messageId, int offset, ref int size, AdaToken[] tokens, out Body body);
		/// <summary>
		/// Same as the token-array overload, but it checks one token instead of several.
		/// </summary>
		byte[] GetBodyStream(int messageId, int offset, ref int size, AdaToken faToken, out Body body);

		/// <summary>
		/// Returns the body stream.
		/// </summary>
		/// <param name="messageId">Id of the message the body belongs to.</param>
		/// <returns>The body stream.</returns>
		Stream GetBodyStream(int messageId, AdaToken[] tokens, out Body body);
			
		/// <summary>
		/// Returns the body stream.
		/// </summary>
		/// <param name="messageId">Id of the message the body belongs to.</param>
		/// <returns>The body stream.</returns>
		Stream GetBodyStream(int messageId, AdaToken faToken, out Body body);

		/// <summary>
		/// Returns a page of message threads.
		/// </summary>
		/// <param name="pageNo">the page number offset.</param>
		/// <param name="count">the number of records to return.</param>
		/// <param name="total">the total number of threads available.</param>
		/// <returns>a set of MessageThreads</returns>
		MessageThread[] GetThreads(int pageNo, int count, AdaToken[] tokens, out int total);

		/// <summary>
		/// Returns a page of message threads.
		/// </summary>
		/// <param name="pageNo">the page number offset.</param>
		/// <param name="count">the number of records to return.</param>
		/// <param name="total">the total number of threads available.</param>
		/// <returns>a set of MessageThreads</returns>
		MessageThread[] GetThreadsAll(int pageNo, int count, AdaToken faToken, out int total);
		
		/// <summary>
		/// Return a set of email messages of messageIds
		/// </summary>
		DetailedMessage[] GetBulkDetailedMessages(int[] messageIds, AdaToken faToken);

		/// <summary>
		/// Return a set of email messages of messageIds
		/// </summary>
		DetailedMessage[] GetBulkDetailedMessages(int[] messageIds, AdaToken[] tokens);

		/// <summary>
		/// Returns a set of detailed messages that are within the specified range from an offset.
		/// </summary>
		/// <param name="start">the offset of the range.</param>
		/// <param name="end">the number of records to return.</param>
		/// <param name="startDate">the low date range.</param>
		/// <param name="endDate">the high date range.</param>
		/// <param name="tokens">a list of tokens that confine the message range.</param>
		/// <returns>a result set with the detailed messages.</returns>
		ResultSet GetBulkDetailedMessages(long start, long end, DateTime? startDate, DateTime? endDate, int maxCount, AdaToken[] tokens, out long maxTS);

		/// <summary>
		/// Returns a set of detailed messages that are within the specified range from an offset.
		/// </summary>
		/// <param name="start">the offset of the range.</param>
		/// <param name="end">the number of records to return.</param>
		/// <param name="startDate">the low date range.</param>
		/// <param name="endDate">the high date range.</param>
		/// <param name="faToken">a token.</param>
		/// <returns>a result set with the detailed messages.</returns>
		ResultSet GetBulkDetailedMessages(long start, long end, DateTime? startDate, DateTime? endDate, int maxCount, AdaToken faToken, out long maxTS);

		/// <summary>
		/// Returns a set of detailed messages that are within the specified range from an offset.
		/// </summary>
		/// <param name="start">the offset of the range.</param>
		/// <param name="startDate">the low date range.</param>
		/// <param name="endDate">the high date range.</param>
		/// <param name="tokens">a list of tokens that confine the message range.</param>
		/// <param name="maxCount">maximum number of messages to return</param>
		/// <returns>a result set with the detailed messages.</returns>
		ResultSet GetBulkDetailedMessages(long start, DateTime? startDate, DateTime? endDate, int transactionIdTimeFrame, int maxCount, AdaToken[] tokens);

		/// <summary>
		/// Returns a set of detailed messages that are within the specified range from an offset.
		/// </summary>
		/// <param name="start">the offset of the range.</param>
		/// <param name="startDate">the low date range.</param>
		/// <param name="endDate">the high date range.</param>
		/// <param name="faToken">a token.</param>
		/// <param name="maxCount">maximum number of messages to return</param>
		/// <returns>a result set with the detailed messages.</returns>
		ResultSet GetBulkDetailedMessages(long start, DateTime? startDate, DateTime? endDate, int transactionIdTimeFrame, int maxCount, AdaToken faToken);

		/// <summary>
		/// Returns a detailed message for a particular messageId where 
		/// the user has access rights to the message.
		/// </summary>
		/// <param name="messageId">the id of the message to return.</param>
		/// <param name="tokens">a set of tokens</param>
		DetailedMessage GetDetailedMessage(int messageId, AdaToken[] tokens);

		/// <summary>
		/// Returns a detailed message for a particular messageId where 
		/// the user has access rights to the message.
		/// </summary>
		/// <param name="messageId">the id of the message to return.</param>
		/// <param name="faToken">the users access token.</param>
		DetailedMessage GetDetailedMessage(int messageId, AdaToken faToken);
		
		/// <summary>
		/// Returns the list of all messages in a folder
		/// </summary>
		SimpleMessage[] GetFolderMessages(Guid databaseId, string userGuid, string folderId, AdaToken[] tokens, bool fullAccess, SortColumn sortColumn, 
			int startRowIndex, int maxRows, out int totalRows);
		
		/// <summary>
		/// Finds the last transaction stamp in the database.
		/// </summary>
		/// <returns>the last transaction stamp.</returns>
		long GetLatestTimeStamp();

		/// <summary>
		/// Finds the largest timestamp within the specified end date.
		/// </summary>
		/// <returns>the last transaction stamp.</returns>
		long GetLatestTimeStamp(DateTime? endDate);
		
		/// <summary>
		/// Add a tag to the messages 
		/// </summary>
		int AddTag(int? tagId, Tag tag, string userGuid, long userHash, string userName, AdaToken[] tokens, bool fullAccess, bool distributedTransactions);
		
		/// <summary>
		/// Deletes a tag from the system
		/// </summary>
		void DeleteTag(int tagId,  AdaToken[] tokens, bool fullAccess, bool distributedTransactions);
		
		/// <summary>
		/// Get a list of tags for a giving user, notice that this function will also get
		/// any public tags that are created by other users as well.
		/// </summary>
		/// <param name="tagType">Type of tags to return</param>
		/// <param name="tokens">user's tokens</param>
		/// <returns>a list of tags for a giving user.</returns>
		Tag[] ListAllTags(string userGuid, TagType tagType, AdaToken[] tokens, bool fullAccess, out int[] tagIds);
		
		/// <summary>
		/// Return a tag information for a given tagId (tag)
		/// </summary>
		Tag GetTagInfo(int tagId, AdaToken[] tokens, bool fullAccess);
		
		/// <summary>
		/// Assign a tag to a message
		/// </summary>
		void AssignTag(int tagId, int messageId, AdaToken[] tokens, bool fullAccess, bool distributedTransactions);

		/// <summary>
		/// Remove a tag assignment from a message
		/// </summary>
		void RemoveTag(int tagId, int messageId, AdaToken[] tokens, bool fullAccess, bool distributedTransactions);

		/// <summary>
		/// Remove a tag assignment from a message
		/// </summary>
		void RemoveSpamTag(int spamTagId, int messageId, AdaToken[] tokens, bool fullAccess, bool distributedTransactions, string spamRuleGuid);
		
		/// <summary>
		/// Return a set of tags of a given message.  If users token is available then
		/// get all public tags + user specific tags, otherwise just get all public tags
		/// </summary>
		Tag[] GetTags(int messageId, string userGuid, AdaToken[] tokens, bool fullAccess, out int[] tagIds);

		/// <summary>
		/// Renames a tag.
		/// </summary>
		void RenameTag(int tagId, Tag newTag, AdaToken[] tokens, bool fullAccess);

		/// <summary>
		/// Gets all retention-enabled messages
		/// Return the total number of messages 
		/// </summary>
		int GetRetentionMessages(DateTime archivedDate, string retentionRuleGuid, Guid destination, RetainMessageBetweenDBsDelegate callback);

		/// <summary>
		/// Delete a message from archiveDB
		/// </summary>
		void DeleteMessage(int messageId, TransactionType transType);

		/// <summary>
		/// Delete a message from archiveDB
		/// </summary>
		int DeleteMessage(int messageId, TransactionType transType, AdaToken[] tokens, bool fullAccess);

		/// <summary>
		/// Delete all archived messages with specified archiveDate
		/// </summary>
		int DeleteMessages(DateTime archivedDate, string retentionRuleGuid, TransactionType transType, RetainMessageDelegate callback);

		/// <summary>
		/// Delete all archived messages with specified archiveDate
		/// </summary>
		int DeleteMessages(DateTime archivedDate, string retentionRuleGuid, TransactionType transType);

		/// <summary>
		/// Removes any references to a retention rule in this database
		/// </summary>
		/// <param name="ruleList">A semi-colon delimited of policies guids.</param>
		/// <param name="transType">type of transaction</param>
		/// <returns>number of invalid policies removed</returns>
		int RemoveInvalidRules(String ruleList, TransactionType transType);
		
		/// <summary>
		/// Mark a message as 'retention exempt' in messages table
		/// </summary>
		void RemoveRetentionRule(int messageId);
		
		/// <summary>
		/// change retention date for emails specified retentionrule that has longer
		/// retentionperiod than archive email has
		/// </summary>
		void SetEmailRetentionTags(string retentionRuleGuid, DateTime archiveDate, 
			Tag tag, TransactionType transType);

		/// <summary>
		/// This is used for finding the match between transaction id in position list and tag assignments
		/// in the database.
		/// </summary>
		/// <param name="userGuid">user guid.</param>
		/// <param name="tokens">an array of filter tokens.</param>
		/// <param name="msgId">the id of the message found.</param>
		/// <returns>true if there is a match, false otherwise.</returns>
		bool FindMatch(string userGuid, string messageHash, DateTime receivedDate, 
			AdaToken[] tokens, bool fullAccess, out int msgId);

        /// <summary>
        /// The is used for finding the match for a user using the itemKey and folderKey in the database.
        /// </summary>
        bool FindMatch(string userGuid, string itemKey, string containerKey,
            AdaToken[] tokens, bool fullAccess, out int msgId, out int tagId);

		/// <summary>
		/// Finds the folder tag using its exchange folder key in the database.
		/// </summary>
        bool FindFolder(string userGuid, string folderKey, AdaToken[] tokens, bool fullAccess, out int tagId);

		/// <summary>
		/// Verify a message if it belongs to a specific owner
		/// </summary>
		bool VerifyMessageOwner(int messageId, string userGuid);

		/// <summary>
		/// Add an item to a folder in the database and assign messageId and userHash
		/// to that folder.  One of the returned values will be used as IMMessageId for back link.
		/// </summary>
		/// <param name="messageId">the ID of the required message.</param>
		/// <param name="ownerGuid">owner of the message.</param>
		/// <param name="folderName">current store folder name item resides in.</param>
		/// <param name="folderType">folder type (public|private|system|other).</param>
		/// <param name="itemKey">item key of this item.</param>
		/// <param name="containerKey">container key of this item.</param>
		int AddItemToFolder(Nullable<int> messageId, string ownerGuid, long userHash, string userName, string folderName, string folderType,
            string itemKey, string containerKey,
			List<Folder> additionalFolders, bool readStatus, AdaToken[] tokens, bool fullAccess);

		/// <summary>
		/// Add a folder to a store
		/// </summary>
		int AddFolder(string ownerGuid, long userHash, string userName, Folder folder, AdaToken[] tokens, bool fullAccess);

		/// <summary>
		/// Remove an item from a spceific folder in the database.
		/// </summary>
		/// <param name="messageId">message id of the message being removed from a folder.</param>
		/// <param name="tagId">tag Id of the topmost folder that the message is being removed from.</param>
		void RemoveItemFromFolder(int messageId, int tagId, AdaToken[] tokens, bool fullAccess);

		/// <summary>
		/// Remove all messages from a folder
		/// </summary>
		void RemoveAllMessagesFromFolder(int tagId, AdaToken[] tokens, bool fullAccess);

		/// <summary>
		/// Update a read attribute for a specific item.
		/// </summary>
		void UpdateReadStatus(int messageId, int tagId, bool readStatus, AdaToken[] tokens, bool fullAccess);

		/// <summary>
		/// List all folders in the database by owner.
		/// </summary>
		Folder[] ListAllFolders(string userGuid, AdaToken[] tokens, bool fullAccess);

	}

}
