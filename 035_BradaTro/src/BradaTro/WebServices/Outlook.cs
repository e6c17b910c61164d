/*
 * Serves a mail client through SOAP web methods. It reports the connected user, the mailboxes that
 * user may open, a mailbox's folders, one full message with its body or internet headers, and
 * incremental cache updates driven by a Ticket. Every method except Connect enters an
 * AdaCallContext and an AuditWrapper, calls EmailMessageRetrieval or Updates, and copies the
 * store's data objects into this service's own transfer types. Folders and folder tags named
 * FOLDER_INBOX, FOLDER_SENT or FOLDER_DELETED have their leading path segment swapped for a fixed
 * identifier string. Each failure is traced and rethrown as a SoapException with the client fault
 * code, and DumpResult can trace each result as XML.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Services;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Security.Principal;

using BradaTro.WebServices;
using BradaTro.Ada.Security;
using BradaTro.Ada.Services;
using BradaTro.Web.Code;
using CS = BradaTro.CS;
using Store.Core;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;
using Store.Dal;
using Store.UpdatesNotification;
using BradaTro.Ada.Elements;
using BradaTro.Exceptions;
using System.Text;
using System.Configuration;
using System.Web.Services.Protocols;
using System.IO;

namespace BradaTro.WebServices
{
    /// <summary>
    /// Store Outlook Web Interface
    /// </summary>
    [WebService(Namespace = "http://services.example/bradatro", Description = "MailArchiver Outlook interface service")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class Outlook : WebService
    {
        /// <summary>
        /// Separator for the segments of folder values and tag values. Before the cleaned first
        /// segment is searched for in the raw value, its pipes are turned back into "\|", so that
        /// it matches its escaped form in the raw string.
        /// </summary>
        static char[] splitChar = new char[] { '|' };

        const String FOLDER_INBOX = "D7D8C4F3-A891-4427-9072-859138EFC4B2";
        const String FOLDER_SENT = "972165E5-FA38-475f-BF99-8B0C6ACC930B";
        const String FOLDER_DELETED = "38F87C42-7B34-4745-A531-0555B0AE69EB";

        /// <summary>
        /// Trace category for every message this service writes; DumpResult writes under this
        /// category with "_dump" appended.
        /// </summary>
        private const string _cat = "WSOutlook";
        /// <summary>
        /// 81,920 bytes, which is below the 85,000-byte size at which .NET puts arrays on the large
        /// object heap. GetMessage uses it as the initial bodyLength it passes to GetBodyStream.
        /// </summary>
        const int MAX_NON_LOH = 80 * 1024;

        /// <summary>
        /// Local configuration cache created in the constructor and read only through
        /// StoreSettings.
        /// </summary>
        CS.CSLocalCache _settings;
        /// <summary>
        /// Reads the store database settings inside its own call context. A ConfigurationException
        /// falls back to the cached copy from GetSafeStore, and any other exception is traced and
        /// rethrown.
        /// </summary>
        CS.CSDatabases StoreSettings
        {            
            get
            {
                // Entered before the read and disposed in the finally block, so the context is
                // released on the normal return, on the fallback and on the rethrow.
                AdaCallContext context = AdaCallContext.Enter(false);
                try
                {
                    return _settings.Store;
                }
                catch (BradaTro.Exceptions.ConfigurationException ex)
                {
                    Trace.WriteLine("Warning: get settings failed. Try cached. " + ex.Message, _cat);
                    return _settings.GetSafeStore();
                }
                catch (System.Exception ex)
                {
                    Trace.WriteLine("Error: get settings failed. " + ex.Message, _cat);
                    throw;
                }
                finally
                {
                    // Disposal only happens when Enter returned an object.
                    if (context!= null)
                    (context as IDisposable).Dispose();
                }
            }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public Outlook()
        {
            // Each service instance gets its own cache object.
            _settings = new CS.CSLocalCache();            
        }
        
        /// <summary>
        /// Test a connection with the Web Interface
        /// </summary>
        [WebMethod(Description = "Test connection and return current user details", EnableSession = true)]
        public User Connect()
        {
            // Stays null only if the try block throws, and in that case the method never reaches
            // the return.
            User connectUser = null;
            try
            {
                Trace.WriteLine("Connect", _cat);
                // If the current identity is not an AdaIdentity, _id is null, the next line
                // throws, and the catch turns that into a SOAP client fault.
                AdaIdentity _id = AdaHelper.CurrentUser.Identity as AdaIdentity;
                // The cast to IIdentity reads the interface's Name, which goes out alongside the
                // display name and the Guid.
                connectUser = new User(_id.DisplayName, _id.Guid, ((IIdentity)_id).Name);
                _id = null;

            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Error: Connect failed. " + ex.Message, _cat);
                // Only the exception message reaches the caller; the stack and type are reported
                // only through the trace line above.
                throw new SoapException(ex.Message, SoapException.ClientFaultCode);
            }

            // Runs after the try, but DumpResult catches its own serialization errors.
            DumpResult(connectUser, "Connect()");

            return connectUser;
        }

        /// <summary>
        /// Return the list of folders
        /// </summary>
        /// <param name="userId">The mailbox user id</param>
        [WebMethod(Description = "Get a list of folders for the given user", EnableSession = true)]
        public Folder[] GetFoldersList(String userId)
        {
            try
            {
                Trace.WriteLine("GetFoldersList", _cat);
                                
                // Supplies cleanArrayFromEscapeCharacters, which is used to split each folder
                // value.
                MailHelper helper = new MailHelper();

                using (AdaCallContext context = AdaCallContext.Enter(false))
                {
                    // The retrieval object is created inside the call context, and the audit
                    // wrapper then surrounds the work. Both using blocks unwind on return or
                    // exception, the wrapper first and the context second.
                    EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();
                    using (AuditWrapper auditWrapper = new AuditWrapper(this.Context, null))
                    {
                        String[] strArray;
                        List<global::Store.Dal.Elements.Folder> fL = new List<global::Store.Dal.Elements.Folder>();
                        // The store's folders for userId are copied into a list so that they can
                        // be walked by index.
                        fL.AddRange(retrieval.ListAllFolders(userId));
                        List<Folder> folderList = new List<Folder>();
                        for (int i = 0; i < fL.Count; i++)
                        {
                            // strArray[0] is the cleaned first segment of the folder path. For an
                            // inbox valued "Posteingang|Projekte", it is "Posteingang".
                            strArray = helper.cleanArrayFromEscapeCharacters(fL[i].FolderValue.Split(splitChar), '|');

                            // Only the four names below produce output, so a folder with any other
                            // FolderName is left out of the result.
                            switch (fL[i].FolderName)
                            {
                                case "FOLDER_INBOX":
                                    // The result keeps the stored FolderValue but puts
                                    // FOLDER_INBOX's identifier where the first segment was, so
                                    // "Posteingang|Projekte" becomes that identifier followed by
                                    // "|Projekte". String.Replace changes every occurrence of the
                                    // segment text, not only the leading one.
                                    folderList.Add(new Folder(
                                        fL[i].FolderId, 
                                        fL[i].FolderValue.Replace(strArray[0].Replace("|", "\\|"), FOLDER_INBOX)));
                                    break;
                                case "FOLDER_DELETED":
                                    folderList.Add(new Folder(
                                        fL[i].FolderId,
                                        fL[i].FolderValue.Replace(strArray[0].Replace("|", "\\|"), FOLDER_DELETED)));
                                    break;

                                case "FOLDER_SENT":
                                    folderList.Add(new Folder(
                                        fL[i].FolderId,
                                        fL[i].FolderValue.Replace(strArray[0].Replace("|", "\\|"), FOLDER_SENT)));
                                     break;

                                // Ordinary folders pass their stored value through unchanged.
                                case "FOLDER":
                                    folderList.Add(new Folder(fL[i].FolderId, fL[i].FolderValue));
                                    break;
                            }
                        }

                        // The count covers only the folders that matched one of the four cases.
                        Trace.WriteLine("GetFoldersList, folders: " + folderList.Count, _cat);

                        DumpResult(folderList.ToArray(), "GetFoldersList()");

                        return folderList.ToArray();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Error: GetFoldersList failed. " + ex.Message, _cat);
                throw new SoapException(ex.Message, SoapException.ClientFaultCode);
            }
        }


        /// <summary>
        /// Get the allowed mailboxes from the current user details, this is determined
        /// by the users rights/permissions
        /// </summary>
        [WebMethod(Description = "Get a list of mailboxes for all users to whom the current user has access", EnableSession = true)]
        public User[] GetAllowedMailBoxes()
        {
            Trace.WriteLine("GetAllowedMailBoxes", _cat);

            // Filled only on success; any failure ends in a SoapException, so a partial list is
            // never returned.
            List<User> userList = new List<User>();
            try
            {
                using (AdaCallContext context = AdaCallContext.Enter(false))
                {
                    AdaIdentity[] subordinates = null;
                    // Users without full access see themselves plus any subordinates that the
                    // thread's AdaPrincipal reports.
                    if (!AdaHelper.IsFullAccess)
                    {
                        // If Thread.CurrentPrincipal is not an AdaPrincipal, this throws and the
                        // caller gets a SOAP fault.
                        subordinates = ((Thread.CurrentPrincipal as AdaPrincipal).GetSubordinates());
                        if (subordinates == null || subordinates.Length == 0)
                        {
                            // With no subordinates, the list holds only the current user's
                            // identity.
                            subordinates = new AdaIdentity[1] { System.Web.HttpContext.Current.User.Identity as AdaIdentity };
                        }
                        else
                        {
                            // The current user goes first, followed by the subordinates. Three
                            // subordinates give a four-element array with self at index 0, though
                            // the sort below decides the final order.
                            AdaIdentity[] temp = new AdaIdentity[subordinates.Length + 1];
                            temp[0] = System.Web.HttpContext.Current.User.Identity as AdaIdentity;
                            subordinates.CopyTo(temp, 1);
                            subordinates = temp;
                        }
                    }
                    else
                    {                        
                        // Full access starts from every account AdaInformation knows and then adds
                        // archived users that match none of them.
                        AdaInformation ada = new AdaInformation();
                        List<AdaIdentity> identityL = new List<AdaIdentity>(ada.GetAccounts());
                        EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();
                        using (AuditWrapper auditWrapper = new AuditWrapper(this.Context, null))
                        {
                            // Every user the archive store holds; null is passed as the argument.
                            Array usersArray = retrieval.GetAllUsers(null);
                            // Reset for each archived user before the inner search.
                            bool existed = false;
                            global::Store.Dal.Elements.User user;

                            for (int i = 0; i < usersArray.Length; i++)
                            {
                                existed = false;
                                user = (global::Store.Dal.Elements.User)usersArray.GetValue(i);
                                // A linear, case-insensitive string match between the account Guid
                                // and the archived UserUniqueId, which costs archived users times
                                // accounts comparisons.
                                for (int j = 0; j < identityL.Count; j++) 
                                {
                                    if (identityL[j].Guid.Equals(user.UserUniqueId, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        existed = true;
                                        break;
                                    }
                                }
                                if (!existed)
                                {
                                    // An archived user with no matching account is added as a new
                                    // identity built from "Deleted", the archived display name in
                                    // square brackets (for example "[Ann Lee]"), that user's
                                    // unique id and an empty string.
                                    identityL.Insert(0, new AdaIdentity("Deleted", "[" + user.DisplayName + "]", user.UserUniqueId, ""));
                                }
                            }

                            // Copied into an array so that Array.Sort can run on both branches'
                            // results in the same way.
                            subordinates = new AdaIdentity[identityL.Count];
                            identityL.CopyTo(subordinates,0);
                         
                        }
                        
                    }
                    
                    // Both branches are ordered by UsersComparer, so where entries were inserted
                    // above does not fix the order of the output.
                    Array.Sort(subordinates, new UsersComparer());

                    User usr = null;
                    for (int i = 0; i < subordinates.Length; i++)
                    {
                        // Each identity becomes a User from its display name, its Guid and the
                        // IIdentity Name, matching the shape Connect returns.
                        usr = new User(subordinates[i].DisplayName, subordinates[i].Guid, ((IIdentity)subordinates[i]).Name);
                        userList.Add(usr);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: GetAllowedMailBoxes failed. " + ex.Message, _cat);
                throw new SoapException(ex.Message, SoapException.ClientFaultCode);
            }

            // Traced after the try block, so it is written only when the list was built.
            Trace.WriteLine("GetAllowedMailBoxes, users total:" + userList.Count, _cat);

            DumpResult(userList.ToArray(), "GetAllowedMailBoxes()");

            return userList.ToArray();
        }

        /// <summary>
        /// Get the InternetHeaders of a message
        /// </summary>
        /// <param name="connectionId">The database connection id</param>
        /// <param name="messageId">The message id</param>
        [WebMethod(Description = "Get internet headers for the given message", EnableSession = true)]
        public String GetInternetHeaders(String connectionId, Int32 messageId)
        {
            try
            {
                Trace.WriteLine("GetInternetHeaders", _cat);
                
                using (AdaCallContext context = AdaCallContext.Enter(false))
                {
                    EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();
                    using (AuditWrapper auditWrapper = new AuditWrapper(this.Context, null))
                    {
                        // new Guid throws for a null or badly formed connectionId. That exception,
                        // like any error from the store, comes back as a SOAP client fault.
                        string result = retrieval.GetInternetHeaders(new Guid(connectionId), messageId);

                        Trace.WriteLine("GetInternetHeaders. Successful ", _cat);

                        DumpResult(result, "GetInternetHeaders()");

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: GetInternetHeaders failed. " + ex.Message, _cat);
                throw new SoapException(ex.Message, SoapException.ClientFaultCode);   
            }
        }

        
        /// <summary>
        /// Get a detailed Message
        /// </summary>
        /// <param name="connectionId">The database connection id</param>
        /// <param name="messageId">Id of the message</param>
        [WebMethod(Description = "Get Detailed Message, including body", EnableSession = true)]
        public DetailedMessage GetMessage(String connectionId, Int32 messageId)
        {
            try
            {
                Trace.WriteLine("GetMessage", _cat);
                using (AdaCallContext context = AdaCallContext.Enter(false))
                {
                    EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();
                    using (AuditWrapper auditWrapper = new AuditWrapper(this.Context, null))
                    {
                        // A one-element id array lets the bulk detail call fetch this single
                        // message.
                        int[] idArray = new int[1];
                        idArray[0] = messageId;
                        // The rest of the method reads only details[0]; an empty array would make
                        // that indexing throw and produce a SOAP fault.
                        global::Store.Dal.Elements.Email.DetailedMessage[] details = retrieval.GetBulkDetailedMessages(new Guid(connectionId), idArray);

                        // Copies the header fields one by one into the service's own
                        // DetailedMessage type.
                        DetailedMessage result = new DetailedMessage(
                                details[0].MessageId, details[0].ThreadIndex, details[0].ReceivedDate,
                                details[0].ArchivedDate, details[0].SentDate, details[0].Subject, details[0].ThreadTopic,
                                details[0].InetMessageId, details[0].Size, details[0].Priority, details[0].Encrypted, details[0].Signed, details[0].TimeStamp);

                        Trace.WriteLine("Getting Address Collection", _cat);
                        if (details[0].AddressCollection != null)
                        {
                            result.AddressCollection = new Address[details[0].AddressCollection.Length];                        
                            for (int i = 0; i < details[0].AddressCollection.Length; i++)
                            {
                                // The store's numeric address type is cast straight to
                                // AddressType, so the two enums must keep the same underlying
                                // values.
                                result.AddressCollection[i] = new Address(details[0].AddressCollection[i].DisplayName, details[0].AddressCollection[i].Email, (AddressType)details[0].AddressCollection[i].Type);
                            }
                        }

                        Trace.WriteLine("Getting Attachement Collection", _cat);
                        if (details[0].AttachmentCollection != null)
                        {
                            result.AttachmentCollection = new Attachment[details[0].AttachmentCollection.Length];
                            for (int i = 0; i < details[0].AttachmentCollection.Length; i++)
                            {
                                // Only attachment metadata is returned: name, id, size, content id
                                // and content location, with no file content.
                                result.AttachmentCollection[i] = new Attachment(details[0].AttachmentCollection[i].FileName, details[0].AttachmentCollection[i].AttachmentId, details[0].AttachmentCollection[i].Size, details[0].AttachmentCollection[i].ContentId, details[0].AttachmentCollection[i].ContentLocation);
                            }
                        }

                        //Faster to get the Body like this because of large objects when dealing with attachments 
                        global::Store.Dal.Elements.Email.Body body = null;
                        // Passed by ref, so GetBodyStream can write back a value. The loop stops
                        // when the byte count equals this value, so whatever the call returns here
                        // decides when reading ends.
                        int bodyLength = MAX_NON_LOH;
                        //If the bodyLength of the body is greater than 80k then have to read it in chunks
                        List<byte> list = new List<byte>();
                        // Serves as the read offset for the next chunk and equals list.Count after
                        // each pass.
                        int bytesRead = 0;
                        // Keep their defaults only until the first pass, which always runs and
                        // overwrites them from the first chunk's body.
                        BodyType type = BodyType.Empty;
                        String charset = null;                        

                        Trace.WriteLine("Getting Body", _cat);

                        //Get the message body in chunks until all the bytes have been read
                        do
                        {
                            // Each call asks for the bytes starting at the current offset, and the
                            // chunks are appended in the order they arrive.
                            byte[] bytes = retrieval.GetBodyStream(new Guid(connectionId), messageId, bytesRead, ref bodyLength, out body);

                            // Type and charset are taken from the first chunk only; later chunks
                            // just add bytes.
                            if (bytesRead == 0)
                            {
                                type = (BodyType)body.Type;
                                charset = body.Charset;
                            }

                            //Add all the bytes to the list
                            if (bytes != null && bytes.Length > 0) 
                                list.AddRange(bytes);
                            
                            //Update how many bytes have been read
                            bytesRead = list.Count;

                        } while (list.Count > 0 && bytesRead != bodyLength); 

                        // Assembled after the loop stops, either when the byte count reaches
                        // bodyLength or after a first pass that returned nothing. If each call
                        // returned up to 81,920 bytes of a 200,000-byte body, passes at offsets 0,
                        // 81,920 and 163,840 would collect 81,920, 81,920 and 36,160 bytes.
                        result.Body = new Body(charset, list.ToArray(), type); 

                        Trace.WriteLine("Getting Tags", _cat);
                        global::Store.Dal.Elements.Email.TagOwner tag = null;
                        if (details[0].TagCollection != null)
                        {
                            result.TagCollection = new Tag[details[0].TagCollection.Length];
                            for (int i = 0; i < details[0].TagCollection.Length; i++)
                            {
                                tag = details[0].TagCollection[i];
                                // Tag values are copied as stored here, without the folder
                                // identifier swap that GetMessages applies; the TagType cast
                                // relies on matching enum values.
                                result.TagCollection[i] = new Tag((TagType)tag.TagDetails.Type, tag.TagDetails.Name, tag.TagDetails.Value);
                            }
                        }
                        DumpResult(result, "GetMessage()");

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: GetMessage failed. " + ex.Message, _cat);
                throw new SoapException(ex.Message, SoapException.ClientFaultCode);
            }
        }


        /// <summary>
        /// Get the cache updates
        /// </summary>
        /// <param name="ticket">The ticket</param>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <param name="maxCount">The total number of messages to download</param>
        [WebMethod(Description = "Get cache updates", EnableSession = true)]
        public ResultSet GetMessages(Ticket ticket, DateTime startDate, DateTime endDate, Int32 maxCount)
        {
            // Each array on the result is set only when the store returned items of that kind, and
            // otherwise stays at its default.
            ResultSet result = new ResultSet();

            // Carries ticket.TimeStamp as Number and ticket.CeilingTimeStamp as LocalTimestamp
            // into the cookie-based retrieval. The same object supplies the new ticket's values
            // afterwards.
            global::Store.Core.Cookie adapterCookie = new global::Store.Core.Cookie();

            List<SimpleMessage> newMessageList = new List<SimpleMessage>();
            List<DeletedMessage> deleteList = new List<DeletedMessage>();
            List<TagUpdate> tagUpdateList = new List<TagUpdate>();

            // The highest timestamp seen so far. It only moves in timestamp mode, and it starts
            // from the ticket's own TimeStamp.
            long counter = ticket.TimeStamp;

            MailHelper helper = new MailHelper();

            try
            {
                Trace.WriteLine(String.Format("GetMessages: startDate {0}, endDate {1}, userId {2}, databaseId {3}, timeStamp {4}, ceilingTimeStamp {5}",
                startDate, endDate, ticket.UserId, ticket.DatabaseId, ticket.TimeStamp, ticket.CeilingTimeStamp), _cat);

                adapterCookie.Number = ticket.TimeStamp;
                adapterCookie.LocalTimestamp = ticket.CeilingTimeStamp;
                counter = ticket.TimeStamp;

                using (AdaCallContext context = AdaCallContext.Enter(false))
                {
                    EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();
                    using (AuditWrapper auditWrapper = new AuditWrapper(this.Context, null))
                    {
                        global::Store.Dal.Elements.Email.ResultSet results = null;

                        // long.MinValue marks an unset timestamp. A ticket with a TimeStamp but no
                        // ceiling uses the timestamp overload, and its next TimeStamp is derived
                        // from the items returned. Every other ticket goes through the cookie
                        // overload, which can update adapterCookie through ref.
                        if (ticket.TimeStamp != long.MinValue && ticket.CeilingTimeStamp == long.MinValue)
                        {
                            results = retrieval.GetBulkDetailedMessages(ticket.DatabaseId, ticket.UserId, ticket.TimeStamp, startDate, endDate, maxCount);
                        }
                        else
                        {
                            results = retrieval.GetBulkDetailedMessages(ticket.DatabaseId, ticket.UserId, ref adapterCookie, startDate, endDate, maxCount);
                        }

                        string[] strArray = null;
                        Tag tag = null;


                        // results may be null or carry no new messages, and then NewMessages on
                        // the result is not set.
                        if (results != null && results.NewMessages != null && results.NewMessages.Length > 0)
                        {
                            SimpleMessage message = null;

                            List<Tag> tagList = null;
                            string tagValue = string.Empty;

                            for (int i = 0; i < results.NewMessages.Length; i++)
                            {
                                message = new SimpleMessage();

                                message.ArchivedDate = results.NewMessages[i].ArchivedDate;
                                // The store's SimpleMessage fields (HasAttachments, Sender,
                                // SenderName, Recipients) are reached through a cast, so each
                                // element of NewMessages must be of that type or the cast throws.
                                message.HasAttachments = ((global::Store.Dal.Elements.Email.SimpleMessage)results.NewMessages[i]).HasAttachments;
                                message.MessageId = results.NewMessages[i].MessageId;
                                message.Priority = results.NewMessages[i].Priority;
                                message.ReceivedDate = results.NewMessages[i].ReceivedDate;
                                message.SentDate = results.NewMessages[i].SentDate;
                                message.Size = results.NewMessages[i].Size;
                                message.Subject = results.NewMessages[i].Subject;
                                message.ThreadIndex = results.NewMessages[i].ThreadIndex;
                                message.ThreadTopic = results.NewMessages[i].ThreadTopic;
                                message.TimeStamp = results.NewMessages[i].TimeStamp;
                                message.Sender = ((global::Store.Dal.Elements.Email.SimpleMessage)results.NewMessages[i]).Sender;
                                message.SenderName = ((global::Store.Dal.Elements.Email.SimpleMessage)results.NewMessages[i]).SenderName;
                                message.Recipients = ((global::Store.Dal.Elements.Email.SimpleMessage)results.NewMessages[i]).Recipients;

                                if (results.NewMessages[i].TagCollection != null && results.NewMessages[i].TagCollection.Length > 0)
                                {
                                    // Sized to the tag count; a message without tags keeps its
                                    // TagCollection unset.
                                    tagList = new List<Tag>(results.NewMessages[i].TagCollection.Length);
                                    for (int j = 0; j < results.NewMessages[i].TagCollection.Length; j++)
                                    {
                                        // Uses the same first-segment rewrite as GetFoldersList,
                                        // chosen here by tag name. Each tag keeps its FolderId.
                                        strArray = helper.cleanArrayFromEscapeCharacters(results.NewMessages[i].TagCollection[j].TagDetails.Value.Split(splitChar), '|');                                        
                                        switch (results.NewMessages[i].TagCollection[j].TagDetails.Name)
                                        {
                                            case "FOLDER_INBOX":
                                                tagValue = results.NewMessages[i].TagCollection[j].TagDetails.Value.Replace(strArray[0].Replace("|", "\\|"), FOLDER_INBOX);
                                                break;
                                            case "FOLDER_DELETED":
                                                tagValue = results.NewMessages[i].TagCollection[j].TagDetails.Value.Replace(strArray[0].Replace("|", "\\|"), FOLDER_DELETED);
                                                break;
                                            case "FOLDER_SENT":
                                                tagValue = results.NewMessages[i].TagCollection[j].TagDetails.Value.Replace(strArray[0].Replace("|", "\\|"), FOLDER_SENT);
                                                break;
                                            default:
                                                // Tags other than the three folder names keep their
                                                // stored value.
                                                tagValue = results.NewMessages[i].TagCollection[j].TagDetails.Value;
                                                break;
                                        }

                                        tag = new Tag((TagType)results.NewMessages[i].TagCollection[j].TagDetails.Type,
                                            results.NewMessages[i].TagCollection[j].TagDetails.Name, tagValue, results.NewMessages[i].TagCollection[j].FolderId);

                                        tagList.Add(tag);
                                    }

                                    message.TagCollection = tagList.ToArray() as Tag[];
                                }

                                // In timestamp mode only, the counter rises to the newest message
                                // timestamp.
                                if (ticket.TimeStamp != long.MinValue && ticket.CeilingTimeStamp == long.MinValue && counter < message.TimeStamp)
                                    counter = message.TimeStamp;

                                newMessageList.Add(message);
                            }

                            result.NewMessages = newMessageList.ToArray() as SimpleMessage[];
                        }

                        // Flattened to one TagUpdate for each tag of each update, and each entry
                        // repeats the update's message id and timestamp. Two updates with 3 and 1
                        // tags give 4 entries.
                        if (results != null && results.TagUpdates != null && results.TagUpdates.Length > 0)
                        {
                            TagUpdate tagUpdate = null;

                            for (int i = 0; i < results.TagUpdates.Length; i++)
                            {
                                for (int j = 0; j < results.TagUpdates[i].Tags.Length; j++)
                                {
                                    tagUpdate = new TagUpdate();

                                    tagUpdate.MessageId = results.TagUpdates[i].MessageId;
                                    tagUpdate.TimeStamp = results.TagUpdates[i].TimeStamp;
                                    tagUpdate.TagName = results.TagUpdates[i].Tags[j].TagDetails.Name;
                                    tagUpdate.TagType = (TagType)results.TagUpdates[i].Tags[j].TagDetails.Type;
                                    tagUpdate.FolderId = results.TagUpdates[i].Tags[j].FolderId;

                                    // Tag values in updates get the same folder identifier swap as
                                    // tags on new messages, so both paths report a folder with the
                                    // same text.
                                    strArray = helper.cleanArrayFromEscapeCharacters(results.TagUpdates[i].Tags[j].TagDetails.Value.Split(splitChar), '|');
                                    switch (results.TagUpdates[i].Tags[j].TagDetails.Name)
                                    {
                                        case "FOLDER_INBOX":
                                            tagUpdate.TagValue = results.TagUpdates[i].Tags[j].TagDetails.Value.Replace(strArray[0].Replace("|","\\|"), FOLDER_INBOX);
                                            break;
                                        case "FOLDER_DELETED":
                                            tagUpdate.TagValue = results.TagUpdates[i].Tags[j].TagDetails.Value.Replace(strArray[0].Replace("|", "\\|"), FOLDER_DELETED);
                                            break;
                                        case "FOLDER_SENT":
                                            tagUpdate.TagValue = results.TagUpdates[i].Tags[j].TagDetails.Value.Replace(strArray[0].Replace("|", "\\|"), FOLDER_SENT);
                                            break;
                                        default:
                                            tagUpdate.TagValue = results.TagUpdates[i].Tags[j].TagDetails.Value;
                                            break;
                                    } 

                                    // Tag update timestamps also advance the counter in timestamp
                                    // mode.
                                    if (ticket.TimeStamp != long.MinValue && ticket.CeilingTimeStamp == long.MinValue && counter < tagUpdate.TimeStamp)
                                        counter = tagUpdate.TimeStamp;

                                    tagUpdateList.Add(tagUpdate);
                                }
                            }

                            result.TagUpdates = tagUpdateList.ToArray() as TagUpdate[];
                        }

                        if (results != null && results.DeletedMessages != null && results.DeletedMessages.Length > 0)
                        {
                            DeletedMessage delete = null;
                            for (int i = 0; i < results.DeletedMessages.Length; i++)
                            {
                                delete = new DeletedMessage();
                                
                                delete.MessageId = results.DeletedMessages[i].MessageId;
                                delete.TimeStamp = results.DeletedMessages[i].TimeStamp;

                                if (ticket.TimeStamp != long.MinValue && ticket.CeilingTimeStamp == long.MinValue && counter < delete.TimeStamp)
                                    counter = results.DeletedMessages[i].TimeStamp;

                                deleteList.Add(delete);
                            }

                            result.DeletedMessages = deleteList.ToArray() as DeletedMessage[];
                        }

                        // A new ticket is returned instead of the caller's, with the database and
                        // user copied across.
                        Ticket tck = new Ticket();
                        
                        // Example: a ticket with TimeStamp 100 and no ceiling that gets a message
                        // at 120 and a tag update at 150 leaves with TimeStamp 150. If nothing is
                        // returned, it stays at 100.
                        if (ticket.TimeStamp != long.MinValue && ticket.CeilingTimeStamp == long.MinValue)
                        {
                            tck.TimeStamp = counter;
                        }
                        else
                        {
                            // Cookie mode hands back whatever Number the retrieval left in the
                            // cookie.
                            tck.TimeStamp = adapterCookie.Number;
                        }

                        // Always copied from the cookie. In timestamp mode the cookie is never
                        // passed to the store, so this is the caller's CeilingTimeStamp,
                        // long.MinValue.
                        tck.CeilingTimeStamp = adapterCookie.LocalTimestamp;
                        tck.DatabaseId = ticket.DatabaseId;
                        tck.UserId = ticket.UserId;

                        result.Ticket = tck;

                        // The counts come from the local lists, which are empty when a kind was
                        // absent, even though the matching result array was left unset.
                        Trace.WriteLine(String.Format("GetMessages. Successful, New messages {0}, Tag updates {1}, Deleted Messages {2}, TimeStamp {3}, CeilingTimeStamp {4} ", newMessageList.Count, tagUpdateList.Count, deleteList.Count, result.Ticket.TimeStamp, result.Ticket.CeilingTimeStamp), _cat);

                        DumpResult(result, "GetMessages()");

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: GetMessages failed. " + ex.Message, _cat);
                throw new SoapException(ex.Message, SoapException.ClientFaultCode);
            }
        }


        /// <summary>
        /// Builds one Ticket per database from Updates.GetUserTimestamps, carrying that database's
        /// timestamp for the given user. CeilingTimeStamp is not set here, which gives the ticket
        /// shape that GetMessages handles in timestamp mode.
        /// </summary>
        [WebMethod(Description = "Used to return the latest timestamp for each database for the given user", EnableSession = true)]
        public Ticket[] GetLatestTickets(String userId)
        {
            List<Ticket> ticketArrayList = new List<Ticket>();

            Ticket ticket = null;
            try
            {
                Trace.WriteLine("GetLatestTickets", _cat);

                using (AdaCallContext context = AdaCallContext.Enter(false))
                {
                    // Created inside the call context, like the retrieval objects in the other
                    // methods.
                    Updates _updates = Updates.CreateInstance();
                    using (AuditWrapper auditWrapper = new AuditWrapper(this.Context, null))
                    {
                        TimestampCollection timestampCollection = _updates.GetUserTimestamps(userId);
                        for (int i = 0; i < timestampCollection.Collection.Count; i++)
                        {
                            ticket = new Ticket();
                            ticket.DatabaseId = timestampCollection.Collection[i].DatabaseId;
                            ticket.UserId = userId;
                            // The stored timestamp becomes the starting point for the next
                            // GetMessages request on that database.
                            ticket.TimeStamp = timestampCollection.Collection[i].Timestamp;

                            ticketArrayList.Add(ticket);
                        }

                        Trace.WriteLine("GetLatestTickets, tickets: " + ticketArrayList.Count, _cat);

                        DumpResult(ticketArrayList.ToArray(), "GetLatestTickets()");

                        return ticketArrayList.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: GetLatestTickets failed. " + ex.Message, _cat);
                throw new SoapException(ex.Message, SoapException.ClientFaultCode);
            }
        }


        /// <summary>
        /// Traces the method name and then the result as XML under "WSOutlook_dump", but only when
        /// the OutlookWSDumpEnabled app setting equals "true", ignoring case. With the setting
        /// absent or any other value, it does nothing.
        /// </summary>
        private void DumpResult(Object resultObj, string strFunctionName)
        {
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["OutlookWSDumpEnabled"])
                && string.Equals(ConfigurationManager.AppSettings["OutlookWSDumpEnabled"], "true", StringComparison.InvariantCultureIgnoreCase))
            {

                Trace.WriteLine("INFO: " + strFunctionName, _cat + "_dump");

                // A null result is reported as text, because XmlSerializer needs the object's
                // runtime type.
                if (resultObj == null)
                {
                    Trace.WriteLine("INFO: result is null", _cat + "_dump");
                    return;
                }

                StringWriter textWriter = null;
                XmlSerializer xmlSerializer = null;
                string strSerializedResultObj = "";
                textWriter = new StringWriter(new StringBuilder());
                strSerializedResultObj = "";
                try
                {
                    // Built from the runtime type, so arrays and derived objects serialize as what
                    // they are. A failure while building or serializing is traced as "ERROR: "
                    // plus the message, and nothing is rethrown to the web method.
                    xmlSerializer = new XmlSerializer(resultObj.GetType());
                    xmlSerializer.Serialize(textWriter, resultObj);
                    // The schema namespace declarations and the XML declaration are removed,
                    // leaving only the element tree in the trace. StringWriter reports UTF-16,
                    // which is why the declaration names utf-16.
                    strSerializedResultObj = textWriter.ToString().Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "");                     
                    strSerializedResultObj = strSerializedResultObj.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "");
                    strSerializedResultObj = strSerializedResultObj.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "").Trim();
                }
                catch (Exception ex)
                {
                    strSerializedResultObj = "ERROR: " + ex.Message;
                }
                // Written whether serialization succeeded or produced the error text.
                Trace.WriteLine(strSerializedResultObj, _cat + "_dump");
            }
        }        
    }     
}
