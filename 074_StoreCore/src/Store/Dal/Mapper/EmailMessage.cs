/*
 * Passes email storage and retrieval calls to an IDalEmailProvider, choosing on each call which
 * access token to hand over based on the roles of the thread's current principal. Save first adds
 * default folder tags through AddDefaultFolders. It then either makes one provider call or, when
 * distributed transactions are enabled, saves metadata, body and source in three ordered steps
 * that stop at the first failure. List and count queries narrow the requested user GUIDs to the
 * caller and their subordinates through GetSubordinatesUsersIntersect before reaching the
 * provider. The principal captured at construction is put on the thread around user lookups and
 * configuration reads, and the caller's principal is put back in finally blocks. SetMessageNotSpam
 * re-resolves retention rules and then removes a tag and stores a new policy inside one provider
 * transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using System.IO;
using System.Diagnostics;
using System.Threading;
using BradaTro.Ada.Security;

using BradaTro.CS;

using Store.Dal;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Store.Exceptions;
using Store.Retention;

using Tag = Store.Dal.Elements.Tag;


namespace Store.Dal.Mapper
{
	/// <summary>
	/// Stores/Retrieves email from providers based on the Mapi Viewmodel
	/// </summary>
	internal class EmailMessage
	{
        /// <summary>
        /// Category passed to every Trace.WriteLine in this class, so its trace output can be
        /// filtered as one group.
        /// </summary>
        private const string CATEGORY = "EmailMessageMapper";

        /// <summary>
        /// Principal of the thread that built this instance. It is put on the thread while a user
        /// is looked up by GUID or configuration is read, so those calls run under this identity
        /// rather than the caller's.
        /// </summary>
        private IPrincipal storePrincipal;

        /// <summary>
        /// Constructor
        /// </summary>
        public EmailMessage()
        {
            // Read once here; later changes to the thread principal do not change this field, so
            // the instance should be created on a thread whose principal is allowed to do those
            // lookups.
            this.storePrincipal = Thread.CurrentPrincipal;
        }

        #region Public Methods

        /// <summary>
        /// Saves the message to the specified provider
        /// </summary>
        /// <param name="provider">provider to which the message should be saved</param>
        /// <param name="message">the email message data</param>
        /// <param name="sourceStream">the stream containing the RFC 822 email</param>
        /// <returns>returns the email message id</returns>
        internal int Save(
            IDalEmailProvider provider,
            DetailedMessage message,
            Store.Dal.Elements.Email.Body body,
            Store.Dal.Elements.Email.Source source, 
            Stream bodyStream,
            Stream sourceStream,
            string ruleId)
        {
            int messageId;

            // Save without using transactional support
            if (!Store.Core.CSHelper.AreDistributedXACTEnabled())
            {
                // Default folder tags are added before the single SaveEmail call; ruleId and the
                // final true flag go to the provider unchanged.
                message = AddDefaultFolders(message);
                // A false result becomes a DalException with UploadFailed, so the caller never
                // receives an id from a failed save.
                if (!provider.SaveEmail(message, body, bodyStream, source, sourceStream, ruleId, true, out messageId))
                {
                    throw new DalException(DalError.UploadFailed);
                }

                return messageId;
            }

            // With distributed transactions enabled, metadata, body and source are saved as three
            // separate provider calls, each one run only if the step before it succeeded.
            Trace.WriteLine("Saving email (" + message.InetMessageId + ") using " + provider.ToString(), CATEGORY);
            bool retVal;
            // Starts at zero; SaveMeta's out parameter supplies the real id that the body and
            // source steps use.
            messageId = 0;

            // The two branches differ only in whether ruleId or null goes to SaveMeta and in the
            // trace text; both add default folders first.
            if (ruleId != null)
            {
                Trace.WriteLine("  Storing email meta data and policy", CATEGORY);
                retVal = provider.SaveMeta(AddDefaultFolders(message), ruleId, out messageId);
                if (retVal)
                {
                    Trace.WriteLine("   Email meta data and policy saved sucessfully", CATEGORY);
                }
                else
                {
                    Trace.WriteLine("warning: Email meta data and policy were not saved", CATEGORY);
                }
            }
            else
            {
                Trace.WriteLine("  Storing email meta data", CATEGORY);
                retVal = provider.SaveMeta(AddDefaultFolders(message), null, out messageId);
                if (retVal)
                {
                    Trace.WriteLine("   Email meta data saved sucessfully", CATEGORY);
                }
                else
                {
                    Trace.WriteLine("warning: Email meta data was not saved", CATEGORY);
                }
            }

            // Runs only if SaveMeta reported success, and uses the id it returned, so this method
            // never saves a body without a metadata row from the same call.
            if (retVal)
            {
                Trace.WriteLine("  Storing email body", CATEGORY);
                retVal = provider.SaveBody(messageId, body, bodyStream) ;
                if (retVal)
                {
                    Trace.WriteLine("   Email body saved sucessfully", CATEGORY);
                }
                else
                {
                    Trace.WriteLine("warning: Email body was not saved.  Email meta (and policy) will be rolled back.", CATEGORY);
                }
            }

            // Runs only if both earlier steps succeeded; the trailing true matches the flag
            // SaveEmail receives on the other path.
            if (retVal)
            {
                Trace.WriteLine("  Storing email source", CATEGORY);
                retVal = provider.SaveSource(messageId, source, sourceStream, true);
                if (retVal)
                {
                    Trace.WriteLine("   Email source saved sucessfully", CATEGORY);
                }
                else
                {
                    Trace.WriteLine("warning: Email source was not saved.  Email meta (body and policy) will be rolled back.", CATEGORY);
                }
            }

            // Any failed step ends here with one generic exception, and only the trace shows which
            // step failed. For example, metadata succeeds, the body fails, retVal turns false, the
            // source step is skipped and this throws.
            if (!retVal)
            {
                throw new DalException("Upload failed - check detailed errors in providers and gateways.");
            }

            return messageId;
		}

        /// <summary>
        /// Loads the message with the specified message id from the specified provider
        /// </summary>
        /// <param name="provider">provider from which to load the specific message</param>
        /// <param name="id">the id of the message to be loaded</param>
        /// <returns>the Email in Mapi Viewmodel format</returns>
        internal Message Load(IDalEmailProvider provider, int id)
        {
            // The id goes into the trace before any role check, so every load attempt is logged.
            Trace.WriteLine("Load(" + id + ")", CATEGORY);

            // Get the user's token from the thread
            if (Thread.CurrentPrincipal.IsInRole("FullAccess"))
            {
                // Members of FullAccess read with the full-access token; everyone else reads with
                // their own tokens, so the provider applies the caller's visibility.
                return provider.GetMessage(id, Store.Core.AdaHelper.FullAccessToken);
            }

            return provider.GetMessage(id, Store.Core.AdaHelper.CurrentUserTokens);
        }

        /// <summary>
        /// Gets the messages data set of the specified thread from the provider
        /// </summary>
        internal MessageDataSet GetMessagesDS(IDalEmailProvider provider, int threadId, string threadIndex, TagType tagType, string tagName, string[] userGuids)
        {
            // userGuids must not be null, because its Length is read for the trace before anything
            // else.
            Trace.WriteLine(string.Format("GetMessagesDS({0}, {1}, {2}, {3}, |{4}|)",
                threadId, threadIndex, tagType, tagName, userGuids.Length), CATEGORY);
            // Requested GUIDs the caller may not see are dropped before the provider call; the
            // current user's GUID is passed separately.
            return provider.GetMessagesDS(threadId, threadIndex, Store.Core.AdaHelper.CurrentUserGuid, tagType, tagName, GetSubordinatesUsersIntersect(userGuids));
        }

        /// <summary>
        /// Returns the list of messages count
        /// </summary>
        internal MessagesCount[] GetMessagesCountAll(IDalEmailProvider provider)
        {
            // Unlike Load, there is no fallback to the caller's tokens: only FullAccess or
            // Administrator members get a result.
            Trace.WriteLine("GetMessagesCountAll()", CATEGORY);
            // Get the user's token from the thread

            if (Thread.CurrentPrincipal.IsInRole("FullAccess") || Thread.CurrentPrincipal.IsInRole("Administrator"))
            {
                return provider.GetMessagesCountAll(Store.Core.AdaHelper.FullAccessToken);
            }
            // Every other caller gets PermissionDenied instead of an empty list.
            throw new Store.Core.DataStoreCoreException(Store.Core.CoreError.PermissionDenied);
        }

        /// <summary>
        /// Returns the list of messages count for specified list of users
        /// </summary>
        internal MessagesCount[] GetMessageCount(IDalEmailProvider provider, string[] users)
        {
            Trace.WriteLine("GetMessageCount(|" + users.Length + "|)", CATEGORY);
            // Counts are requested only for users that survive the subordinate intersection; the
            // provider never sees a GUID the caller may not see.
            return provider.GetMessagesCount(GetSubordinatesUsersIntersect(users));
        }

        /// <summary>
        /// Gets the count of the user's messages that match the email address
        /// </summary>
        internal int GetMessageCount(IDalEmailProvider provider, string email, string user)
        {
            Trace.WriteLine("GetMessageCount(" + email + ", " + user + ")", CATEGORY);
            // The single user goes through the same filter as a list query. If the caller may not
            // see that user the array is empty and the method returns 0 rather than failing.
            AdaToken[] userTokens = GetSubordinatesUsersIntersect(new string[] { user });
            if (userTokens.Length > 0)
            {
                // Only the first token is used, since at most one GUID was requested.
                return provider.GetMessagesCount(email, userTokens[0]);
            }
            return 0;
        }

        /// <summary>
        /// Gets the list of attachments for the given message id
        /// </summary>
        /// <param name="provider">the email provider od the message</param>
        /// <param name="messageId">the message id</param>
        /// <returns>list of attachments</returns>
        internal Attachment[] GetAttachments(IDalEmailProvider provider, int messageId)
        {
            Trace.WriteLine("GetSourceStream messageId[" + messageId + "]", CATEGORY);
            // Get the user's token from the thread
            if (Thread.CurrentPrincipal.IsInRole("FullAccess") ||
                Thread.CurrentPrincipal.IsInRole("SearchService") ||
                Thread.CurrentPrincipal.IsInRole("System"))
            {
                // The FullAccess, SearchService and System roles all read with the full-access
                // token; this three-role check repeats in the read methods below.
                return provider.GetAttachments(messageId, Store.Core.AdaHelper.FullAccessToken);
            }
            // Other callers pass their own tokens, so the provider decides which attachments they
            // may read.
            return provider.GetAttachments(messageId, Store.Core.AdaHelper.CurrentUserTokens);
        }

        /// <summary>
        /// Return the message source
        /// </summary>
        internal byte[] GetSourceStream(IDalEmailProvider provider, int messageId, int offset, ref int size, out Source source)
        {
            byte[] result;

            Trace.WriteLine("GetSourceStream messageId[" + messageId + "] offset[" + offset + "] size[" + size + "]", CATEGORY);
            // Get the user's token from the thread
            if (Thread.CurrentPrincipal.IsInRole("FullAccess") ||
                Thread.CurrentPrincipal.IsInRole("SearchService") ||
                Thread.CurrentPrincipal.IsInRole("System"))
            {
                // size is passed by ref, so whatever value the provider leaves in it reaches this
                // method's caller.
                result = provider.GetSourceStream(messageId, offset, ref size, Store.Core.AdaHelper.FullAccessToken, out source);
            }
            else
            {
                result = provider.GetSourceStream(messageId, offset, ref size, Store.Core.AdaHelper.CurrentUserTokens, out source);
            }

            return result;
        }

        /// <summary>
        /// Return the message source
        /// </summary>
        internal Stream GetSourceStream(IDalEmailProvider provider, int messageId, bool decompress, out Source source)
        {
            Stream result;

            Trace.WriteLine("GetSourceStream messageId[" + messageId + "]", CATEGORY);
            // Get the user's token from the thread
            if (Thread.CurrentPrincipal.IsInRole("FullAccess") ||
                Thread.CurrentPrincipal.IsInRole("SearchService") ||
                Thread.CurrentPrincipal.IsInRole("System"))
            {
                // decompress is passed through unchanged; this method does no stream handling of
                // its own.
                result = provider.GetSourceStream(messageId, Store.Core.AdaHelper.FullAccessToken, decompress, out source);
            }
            else
            {
                result = provider.GetSourceStream(messageId, Store.Core.AdaHelper.CurrentUserTokens, decompress, out source);
            }
            return result;
        }
        
        /// <summary>
        /// Return the message body
        /// </summary>
        internal byte[] GetBodyStream(IDalEmailProvider provider, int messageId, int offset, ref int size, out Body body)
        {
            byte[] result;

            Trace.WriteLine("GetBodyStream messageId[" + messageId + "] offset[" + offset + "] size[" + size + "]", CATEGORY);
            // Get the user's token from the thread
            if (Thread.CurrentPrincipal.IsInRole("FullAccess") ||
                Thread.CurrentPrincipal.IsInRole("SearchService") ||
                Thread.CurrentPrincipal.IsInRole("System"))
            {
                // Same role choice and ref size handling as the byte-array GetSourceStream,
                // applied to the body.
                result = provider.GetBodyStream(messageId, offset, ref size, Store.Core.AdaHelper.FullAccessToken, out body);
            }
            else
            {
                result = provider.GetBodyStream(messageId, offset, ref size, Store.Core.AdaHelper.CurrentUserTokens, out body);
            }

            return result;
        }

        /// <summary>
        /// Return the message body
        /// </summary>
        internal Stream GetBodyStream(IDalEmailProvider provider, int messageId, out Body body)
        {
            Stream result;

            Trace.WriteLine("GetBodyStream messageId[" + messageId + "]", CATEGORY);
            // Get the user's token from the thread
            if (Thread.CurrentPrincipal.IsInRole("FullAccess") ||
                Thread.CurrentPrincipal.IsInRole("SearchService") ||
                Thread.CurrentPrincipal.IsInRole("System"))
            {
                // Stream form of the body read; the provider's body output is handed straight back
                // to the caller.
                result = provider.GetBodyStream(messageId, Store.Core.AdaHelper.FullAccessToken, out body);
            }
            else
            {
                result = provider.GetBodyStream(messageId, Store.Core.AdaHelper.CurrentUserTokens, out body);
            }

            return result;
        }
        
        /// <summary>
        /// Returns a page of message threads for specified list of users
        /// </summary>
        internal MessageThread[] GetThreads(IDalEmailProvider provider, int pageNo, int count, string[] users, out int total)
        {
            Trace.WriteLine("GetThreads pageNo[" + pageNo + "] count[" + count + "] users[|" + users.Length + "|]", CATEGORY);
            // users must not be null; total comes from the provider and refers to threads of the
            // filtered users only.
            return provider.GetThreads(pageNo, count, GetSubordinatesUsersIntersect(users), out total);
        }

        /// <summary>
        /// Returns a page of message threads of all users
        /// </summary>
        internal MessageThread[] GetThreadsAll(IDalEmailProvider provider, int pageNo, int count, out int total)
        {
            Trace.WriteLine("GetThreadsAll pageNo[" + pageNo + "] count[" + count + "]", CATEGORY);

            // Get the user's token from the thread
            if (Thread.CurrentPrincipal.IsInRole("FullAccess"))
            {
                // Only FullAccess is accepted here; Administrator is not, unlike
                // GetMessagesCountAll.
                return provider.GetThreadsAll(pageNo, count, Store.Core.AdaHelper.FullAccessToken, out total);
            }
            throw new Store.Core.DataStoreCoreException(Store.Core.CoreError.PermissionDenied);
        }
        
        /// <summary>
        /// Gets a report of the latest detailed messages from the specified provider
        /// </summary>
		/// <param name="provider">provider to load the data from</param>
        /// <param name="userId">If null will report on all messages otherwise only the user messages will be reported</param>
        /// <param name="cookie">The cookie indicators where to start reporting from and change log status</param>
        /// <param name="maxCount">Maximum number of new messages to report on</param>
        internal ResultSet GetDetailedMessages(IDalEmailProvider provider, string userId, ref Core.Cookie cookie, DateTime? startDate, DateTime? endDate, int maxCount)
        {
            Trace.WriteLine("GetDetailedMessages start[" + cookie.Number + ", " + cookie.LocalTimestamp + "] maxCount[" + maxCount + "]", CATEGORY);
            // long.MinValue in LocalTimestamp marks a cookie with no start time. It is replaced by
            // the provider's latest timestamp up to endDate, and the caller sees the new value
            // because cookie is passed by ref.
            if (cookie.LocalTimestamp == long.MinValue)
            {
                cookie.LocalTimestamp = provider.GetLatestTimeStamp(endDate);
            }

            ResultSet resultSet = null;
            long newCookie;
            // Get the user's token from the thread
            if (!string.IsNullOrEmpty(userId))
            {
                IPrincipal principal = null;
                try
                {
                    // The caller's principal is saved before the swap and put back in finally,
                    // even when the provider throws; if the thread had no principal,
                    // storePrincipal stays installed.
                    principal = Thread.CurrentPrincipal;
                    Thread.CurrentPrincipal = this.storePrincipal;
                    // GetUserByGuid runs as an argument, after the swap, so the user lookup runs
                    // under storePrincipal.
                    resultSet = provider.GetBulkDetailedMessages(
                        cookie.Number,
                        cookie.LocalTimestamp,
                        startDate,
                        endDate,
                        maxCount,
                        new AdaToken[] { Store.Core.AdaHelper.GetUserByGuid(userId) },
                        out newCookie);
                }
                finally
                {
                    if (principal != null)
                    {
                        Thread.CurrentPrincipal = principal;
                    }
                }
            }
            else if (Thread.CurrentPrincipal.IsInRole("FullAccess") ||
                     Thread.CurrentPrincipal.IsInRole("SearchService") ||
                     Thread.CurrentPrincipal.IsInRole("System"))
            {
                resultSet = provider.GetBulkDetailedMessages(cookie.Number, cookie.LocalTimestamp, startDate, endDate, maxCount, Store.Core.AdaHelper.FullAccessToken, out newCookie);
            }
            else
            {
                resultSet = provider.GetBulkDetailedMessages(cookie.Number, cookie.LocalTimestamp, startDate, endDate, maxCount, Store.Core.AdaHelper.CurrentUserTokens, out newCookie);
            }

            // cookie.Number moves forward only when new messages came back. For example, with
            // Number 100 and a newCookie of 120 with five messages, Number becomes 120; with no
            // messages it stays 100, so the next call starts from the same point.
            if (resultSet != null && resultSet.NewMessages != null && resultSet.NewMessages.Length > 0)
            {
                cookie.Number = newCookie;
            }

            return resultSet;
        }

        /// <summary>
        /// Gets a report of the latest detailed messages from the specified provider
        /// </summary>
		/// <param name="provider">provider to load the data from</param>
        /// <param name="userId">If null will report on all messages otherwise only the user messages will be reported</param>
        /// <param name="start">Where to start reporting from</param>
        /// <param name="maxCount">Maximum number of new messages to report on</param>
        internal ResultSet GetDetailedMessages(IDalEmailProvider provider, string userId, long start, DateTime? startDate, DateTime? endDate, int transactionIdTimeFrame, int maxCount)
        {
            ResultSet resultSet = null;
            try
            {
                // Dates go to the trace in yyyy-MM-dd HH:mm:ss form, or as n/a when absent; start
                // is not taken from a cookie here and nothing is written back.
                Trace.WriteLine(string.Format("GetDetailedMessages start[{0}] maxCount[{1}] txIdTimeFrame[{2}] startDate[{3}] endDate[{4}]", start, maxCount, transactionIdTimeFrame,
                        (startDate != null) ? ((DateTime)startDate).ToString("yyyy-MM-dd HH:mm:ss") : "n/a",
                        (endDate != null) ? ((DateTime)endDate).ToString("yyyy-MM-dd HH:mm:ss") : "n/a"), CATEGORY);
                // Get the user's token from the thread
                if (!string.IsNullOrEmpty(userId))
                {
                    IPrincipal principal = null;
                    try
                    {
                        principal = Thread.CurrentPrincipal;
                        Thread.CurrentPrincipal = this.storePrincipal;
                        // Same principal swap as the cookie overload, so GetUserByGuid runs under
                        // storePrincipal and the caller's principal comes back in finally.
                        resultSet = provider.GetBulkDetailedMessages(
                            start,
                            startDate,
                            endDate,
                            transactionIdTimeFrame,
                            maxCount,
                            new AdaToken[] { Store.Core.AdaHelper.GetUserByGuid(userId) });
                    }
                    finally
                    {
                        if (principal != null)
                        {
                            Thread.CurrentPrincipal = principal;
                        }
                    }
                }
                else if (Thread.CurrentPrincipal.IsInRole("FullAccess") ||
                        Thread.CurrentPrincipal.IsInRole("SearchService") ||
                        Thread.CurrentPrincipal.IsInRole("System"))
                {
                    resultSet = provider.GetBulkDetailedMessages(start, startDate, endDate, transactionIdTimeFrame, maxCount, Store.Core.AdaHelper.FullAccessToken);
                }
                else
                {
                    resultSet = provider.GetBulkDetailedMessages(start, startDate, endDate, transactionIdTimeFrame, maxCount, Store.Core.AdaHelper.CurrentUserTokens);
                }
            }
            catch (Exception ex)
            {
                // The error message is traced, and the bare throw passes the original exception
                // and stack trace on to the caller.
                Trace.WriteLine("error: GetDetailedMessages - " + ex.Message, CATEGORY);
                throw;
            }
           
            return resultSet;
        }

        /// <summary>
        /// Returns the list of all messages in a folder
        /// </summary>
        internal SimpleMessage[] GetFolderMessages(IDalEmailProvider provider, Guid databaseId, string userGuid, string folderId, SortColumn sortColumn, int startRowIndex, int maxRows, out int totalRows)
        {
            Trace.WriteLine("GetFolderMessages folderId[|" + folderId + "|]", CATEGORY);
            // FullAccess callers pass the full-access token in a one-element array with the flag
            // set to true; others pass their own tokens with false.
            if (Thread.CurrentPrincipal.IsInRole("FullAccess"))
            {
                return provider.GetFolderMessages(databaseId, userGuid, folderId, new AdaToken[] { Store.Core.AdaHelper.FullAccessToken }, true, sortColumn, startRowIndex, maxRows, out totalRows);
            }
            return provider.GetFolderMessages(databaseId, userGuid, folderId, Store.Core.AdaHelper.CurrentUserTokens, false, sortColumn, startRowIndex, maxRows, out totalRows);
        }

        /// <summary>
        /// Gets the detailed message based on the list of message ids
        /// </summary>
        internal DetailedMessage[] GetDetailedMessages(IDalEmailProvider provider, int[] messageIds)
        {
            // messageIds must not be null, because its Length goes into the trace.
            Trace.WriteLine("GetDetailedMessages messages[|" + messageIds.Length + "|]", CATEGORY);
            // Get the user's token from the thread
            if (Thread.CurrentPrincipal.IsInRole("FullAccess") ||
                Thread.CurrentPrincipal.IsInRole("SearchService") ||
                Thread.CurrentPrincipal.IsInRole("System"))
            {
                // Same three-role token choice as the other read methods; the ids are passed on
                // unchanged.
                return provider.GetBulkDetailedMessages(messageIds, Store.Core.AdaHelper.FullAccessToken);
            }
            return provider.GetBulkDetailedMessages(messageIds, Store.Core.AdaHelper.CurrentUserTokens);
        }

        /// <summary>
        /// This method mark the Message has Not Spam Message.
        /// Once it will mark as not Spam Message then it will follow the Retention Rule.
        /// </summary>
        internal bool SetMessageNotSpam(
            Guid databaseId, int messageId, int spamTagId, DalEmailFactory emailDalFactory)
        {
            Trace.WriteLine(">>SetMessageNotSpam.", CATEGORY);

            DetailedMessage Message = null;
            Hashtable ruleTable = null;
            
            RetentionWrapper retentionWrapper = null;
            RuleDetails[] ruleDetails = null;
            string ruleId = string.Empty;

            IDalEmailProvider emailProvider = null;
            Store.Retention.Retention retention = null;

            bool sucess = true;    
            bool retVal = true;
            
            Trace.WriteLine("Get Provider", CATEGORY);
            // The provider is opened for the given database id with the Archive operation and
            // serves both the read and the transaction below.
            emailProvider = emailDalFactory.CreateConnection(databaseId.ToString(), DataStoreOperation.Archive);

            Trace.WriteLine("Get DetailedMessage", CATEGORY);
            // The message is read with the same role-based token choice as Load, before any
            // retention work.
            if (Thread.CurrentPrincipal.IsInRole("FullAccess"))
            {
                Message = emailProvider.GetDetailedMessage(messageId, Store.Core.AdaHelper.FullAccessToken);
            }
            else
            {
                Message = emailProvider.GetDetailedMessage(messageId, Store.Core.AdaHelper.CurrentUserTokens);
            }

            //Retention process for DetltailedMessage

            Trace.WriteLine("Initialise Retention", CATEGORY);
            CSDatabases csDatabases = null;
            CSRetention csRetention = null;
            CSCategory csCategory = null;

            IPrincipal principal = null;
            try
            {
                principal = Thread.CurrentPrincipal;
                // Configuration is read under storePrincipal; the caller's principal comes back in
                // finally before the tag is removed.
                Thread.CurrentPrincipal = this.storePrincipal;
                sucess = Store.Core.CSHelper.GetCSDatabases(out csDatabases);
                // Single & rather than && makes all three configuration getters run, even when an
                // earlier one returns false.
                sucess = sucess & Store.Core.CSHelper.GetCSRetention(out csRetention);
                sucess = sucess & Store.Core.CSHelper.GetCSCategory(out csCategory);
                // As when message is marked as spam then system delet the Spam Message according to the 
                // Spam Rule Retention. so when message is mark as Not Spam then it should not wait for 
                // spam rule, SO it will force to Reevaluate the Retention rule.
                for (int i = 0; i < csRetention.Policies[0].Rules.Length; i++)
                {
                    if (csRetention.Policies[0].Rules[i].Guid.CompareTo("90D407B5-C161-43ee-93C5-83AC5F1A6C79") == 0)
                    {
                        csRetention.Policies[0].Rules[i].Enabled = false;
                        break;
                    }
                }
                retention = new Store.Retention.Retention(csDatabases, csRetention, csCategory);

                // The resulting Hashtable is later read with messageId as the key to find this
                // message's resolved rules.
                ruleTable = retention.ResolveMessageRule(databaseId.ToString(), MessageType.Eml, new DetailedMessage[] { Message }, false);
            }
            finally
            {
                if (principal != null)
                {
                    Thread.CurrentPrincipal = principal;
                }
            }

            // Remove the Spam Tag
            Trace.WriteLine("Remove Spam tag", CATEGORY);

            try
            {
                // Tag removal and the policy update share one provider transaction started with
                // StartUpload; the commit happens only after both succeed.
                emailProvider.BeginTransaction(TransactionOperation.StartUpload);
                if (Thread.CurrentPrincipal.IsInRole("FullAccess"))
                {
                    // The same fixed rule GUID that was disabled above goes to RemoveSpamTag,
                    // along with the current distributed-transaction setting.
                    emailProvider.RemoveSpamTag(spamTagId, messageId, new AdaToken[] { Store.Core.AdaHelper.FullAccessToken }, true, Store.Core.CSHelper.AreDistributedXACTEnabled(), "90D407B5-C161-43ee-93C5-83AC5F1A6C79");
                }
                else
                {
                    emailProvider.RemoveSpamTag(spamTagId, messageId, Store.Core.AdaHelper.CurrentUserTokens, false, Store.Core.CSHelper.AreDistributedXACTEnabled(), "90D407B5-C161-43ee-93C5-83AC5F1A6C79");
                }
                //Finding the rule to change the Policy ID for the Message
                retentionWrapper = (RetentionWrapper)ruleTable[messageId];
                ruleDetails = retentionWrapper.Rules;
                
                // The first resolved rule whose GUID differs from the fixed one becomes the new
                // policy; if every rule has that GUID, ruleId keeps its starting value.
                for (int j = 0; j < ruleDetails.Length; j++)
                {
                    if (ruleDetails[j].RuleGuid != "90D407B5-C161-43ee-93C5-83AC5F1A6C79")
                    {
                        ruleId = ruleDetails[j].RuleGuid;
                        break;
                    }
                }

                if (ruleId != null)
                {
                    // The policy is written inside the open transaction, so a later failure rolls
                    // it back together with the tag removal.
                    emailProvider.SavePolicy(messageId, ruleId);
                }
                
                emailProvider.EndTransaction(TransactionOperation.Commit);
            }
            catch (Exception ex)
            {
                // Any failure in the transaction rolls it back, traces the exception and rethrows
                // it, so the method either returns true or throws.
                emailProvider.EndTransaction(TransactionOperation.Rollback);                
                Trace.WriteLine(ex, CATEGORY);
                //Return false - Failed to process Set Not Spam
                retVal = false;
                throw;
            }
            Trace.WriteLine("<<SetMessageNotSpam.", CATEGORY);
            // retVal is set to false only just before a rethrow, so a normal return always yields
            // true.
            return retVal;
        }

		#endregion

		#region Object Members

		/// <summary>
		/// Gets a string representation for the class
		/// </summary>
		/// <returns>A string consisting of the type and full namespace name</returns>
		public override string ToString()
		{
			// Returns a fixed string rather than GetType().FullName, so the text does not follow a
			// rename of the class.
			return "Store.Dal.Mapper.EmailMessage";
		}

		#endregion
        
        #region Private Methods
        /// <summary>
        /// Adds one system folder tag (Sent Items or Inbox) per owner to TagCollection, without
        /// adding one where the owner already has a FOLDER tag of the same type, and returns the
        /// updated message.
        /// </summary>
        private DetailedMessage AddDefaultFolders(DetailedMessage message)
        {
            // With no owners there is nothing to tag, so the message comes back unchanged.
            if (message.OwnerCollection == null)
            {
                Trace.WriteLine("AddDefaultFolders: No owners found!", CATEGORY);
                return message;
            }

            DetailedMessage newMessage = message;
            
            // Outbound messages tag only the first owner of type From; every path inside the
            // matching branch ends with break.
            if (message.Direction == MessageDirection.Outbound)
            {
                for (int ownerIndex = 0; ownerIndex < newMessage.OwnerCollection.Length; ownerIndex++)
                {
                    if (newMessage.OwnerCollection[ownerIndex].Type == AddressType.From)
                    {
                        TagOwner newTag = new TagOwner();

                        newTag.OwnerGuid = newMessage.OwnerCollection[ownerIndex].Name;
                        bool isPrimaryOwner = false;
                        // Finds the first owner whose UserName matches the sender's, ignoring
                        // case, and takes its IsPrimary flag. That owner may be the From entry
                        // itself.
                        for (int i = 0; i < newMessage.OwnerCollection.Length; i++)
                        {
                            if (string.Compare(newMessage.OwnerCollection[i].UserName, newMessage.OwnerCollection[ownerIndex].UserName, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                isPrimaryOwner = newMessage.OwnerCollection[i].IsPrimary;
                                break;
                            }
                        }

                        // A primary sender gets Sent Items, anyone else Inbox. The folder id
                        // removes hyphens and lower-cases the GUID, so OwnerGuid AB-12 gives
                        // S_ab12_MSG.
                        if (isPrimaryOwner)
                        {
                            newTag.TagDetails = new Tag(TagType.System, "FOLDER_SENT", "Sent Items");
                            newTag.FolderId = String.Format("S_{0}_MSG", newTag.OwnerGuid.Replace("-", "").ToLowerInvariant());
                        }
                        else
                        {
                            newTag.TagDetails = new Tag(TagType.System, "FOLDER_INBOX", "Inbox");
                            newTag.FolderId = String.Format("I_{0}_MSG", newTag.OwnerGuid.Replace("-", "").ToLowerInvariant());
                        }

                        // With no existing tags, the collection becomes a single-element array
                        // holding only the new tag.
                        if (newMessage.TagCollection == null || newMessage.TagCollection.Length == 0)
                        {
                            newMessage.TagCollection = new TagOwner[] { newTag };
                            break;
                        }

                        bool tagExists = false;
                        // A tag counts as present when the owner GUID matches ignoring case, the
                        // tag type matches and the name starts with FOLDER. So any existing system
                        // FOLDER tag for that owner blocks the new one, whether it is Sent or
                        // Inbox.
                        for (int tagIndex = 0; tagIndex < newMessage.TagCollection.Length && !tagExists; tagIndex++)
                        {
                            tagExists = newMessage.TagCollection[tagIndex].OwnerGuid.Equals(
                                newTag.OwnerGuid, StringComparison.InvariantCultureIgnoreCase)
                                && newMessage.TagCollection[tagIndex].TagDetails.Type == newTag.TagDetails.Type
                                && newMessage.TagCollection[tagIndex].TagDetails.Name.StartsWith("FOLDER");
                        }

                        if (tagExists)
                        {
                            break;
                        }

                        // Arrays have a fixed length, so the tag is appended through a List copy
                        // and the collection is replaced.
                        List<TagOwner> tempTagOwners = new List<TagOwner>(newMessage.TagCollection);
                        tempTagOwners.Add(newTag);
                        newMessage.TagCollection = tempTagOwners.ToArray();
                        break;
                    }
                }
            }
            else
            {

                // Keyed by owner GUID with default case-sensitive comparison, so each distinct
                // GUID gets exactly one folder tag.
                Dictionary<string, TagOwner> tags = new Dictionary<string, TagOwner>();
                for (int ownerIndex = 0; ownerIndex < newMessage.OwnerCollection.Length; ownerIndex++)
                {
                    TagOwner newTag = new TagOwner();
                    newTag.OwnerGuid = newMessage.OwnerCollection[ownerIndex].Name;
                    if (tags.ContainsKey(newTag.OwnerGuid))
                    {
                        // For a repeated owner, a Sent tag is replaced by Inbox as soon as a
                        // non-primary entry appears; an Inbox tag never turns back into Sent. For
                        // example, entries (g, primary) then (g, non-primary) end with Inbox.
                        if (tags[newTag.OwnerGuid].FolderId.StartsWith("S_") && !newMessage.OwnerCollection[ownerIndex].IsPrimary)
                        {
                            newTag.TagDetails = new Tag(TagType.System, "FOLDER_INBOX", "Inbox");
                            newTag.FolderId = String.Format("I_{0}_MSG", newTag.OwnerGuid.Replace("-", "").ToLowerInvariant());
                            tags[newTag.OwnerGuid] = newTag;
                        }
                    }
                    else
                    {
                        // The first entry for a GUID decides the starting folder: primary gives
                        // Sent Items, otherwise Inbox.
                        if (newMessage.OwnerCollection[ownerIndex].IsPrimary)
                        {
                            newTag.TagDetails = new Tag(TagType.System, "FOLDER_SENT", "Sent Items");
                            newTag.FolderId = String.Format("S_{0}_MSG", newTag.OwnerGuid.Replace("-", "").ToLowerInvariant());
                        }
                        else
                        {
                            newTag.TagDetails = new Tag(TagType.System, "FOLDER_INBOX", "Inbox");
                            newTag.FolderId = String.Format("I_{0}_MSG", newTag.OwnerGuid.Replace("-", "").ToLowerInvariant());
                        }
                        tags.Add(newTag.OwnerGuid, newTag);
                    }
                }

                if (newMessage.TagCollection == null || newMessage.TagCollection.Length == 0)
                {
                    // With no existing tags, the collected tags are copied straight in, in the
                    // dictionary's enumeration order.
                    newMessage.TagCollection = new TagOwner[tags.Count];
                    tags.Values.CopyTo(newMessage.TagCollection, 0);
                }
                else
                {
                    List<TagOwner> tempTagOwners = new List<TagOwner>(newMessage.TagCollection);
                    bool tagExists = false;
                    foreach (TagOwner newTag in tags.Values)
                    {
                        tagExists = false;
                        // Each new tag is checked only against tags that were already on the
                        // message, using the same rule as the outbound branch.
                        for (int tagIndex = 0; tagIndex < newMessage.TagCollection.Length && !tagExists; tagIndex++)
                        {
                            tagExists = newMessage.TagCollection[tagIndex].OwnerGuid.Equals(
                                newTag.OwnerGuid, StringComparison.InvariantCultureIgnoreCase)
                                && newMessage.TagCollection[tagIndex].TagDetails.Type == newTag.TagDetails.Type
                                && newMessage.TagCollection[tagIndex].TagDetails.Name.StartsWith("FOLDER");
                        }

                        if (!tagExists)
                        {
                            tempTagOwners.Add(newTag);
                        }
                    }

                    // Existing tags stay first and in their order, followed by any new folder tags
                    // that were not already present.
                    newMessage.TagCollection = tempTagOwners.ToArray();
                }
            }

            return newMessage;
        }

        /// <summary>
        /// Get the list of tokens that has current user as supervisor
        /// </summary>
        private AdaToken[] GetSubordinatesUsersIntersect(string[] users)
        {
            // Result order follows the users array; a GUID listed twice yields its token twice.
            List<AdaToken> subordinatesUsersIntersect = new List<AdaToken>();
            if (Thread.CurrentPrincipal.IsInRole("FullAccess"))
            {
                // FullAccess callers get a token for every requested GUID, with no filtering.
                for (int i = 0; i < users.Length; i++)
                {
                    subordinatesUsersIntersect.Add(Store.Core.AdaHelper.GetUserByGuid(users[i]));
                }
            }
            else
            {
                // Other callers must hold an AdaPrincipal; any other principal type makes this
                // cast throw InvalidCastException.
                AdaIdentity[] subordinatesUsers = ((AdaPrincipal)Thread.CurrentPrincipal).GetSubordinates();
                Dictionary<string, AdaToken> userTokens = new Dictionary<string, AdaToken>();
                for (int i = 0; i < subordinatesUsers.Length; i++)
                {
                    // Dictionary.Add throws ArgumentException on a repeated GUID, including when
                    // the current user's own GUID is also in the subordinate list.
                    userTokens.Add(subordinatesUsers[i].Guid, subordinatesUsers[i].Token);
                }
                // The caller is added next to their subordinates, so users may always query
                // themselves.
                userTokens.Add(((AdaIdentity)Thread.CurrentPrincipal.Identity).Guid, ((AdaIdentity)Thread.CurrentPrincipal.Identity).Token);

                AdaToken token;
                for (int i = 0; i < users.Length; i++)
                {
                    // GUIDs that are neither the caller nor a subordinate are dropped without an
                    // error. For example, users [A, X, self] with subordinates {A} gives [token A,
                    // token self].
                    if (userTokens.TryGetValue(users[i], out token))
                    {
                        subordinatesUsersIntersect.Add(userTokens[users[i]]);
                    }
                }
            }
            return subordinatesUsersIntersect.ToArray();
        }
        #endregion
    }
}
