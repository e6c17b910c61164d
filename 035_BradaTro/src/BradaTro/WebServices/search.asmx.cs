/*
 * Exposes SOAP web methods for searching archived mail, reading single archived messages, listing
 * the mailboxes the caller may open and resolving the folder shown for messages. Each method opens
 * an AdaCallContext for the duration of its store or settings work. Most public methods trace
 * failures under one category and rethrow them as a SoapException with the client fault code. The
 * search and message methods also wrap the call in an AuditWrapper. The two settings properties
 * read the local settings cache each time they are used, falling back to a cached copy when a
 * configuration error occurs.
 */
namespace BradaTro.WebServices
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.IO;
    using System.Xml.Serialization;
    using global::Store.Core;
    using global::Search.Common;
    using global::Search.Query;
    using global::Store.Dal.Elements.Email;
    using global::Store.Dal.Elements;
    using BradaTro.Ada.Security;
    using BradaTro.Ada.Elements;
    using BradaTro.Ada.Services;
    using System.Threading;
    using System.Configuration;


    /// <summary>
    /// MailArchiver search interface
    /// </summary>
    [WebServiceBinding(ConformsTo = System.Web.Services.WsiProfiles.BasicProfile1_1)]
    [WebService(Namespace = "http://www.landetro.com/bradatro", Description = "MailArchiver search interface service")]
    public class Search : WebService
    {
        /// <summary>
        /// Category passed to every Trace.WriteLine call in this class, so all of its trace output
        /// can be filtered under one name.
        /// </summary>
        const string _cat = "WSSearch";
        /// <summary>
        /// Settings cache created once per service instance in the constructor and read on every
        /// access through StoreSettings and OtherSettings.
        /// </summary>
        BradaTro.CS.CSLocalCache _settings;

        /// <summary>
        /// Store settings
        /// </summary>
        BradaTro.CS.CSDatabases StoreSettings
        {
            get
            {
                // The context is disposed when the using block ends, including when the catch
                // blocks return the fallback or rethrow.
                using (BradaTro.Ada.Security.AdaCallContext appContext = BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    try
                    {
                        return _settings.Store;
                    }
                    catch (BradaTro.Exceptions.ConfigurationException ex)
                    {
                        // A ConfigurationException is downgraded to a warning, and GetSafeStore
                        // supplies the store settings instead, so callers such as GetMessage can
                        // keep running without failing.
                        System.Diagnostics.Trace.WriteLine("Warning: get settings failed. Try cached. " + ex.Message, _cat);
                        return _settings.GetSafeStore();
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is traced and rethrown unchanged, so only
                        // configuration errors are recovered here.
                        System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Other settings
        /// </summary>
        BradaTro.CS.CSOther OtherSettings
        {
            get
            {
                // Same pattern as StoreSettings: a fresh context per read, with a cached fallback
                // only for ConfigurationException.
                using (BradaTro.Ada.Security.AdaCallContext appContext = BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    try
                    {
                        return _settings.Other;
                    }
                    catch (BradaTro.Exceptions.ConfigurationException ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Warning: get settings failed. Try cached. " + ex.Message, _cat);
                        // GetSafeOther is the counterpart of GetSafeStore and is used only after
                        // the live read has thrown a ConfigurationException.
                        return _settings.GetSafeOther();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Search()
        {
            // The cache is built per instance, so every request that creates this service starts
            // from its own CSLocalCache object.
            _settings = new BradaTro.CS.CSLocalCache();

        }

        /// <summary>
        /// Web method connect. test connection & get version info
        /// </summary>
        /// <returns>version info</returns>
        [WebMethod(Description = "Test connection", EnableSession = true)]
        public string Connect()
        {
            System.Diagnostics.Trace.WriteLine("Connect", _cat);
            // OtherSettings is read twice, and each read enters its own call context and can fall
            // back to cached settings on its own.
            return string.Format("LANDETRO MailArchiver {0} build {1}", OtherSettings.ProductVersion, OtherSettings.ProductBuild);
        }

        /// <summary>
        /// Get available fields (stub)
        /// </summary>
        /// <returns></returns>
        [WebMethod(Description = "Get a list of supported fields (stub)")]
        public IndexFields GetFieldsList()
        {
            return default(IndexFields);
        }


        /// <summary>
        /// Web method to retrieve the paths associated with the specified message ids
        /// </summary>
        /// <param name="messagesInfo">a collection of the messageinfo object</param>
        /// <returns>an array of paths associated with the messages</returns>
        [WebMethod(Description = "Gets the folder paths for Message Ids specified in MessageInfor class array")]
        public BradaTro.Web.FolderPath[] GetFolderPathForMsgIds(BradaTro.Web.MessageInfo[] messagesInfo)
        {
            BradaTro.Web.FolderPath[] fpArray;
            int index;
            try
            {
                // The result array is sized before the empty check. Output order matches input
                // order, so entry i answers messagesInfo[i].
                fpArray = new BradaTro.Web.FolderPath[messagesInfo.Length];
                // An empty array is rejected with an exception. The outer catch turns it into a
                // SoapException, so the caller gets a client fault instead of an empty result.
                if (messagesInfo.Length == 0)
                {
                    System.Diagnostics.Trace.WriteLine("ERROR: No MessageInfo sent to GetFolderPathForMsgIds", _cat);
                    throw new Exception("No MessageInfo sent to GetFolderPathForMsgIds");
                }

                // Entries are checked one at a time during the lookup. A bad entry at index 3
                // fails the whole call after entries 0 to 2 have already been resolved, and their
                // results are discarded.
                for (index = 0; index < messagesInfo.Length; index++)
                {
                    if (messagesInfo[index] == null)
                    {
                        System.Diagnostics.Trace.WriteLine(String.Format("ERROR: MessageInfo at {0} sent to GetFolderPathForMsgIds was null", index.ToString()), _cat);
                        throw new Exception(String.Format("ERROR: MessageInfo at {0} sent to GetFolderPathForMsgIds was null", index.ToString()));
                    }

                    // UserId is required because GetFolderPathForMsg passes it to the tag lookup.
                    if (messagesInfo[index].UserId == null)
                    {
                        System.Diagnostics.Trace.WriteLine(String.Format("ERROR: UserId in MessageInfo at {0} sent to GetFolderPathForMsgIds was null", index.ToString()), _cat);
                        throw new Exception(String.Format("ERROR: UserId in MessageInfo at {0} sent to GetFolderPathForMsgIds was null", index.ToString()));
                    }

                    System.Diagnostics.Trace.WriteLine(String.Format("INFO: GetFolderPath for {0}, {1}", index.ToString(), messagesInfo[index].MessageId.ToString(), messagesInfo[index].UserId.ToString(), messagesInfo[index].ConnectionId.ToString()), _cat);
                    // Each entry is resolved on its own by GetFolderPathForMsg. Any exception it
                    // rethrows ends the loop and reaches the catch below.
                    fpArray[index] = GetFolderPathForMsg(messagesInfo[index]);
                }
                return fpArray;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: Failed while iterating through message info. Details: " + ex.Message, _cat);
                // Every failure, including the validation errors above, reaches the client as a
                // SoapException with the client fault code and only the original message text.
                throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Web.Services.Protocols.SoapException.ClientFaultCode);
            }
        }

        /// <summary>
        /// Helps find the message path of the email as it would appear in outlook
        /// </summary>
        /// <param name="messageInfo"></param>
        /// <returns>returns the path, i.e inbox, sent items and deleted items</returns>
        private BradaTro.Web.FolderPath GetFolderPathForMsg(BradaTro.Web.MessageInfo messageInfo)
        {
            // Resolves one message's folder in two stages: first from system tags stored with the
            // message, and if none match, from whether the current user is the message's primary
            // owner.
            BradaTro.Web.FolderPath fp = new BradaTro.Web.FolderPath();
            String folderName = "";
            try
            {
                using (BradaTro.Ada.Security.AdaCallContext appContext = BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    int[] tagIds;
                    bool tagFound = false;
                    // The four accepted tag names come from application settings on every call. A
                    // tag counts as a folder tag only when its name equals one of these values
                    // exactly.
                    string folderExportTag = ConfigurationManager.AppSettings["OutlookIntegration.FolderTagAccepted"];
                    string inboxExportTag = ConfigurationManager.AppSettings["OutlookIntegration.InboxTagAccepted"];
                    string sentExportTag = ConfigurationManager.AppSettings["OutlookIntegration.SentTagAccepted"];
                    string deleteExportTag = ConfigurationManager.AppSettings["OutlookIntegration.DelTagAccepted"];

                    // The generic folder tag is the default Type. It stays unchanged when the
                    // matching tag is the folder tag itself or when no owner entry matches in the
                    // fallback.
                    fp.Type = folderExportTag;
                    BradaTro.Web.Code.MailHelper emailHelper = new BradaTro.Web.Code.MailHelper();
                    string tagValue = "";
                    System.Diagnostics.Trace.WriteLine("Reading tags associated to email", _cat);
                    EmailMessageRetrieval eR = new EmailMessageRetrieval();
                    // Tags are fetched for this connection, message and user. The tagIds out value
                    // is not used afterwards.
                    global::Store.Dal.Elements.Tag[] messageTags = eR.GetTags(messageInfo.ConnectionId, messageInfo.MessageId, messageInfo.UserId, out tagIds);
                    System.Diagnostics.Trace.WriteLine("Tags Retreived total: " + messageTags.Length, _cat);
                    foreach (global::Store.Dal.Elements.Tag tag in messageTags)
                    {
                        tagValue = tag.Value;
                        System.Diagnostics.Trace.WriteLine("Parsing Tag: " + tagValue, _cat);
                        // Only tags of type System are considered, so a user tag with the same
                        // name as an accepted tag is ignored.
                        if (tag.Type == global::Store.Dal.Elements.TagType.System)
                        {
                            // The first system tag whose name matches any of the four settings
                            // wins. Its value becomes the folder path, and Type changes only for
                            // the inbox, sent and deleted names.
                            if ((tag.Name == folderExportTag) || (tag.Name == inboxExportTag) || (tag.Name == sentExportTag) || (tag.Name == deleteExportTag))
                            {
                                if (tag.Name == inboxExportTag)
                                {
                                    fp.Type = inboxExportTag;
                                    System.Diagnostics.Trace.WriteLine("Tag is Inbox", _cat);
                                }

                                if (tag.Name == sentExportTag)
                                {
                                    fp.Type = sentExportTag;
                                    System.Diagnostics.Trace.WriteLine("Tag is Sent Items", _cat);
                                }

                                if (tag.Name == deleteExportTag)
                                {
                                    fp.Type = deleteExportTag;
                                    System.Diagnostics.Trace.WriteLine("Tag is Deleted Items", _cat);
                                }

                                folderName = tagValue;
                                tagFound = true;
                                // Breaking here means later matching tags are never read, so tag
                                // order from GetTags decides the result when several folder tags
                                // exist.
                                break;
                            }
                        }
                    }

                    // Fallback when no folder tag matched: the folder is inferred from the current
                    // user's ownership of the message.
                    if (tagFound == false)
                    {
                        System.Diagnostics.Trace.WriteLine("No Folder tags found for email msg. Checking owner", _cat);
                        //It seems that no tags exists, what folder is the user viewing?
                        using (BradaTro.Ada.Security.AdaCallContext viewAppContext = BradaTro.Ada.Security.AdaCallContext.Enter(false))
                        {
                            // The message is loaded by connection and message id only. Whether the
                            // current user is an owner is checked afterwards against its owner
                            // list.
                            EmailMessageRetrieval emr = global::Store.Core.EmailMessageRetrieval.CreateInstance();
                            BradaTro.Ada.Security.AdaIdentity user = AdaHelper.CurrentUser.Identity as BradaTro.Ada.Security.AdaIdentity;
                            System.Diagnostics.Trace.WriteLine("Owner GUID: " + user.Guid, _cat);
                            System.Diagnostics.Trace.WriteLine("Retreiving email message", _cat);
                            global::Store.Dal.Elements.Email.Message msg = emr.GetMessage(messageInfo.ConnectionId, messageInfo.MessageId);
                            if (msg == null)
                            {
                                // A message that cannot be loaded is an error here, unlike a
                                // missing owner list, which only leaves the path empty.
                                System.Diagnostics.Trace.WriteLine("ERROR: GetFolderPathForMsg counld not get Email message could not be retreived result is null, Details: " + messageInfo.MessageId.ToString() + ", " + messageInfo.ConnectionId.ToString(), _cat);
                                throw new Exception("ERROR: GetFolderPathForMsg counld not get Email message could not be retreived result is null, Details: " + messageInfo.MessageId.ToString() + ", " + messageInfo.ConnectionId.ToString());
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("Iterate the owners collection returned", _cat);
                                if (msg.OwnersCollection != null)
                                {
                                    // The loop does not break, so if the user's GUID appears more
                                    // than once, the last matching owner entry decides between
                                    // Sent Items and Inbox.
                                    foreach (Owner msgOwner in msg.OwnersCollection)
                                    {
                                        // Owner names are compared with the user's GUID ignoring
                                        // case, so the same GUID written in upper or lower case
                                        // still matches.
                                        if (String.Equals(msgOwner.Name, user.Guid, StringComparison.InvariantCultureIgnoreCase))
                                        { 
                                            System.Diagnostics.Trace.WriteLine("User found in list of owners.", _cat);
                                            // Primary owner maps to Sent Items and any other owner
                                            // to Inbox. Example: a user listed with IsPrimary
                                            // false gets path "Inbox" and the inbox tag as Type.
                                            if (msgOwner.IsPrimary)
                                            {
                                                System.Diagnostics.Trace.WriteLine("User viewing the message is a primary owner then folder details must show Sent Items.", _cat);
                                                folderName = "Sent Items";
                                                fp.Type = sentExportTag;
                                                tagFound = true;
                                            }
                                            else
                                            {
                                                System.Diagnostics.Trace.WriteLine("User viewing the message is not a primary owner, folder details should read Inbox", _cat);
                                                folderName = "Inbox";
                                                fp.Type = inboxExportTag;
                                                tagFound = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine("INFO: Owners collection for message is null, Details: " + messageInfo.MessageId.ToString() + ", " + messageInfo.ConnectionId.ToString(), _cat);
                                }
                            }
                        }
                    }
                }

                // If neither stage found anything, Path is the empty string set at the start and
                // Type is still the generic folder tag.
                fp.Path = folderName;
                System.Diagnostics.Trace.WriteLine("Folder path Identified: " + fp, _cat);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: At GetFolderPathForMsgIds" + ex.Message, _cat);
                // The exception is rethrown as is, and GetFolderPathForMsgIds turns it into a
                // SoapException.
                throw;
            }

            return fp;
        }

        /// <summary>
        /// Web method to get a list of allowed mailboxes
        /// for the current user
        /// </summary>
        /// <returns></returns>       
        [WebMethod(Description = "Get a list of mailboxes for all users to whom the current user has access", EnableSession = true)]
        public User[] GetAllowedMailBoxes()
        {
            System.Diagnostics.Trace.WriteLine("GetAllowedMailBoxes", _cat);
            List<User> users = new List<User>();
            try
            {
                AdaIdentity[] identities;
                using (BradaTro.Ada.Security.AdaCallContext appContext = BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    // Full-access users see every account plus archived users who no longer have
                    // an account. Other users see only themselves and their subordinates.
                    if (AdaHelper.IsFullAccess)
                    {
                        AdaInformation ada = new AdaInformation();
                        // GetAccounts returns an array that is copied into a list, so entries for
                        // users with no account can be inserted into it.
                        List<AdaIdentity> identityList = new List<AdaIdentity>(ada.GetAccounts());
                        //
                        // Take all users who are archived and included only the deleted users to the list of identities
                        //
                        EmailMessageRetrieval emr = global::Store.Core.EmailMessageRetrieval.CreateInstance();
                        global::Store.Dal.Elements.User[] allUsers;
                        // The AuditWrapper covers only the GetAllUsers call, with null passed
                        // where the search methods pass the sequence number.
                        using (AuditWrapper audit = new AuditWrapper(Context, null))
                        {
                            allUsers = emr.GetAllUsers(null);
                        }
                        // Each archived user is compared with every identity in the list, so the
                        // work grows with archived users times accounts. The inner loop also sees
                        // users inserted in earlier passes.
                        for (int newiDx = 0; newiDx < allUsers.Length; ++newiDx)
                        {
                            bool existsInList = false;
                            for (int iDx = 0; iDx < identityList.Count; ++iDx)
                            {
                                // Matching is by GUID, ignoring case, against UserUniqueId.
                                // Display names play no part in deciding whether a user still has
                                // an account.
                                if (identityList[iDx].Guid.Equals(allUsers[newiDx].UserUniqueId, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    existsInList = true;
                                    break;
                                }
                            }
                            if (!existsInList)
                            {
                                // An archived user with no account gets a "Deleted" identity whose
                                // display name is wrapped in brackets. Example: archived user
                                // "Ann" with no account becomes "[Ann]" under her stored unique
                                // id, with an empty last argument.
                                identityList.Insert(0, new AdaIdentity("Deleted", '[' + allUsers[newiDx].DisplayName + ']', allUsers[newiDx].UserUniqueId, ""));
                            }
                        }
                        // The list is copied into an array so both branches hand the same
                        // AdaIdentity[] type to the sort below.
                        identities = new AdaIdentity[identityList.Count];
                        identityList.CopyTo(identities, 0);
                    }
                    else
                    {
                        //array of sub-users plus current user
                        AdaIdentity[] subIdentities = (Thread.CurrentPrincipal as AdaPrincipal).GetSubordinates();

                        // With no subordinates, the result is just the caller's own identity,
                        // taken from the HTTP context user.
                        if ((subIdentities == null) || (subIdentities.Length == 0))
                        {
                            identities = new AdaIdentity[] { HttpContext.Current.User.Identity as AdaIdentity };
                        }
                        else
                        {
                            // The caller is placed at index 0 and the subordinates are copied
                            // after it. Example: two subordinates give an array of three.
                            identities = new AdaIdentity[subIdentities.Length + 1];
                            identities[0] = (HttpContext.Current.User.Identity as AdaIdentity);
                            subIdentities.CopyTo(identities, 1);
                        }
                    }
                    // Sorting with UsersComparer runs after both branches, so the caller's
                    // position at index 0 is not kept in the returned list.
                    Array.Sort(identities, new UsersComparer()); 
                    User loggedInUser = null;
                    // Each identity becomes a User built from its display name, GUID and name, in
                    // sorted order.
                    for (int idx = 0; idx < identities.Length; ++idx)
                    {
                        loggedInUser = new User(identities[idx].DisplayName, identities[idx].Guid, identities[idx].Name);
                        users.Add(loggedInUser);
                    }                    
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: GetAllowedMailBoxes failed. " + ex.Message, _cat);
                // Any failure, including a principal that is not an AdaPrincipal, reaches the
                // client as a SoapException with the client fault code.
                throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Web.Services.Protocols.SoapException.ClientFaultCode);
            }
            System.Diagnostics.Trace.WriteLine("GetAllowedMailBoxes, users total:" + users.Count, _cat);

            return users.ToArray();
        }        


        [WebMethod(Description = "Perform search query", EnableSession = true)]
        public global::Search.Query.SearchEmailResults PerformQuery(global::Search.Query.SearchOptions parameters, out Guid seqNo)
        {
            System.Diagnostics.Trace.WriteLine("PerformQuery fields: " + parameters.Fields.Count + " rangeFields: " + parameters.RangeFields.Count, _cat);
            System.Diagnostics.Trace.WriteLine("Per page: " + parameters.HitsPerPage + " offset: " + parameters.HitOffset, _cat);
            // seqNo is given a value before the try block so the out parameter is always assigned
            // before the AuditWrapper sets it.
            seqNo = Guid.Empty;
            try
            {
                using (BradaTro.Ada.Security.AdaCallContext context = BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    SearchQuery sq = new SearchQuery();
                    // The AuditWrapper receives seqNo as an out argument. It stays open across the
                    // search and the logging, and is disposed on return.
                    using (AuditWrapper audit = new AuditWrapper(Context, out seqNo))
                    {
                        if (parameters != null)
                        {
                            System.Diagnostics.Trace.WriteLine("PerformQuery fields: " + parameters.RestrictSearch, _cat);
                        }
                        // Searching happens first because the audit record below needs the hit
                        // count.
                        SearchEmailResults res = sq.Search(parameters);
                        // The search options are wrapped in an SFHolder with two empty strings and
                        // serialized to XML, so the audit log stores the full query that was run.
                        BradaTro.Web.SFHolder rec = new BradaTro.Web.SFHolder("", "", parameters);
                        XmlSerializer serializer = new XmlSerializer(typeof(BradaTro.Web.SFHolder));
                        StringWriter writer = new StringWriter();
                        serializer.Serialize(writer, rec);
                        // The audit entry records the serialized query, a true flag, the pairs
                        // "source"/"webservice" and "total"/hit count.
                        audit.LogSearchAction(writer.ToString(), true, "source", "webservice", "total", res.Hitcount);
                        writer.Dispose();
                        // The client also receives the audit wrapper's NewSeqGuid in a SEQ
                        // response header, read after the search has been logged.
                        Context.Response.AddHeader("SEQ", audit.NewSeqGuid.ToString());
                        System.Diagnostics.Trace.WriteLine(string.Concat("Search completed. Total results: ", res.Hitcount), _cat);
                        return res;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: search failed. " + ex.Message, _cat);
                // Search, serialization and audit failures all surface as a SoapException with the
                // client fault code.
                throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Web.Services.Protocols.SoapException.ClientFaultCode);
            }
        }

        [WebMethod(Description = "Perform search query for specific list of userIds", EnableSession = true)]
        public global::Search.Query.SearchEmailResults PerformQueryForSpecificUsers(global::Search.Query.SearchOptions parameters, System.Collections.Generic.List<String> users, out Guid seqNo)
        {
            System.Diagnostics.Trace.WriteLine("PerformQuery fields: " + parameters.Fields.Count + " rangeFields: " + parameters.RangeFields.Count, _cat);
            System.Diagnostics.Trace.WriteLine("Per page: " + parameters.HitsPerPage + " offset: " + parameters.HitOffset, _cat);
            seqNo = Guid.Empty;
            try
            {
                using (BradaTro.Ada.Security.AdaCallContext context = BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    SearchQuery sq = new SearchQuery();
                    using (AuditWrapper audit = new AuditWrapper(Context, out seqNo))
                    {
                        // The users list goes straight to SearchQuery.Search alongside the
                        // options. This method does no checking of its own on the list.
                        SearchEmailResults res = sq.Search(parameters, users);
                        BradaTro.Web.SFHolder rec = new BradaTro.Web.SFHolder("", "", parameters);
                        XmlSerializer serializer = new XmlSerializer(typeof(BradaTro.Web.SFHolder));
                        StringWriter writer = new StringWriter();
                        serializer.Serialize(writer, rec);
                        audit.LogSearchAction(writer.ToString(), true, "source", "webservice", "total", res.Hitcount);
                        writer.Dispose();
                        // As in PerformQuery, the SEQ header carries the audit sequence GUID after
                        // the search has been logged.
                        Context.Response.AddHeader("SEQ", audit.NewSeqGuid.ToString());
                        System.Diagnostics.Trace.WriteLine(string.Concat("Search completed. Total results: ", res.Hitcount), _cat);
                        return res;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: search failed. " + ex.Message, _cat);
                throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Web.Services.Protocols.SoapException.ClientFaultCode);
            }
        }        

        [WebMethod(Description = "Perform extended search query", EnableSession = true)]
        public global::Search.Query.SearchEmailResults PerformQueryEx(global::Search.Query.SearchOptions parameters, string rawQuery, string xFilter, int limit, System.Collections.Generic.List<String> ownerids)
        {
            System.Diagnostics.Trace.WriteLine("PerformQueryEx query: " + rawQuery + " xfilter: " + xFilter + " limit:" + limit.ToString(), _cat);
            System.Diagnostics.Trace.WriteLine("Per page: " + parameters.HitsPerPage + " offset: " + parameters.HitOffset, _cat);
            try
            {
                using (BradaTro.Ada.Security.AdaCallContext context = BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    SearchQuery sq = new SearchQuery();
                    SearchOptions_ex parameters_ex = new SearchOptions_ex();
                    // Pass-through is switched on only for a non-empty raw query, so null and the
                    // empty string both leave it off.
                    parameters_ex.UsePassThrough = !String.IsNullOrEmpty(rawQuery);
                    // Only a limit of exactly 5000 turns UseLimit off. Any other value turns it
                    // on, including 0 or a negative number. Example: limit 100 gives UseLimit true
                    // and ResultCount 100, while limit 5000 gives UseLimit false with ResultCount
                    // still 5000.
                    parameters_ex.UseLimit = limit == 5000 ? false : true;
                    parameters_ex.ResultCount = limit;
                    parameters_ex.RawQuery = rawQuery;
                    parameters_ex.RawXFilter = xFilter;
                    // ownerids is always passed through here, even when null, unlike
                    // PerformUniqueQueryEx, which switches overloads on null.
                    SearchEmailResults res = sq.Search(parameters, parameters_ex, ownerids);
                    System.Diagnostics.Trace.WriteLine(string.Concat("Search completed. Total results: ", res.Hitcount), _cat);
                    return res;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: search failed. " + ex.Message, _cat);
                throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Web.Services.Protocols.SoapException.ClientFaultCode);
            }
        }


        [WebMethod(Description = "Perform extended search query with Unique ID", EnableSession = true)]
        public global::Search.Query.SearchEmailResults PerformUniqueQueryEx(global::Search.Query.SearchOptions parameters, System.Collections.Generic.List<String> ownerids, global::Search.Query.UniqueMessage uniqueMsg)
        {
            System.Diagnostics.Trace.WriteLine("PerformUniqueQueryEx uniqueMsg:" + uniqueMsg, _cat);
            System.Diagnostics.Trace.WriteLine("Per page: " + parameters.HitsPerPage + " offset: " + parameters.HitOffset, _cat);
            try
            {
                using (BradaTro.Ada.Security.AdaCallContext context = BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    SearchQuery sq = new SearchQuery();
                    SearchOptions_ex parameters_ex = new SearchOptions_ex();
                    // A null uniqueMsg only leaves UniqueMessage unset on the extended options.
                    // The search still runs with the plain parameters.
                    if (uniqueMsg != null)
                    {
                        System.Diagnostics.Trace.WriteLine("Search for unique message: " + uniqueMsg.MessageType.ToString() + ":" + uniqueMsg.DBid.ToString() + uniqueMsg.MessageId.ToString(), _cat);
                        parameters_ex.UniqueMessage = uniqueMsg;
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Unique message is null", _cat);
                    }
                    SearchEmailResults res;
                    // A null owner list selects the overload without owners, while an empty list
                    // is still passed through as a list.
                    if (ownerids != null)
                    {
                        System.Diagnostics.Trace.WriteLine("Searching for owner ids", _cat);
                        res = sq.Search(parameters, parameters_ex, ownerids);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Searching for all owner ids since value is null", _cat);
                        res = sq.Search(parameters, parameters_ex);
                    }
                    System.Diagnostics.Trace.WriteLine(string.Concat("Search completed. Total results: ", res.Hitcount), _cat);
                    return res;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: search failed. " + ex.Message, _cat);
                throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Web.Services.Protocols.SoapException.ClientFaultCode);
            }
        }


        [WebMethod(Description = "Get archived message headers", EnableSession = true)]
        public global::Store.Dal.Elements.Email.Message GetMessage(string connectionId, int messageId, out string messageUrl, out string sourceUrl)
        {
            System.Diagnostics.Trace.WriteLine("GetMessage. Connection:" + connectionId + ", message:" + messageId, _cat);

            // Both URLs are built before any check, from the application path and the raw
            // arguments. Example: path "/app", message 42, connection "c1" gives
            // "/app/mailview.aspx?mailId=42&connectionId=c1".
            messageUrl = string.Format("{0}/mailview.aspx?mailId={1}&connectionId={2}", Context.Request.ApplicationPath, messageId, connectionId);
            sourceUrl = string.Format("{0}/source.aspx?mailId={1}&connectionId={2}", Context.Request.ApplicationPath, messageId, connectionId);

            using (BradaTro.Ada.Security.AdaCallContext context = BradaTro.Ada.Security.AdaCallContext.Enter(false))
            {
                bool found = false;
                // The connection id must equal the Guid of one configured store database. The
                // comparison is exact string equality, so case and formatting must match the
                // settings.
                foreach (BradaTro.CS.Database db in StoreSettings.Databases)
                {
                    if (db.Guid == connectionId)
                    {
                        found = true;
                        break;
                    }
                }
                // This exception is thrown outside the try block below, so it is not converted to
                // a SoapException like the other failures in this method.
                if (!found)
                {
                    throw new ArgumentException("Invalid/insisible connection guid", "value");
                }

                try
                {
                    System.Diagnostics.Trace.WriteLine("Connecting to Store", _cat);
                    // Create an instance of the object responsible for email search
                    EmailMessageRetrieval emr = global::Store.Core.EmailMessageRetrieval.CreateInstance();
                    global::Store.Dal.Elements.Email.Message msg = null;

                    using (AuditWrapper audit = new AuditWrapper(Context, null))
                    {
                        // The connection id is parsed into a Guid only after the settings check,
                        // and the message is fetched under the audit wrapper with a null sequence
                        // argument.
                        msg = emr.GetMessage(new Guid(connectionId), messageId);
                        // A missing message becomes an ArgumentException, which the catch below
                        // turns into a SoapException with the client fault code.
                        if (msg == null)
                        {
                            throw new ArgumentException("Email not found", "value");
                        }
                        System.Diagnostics.Trace.WriteLine("Done", _cat);
                    }

                    return msg;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Error: " + ex.Message, _cat);
                    throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Web.Services.Protocols.SoapException.ClientFaultCode);
                };
            }
        }

        /// <summary>
        /// Web method to return a list of folder id for a userid
        /// </summary>
        /// <param name="folderOptions"></param>
        /// <returns>an array of ids that is associated with the user</returns>
        [WebMethod(Description = "Get folder ids", EnableSession = true)]
        public String[] GetFolderIds(BradaTro.Web.UserControls.FolderOpt[] folderOptions)
        {
            List<string> folderIds = new List<string>();
            try
            {
                System.Diagnostics.Trace.WriteLine("GetFolderIds >> ", _cat);
                // This MailHelper is built with the request context, unlike the one in
                // GetFolderPathForMsg.
                BradaTro.Web.Code.MailHelper email = new BradaTro.Web.Code.MailHelper(Context);
                // Folder ids are always looked up for the calling user's GUID. The options only
                // choose paths and whether subfolders are included.
                AdaIdentity adaIdentity = AdaHelper.CurrentUser.Identity as AdaIdentity;
                foreach (BradaTro.Web.UserControls.FolderOpt folderOption in folderOptions)
                {
                    // Each option is resolved separately, and the results are appended in option
                    // order. Duplicates across overlapping options are kept.
                    string[] folderIdsArray = email.getMailboxFolderIds(adaIdentity.Guid, folderOption.strFolderPath, folderOption.boolSearchSubFolders);
                    // A null result for one path is skipped, so unknown folders add nothing
                    // instead of failing the call.
                    if (folderIdsArray != null)
                    {
                        foreach (string folderId in folderIdsArray)
                            folderIds.Add(folderId);
                    }
                }
                System.Diagnostics.Trace.WriteLine("GetFolderIds >> Successful. Total results: " + folderIds.Count, _cat);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + ex.Message, _cat);
                throw new System.Web.Services.Protocols.SoapException(ex.Message, System.Web.Services.Protocols.SoapException.ClientFaultCode);
            }

            // When no ids are found, an empty array is returned rather than null.
            return folderIds.ToArray();
        }
    }
}
