/*
 * Defines eleven [Serializable] classes that carry mail messages and related data, and they do
 * nothing beyond storing what they are given. Each class keeps private fields behind plain get/set
 * properties that neither validate nor copy. Each class also offers a parameterless constructor
 * plus one or more constructors that fill fields by position. The classes nest: DetailedMessage
 * holds a Body and arrays of Address, Attachment and Tag. SimpleMessage is a flatter shape with
 * sender and recipients as strings and its own Tag array. ResultSet bundles SimpleMessage,
 * TagUpdate and DeletedMessage arrays with one Ticket, and instances share no state.
 */
using System;
namespace BradaTro.WebServices
{
    #region Tag
    /// <summary>
    /// A named tag holding a TagType and a string value, optionally tied to a folder through
    /// FolderId; DetailedMessage and SimpleMessage hold these in their TagCollection arrays.
    /// </summary>
    [Serializable]
    public class Tag
    {
        /// <summary>
        /// An enum field, so the parameterless constructor leaves it at the enum's zero value
        /// rather than null.
        /// </summary>
        private TagType type;
        private string name;
        private string value;
        /// <summary>
        /// Only the four-argument constructor or the FolderId setter assigns this; the other two
        /// constructors leave it null.
        /// </summary>
        private string folderId;

        // the default constructor is need for the serialization
        public Tag()
        {

        }

        /// <summary>
        /// Leaves folderId null, so a Tag built here reports a null FolderId until the setter is
        /// called.
        /// </summary>
        public Tag(TagType type, string name, string value)
        {
            this.type = type;
            this.name = name;
            this.value = value;
        }

        /// <summary>
        /// All three trailing parameters are strings, so passing name, value and folderId in the
        /// wrong order compiles and stores each under another's name.
        /// </summary>
        public Tag(TagType type, string name, string value, string folderId)
        {
            this.type = type;
            this.name = name;
            this.value = value;
            this.folderId = folderId;
        }

        public TagType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                // The field is named value, which the setter's implicit parameter hides, so this.
                // is required; writing value = value would assign the parameter to itself and
                // leave the field unchanged.
                this.value = value;
            }
        }

        public string FolderId
        {
            get
            {
                return folderId;
            }
            set
            {
                folderId = value;
            }
        }
    }
    #endregion

    #region User
    /// <summary>
    /// Stores three strings for a user exactly as passed; the parameterless constructor leaves all
    /// three null.
    /// </summary>
    [Serializable]
    public class User
    {
        private string displayName;
        private string userId;
        private string name;

        // the default constructor is need for the serialization
        public User()
        {

        }

        /// <summary>
        /// All three parameters are strings, so swapping displayName, userId or name compiles and
        /// silently stores them under the wrong properties.
        /// </summary>
        public User(string displayName, string userId, string name)
        {
            this.displayName = displayName;
            this.userId = userId;
            this.name = name;
        }

        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }

        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
    }
    #endregion

    #region DetailedMessage
    /// <summary>
    /// The full form of a message: header fields, a Body, and arrays of addresses, attachments and
    /// tags.
    /// </summary>
    [Serializable]
    public class DetailedMessage
    {
        /// <summary>
        /// Nullable, unlike the sent and received dates, so it can be absent; the two plain
        /// DateTime fields hold DateTime.MinValue when left unset.
        /// </summary>
        private DateTime? archivedDate;
        private DateTime receivedDate;
        private DateTime sentDate;
        private string subject;
        private string inetMessageId;
        private string threadIndex;
        private string threadTopic;
        private int size;
        private int messageId;
        private int priority;
        private long timeStamp;
        private bool encrypted;
        private bool signed;
        /// <summary>
        /// Neither constructor sets this or the three arrays below, so they stay at their defaults
        /// (the enum's zero value, null arrays) until assigned through the properties.
        /// </summary>
        private MessageDirection direction;
        private Address[] addressCollection;
        private Attachment[] attachmentCollection;
        private Body body;
        private Tag[] tagCollection;

        // the default constructor is need for the serialization
        public DetailedMessage()
        {

        }

        /// <summary>
        /// Parameter order differs from field order, and subject, threadTopic and inetMessageId are
        /// adjacent strings while size and priority are adjacent ints. A misordered call therefore
        /// still compiles. For example, passing 2048 then 3 stores Size 2048 and Priority 3, while
        /// swapping them would store Size 3 and Priority 2048 with no error.
        /// </summary>
        public DetailedMessage(int messageId,
                     string threadIndex,
                     DateTime receivedDate,
                     DateTime? archivedDate,
                     DateTime sentDate,
                     string subject,
                     string threadTopic,
                     string inetMessageId,
                     int size,
                     int priority,
                     bool encrypted,
                     bool signed,
                     long timeStamp,
                     Body body)
        {
            this.messageId = messageId;
            this.threadIndex = threadIndex;
            this.receivedDate = receivedDate;
            this.archivedDate = archivedDate;
            this.sentDate = sentDate;
            this.subject = subject;
            this.inetMessageId = inetMessageId;
            this.size = size;
            this.priority = priority;
            this.encrypted = encrypted;
            this.signed = signed;
            this.timeStamp = timeStamp;
            this.threadTopic = threadTopic;
            this.body = body;
        }

        /// <summary>
        /// Same as the other constructor without the body argument, so Body stays null here;
        /// content must be attached afterwards through the Body property.
        /// </summary>
        public DetailedMessage(int messageId,
                     string threadIndex,
                     DateTime receivedDate,
                     DateTime? archivedDate,
                     DateTime sentDate,
                     string subject,
                     string threadTopic,
                     string inetMessageId,
                     int size,
                     int priority,
                     bool encrypted,
                     bool signed,
                     long timeStamp)
        {
            this.messageId = messageId;
            this.threadIndex = threadIndex;
            this.receivedDate = receivedDate;
            this.archivedDate = archivedDate;
            this.sentDate = sentDate;
            this.subject = subject;
            this.inetMessageId = inetMessageId;
            this.size = size;
            this.priority = priority;
            this.encrypted = encrypted;
            this.signed = signed;
            this.timeStamp = timeStamp;
            this.threadTopic = threadTopic;
        }

        /// <summary>
        /// Returns and stores the array reference itself, so edits to the returned array's elements
        /// are seen by this object too; the other array properties behave the same way.
        /// </summary>
        public Attachment[] AttachmentCollection
        {
            get
            {
                return attachmentCollection;
            }
            set
            {
                attachmentCollection = value;
            }
        }

        public Address[] AddressCollection
        {
            get
            {
                return addressCollection;
            }
            set
            {
                addressCollection = value;
            }
        }

        public Tag[] TagCollection
        {
            get
            {
                return tagCollection;
            }
            set
            {
                tagCollection = value;
            }
        }

        /// <summary>
        /// Never set by either constructor; reads the enum's zero value unless assigned.
        /// </summary>
        public MessageDirection Direction
        {
            get
            {
                return direction;
            }
            set
            {
                direction = value;
            }
        }

        public bool Signed
        {
            get
            {
                return signed;
            }
            set
            {
                signed = value;
            }
        }

        public bool Encrypted
        {
            get
            {
                return encrypted;
            }
            set
            {
                encrypted = value;
            }
        }

        /// <summary>
        /// A long also carried by SimpleMessage, DeletedMessage, TagUpdate and Ticket; this class
        /// only stores it and compares it with nothing.
        /// </summary>
        public long TimeStamp
        {
            get
            {
                return timeStamp;
            }
            set
            {
                timeStamp = value;
            }
        }


        public int Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        public int MessageId
        {
            get 
            {
                return messageId;
            }
            set
            {
                messageId = value;
            }
        }

        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        public string ThreadTopic
        {
            get
            {
                return threadTopic;
            }
            set
            {
                threadTopic = value;
            }
        }

        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                subject = value;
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

        public string InetMessageId
        {
            get
            {
                return inetMessageId;
            }
            set
            {
                inetMessageId = value;
            }
        }

        public DateTime SentDate
        {
            get
            {
                return sentDate;
            }
            set
            {
                sentDate = value;
            }
        }
     

        public DateTime ReceivedDate
        {
            get
            {
                return receivedDate;
            }
            set
            {
                receivedDate = value;
            }
        }
        /// <summary>
        /// The constructors pass archivedDate through unchanged, so readers must check HasValue
        /// before using Value.
        /// </summary>
        public DateTime? ArchivedDate
        {
            get
            {
                return archivedDate;
            }
            set
            {
                archivedDate = value;
            }
        }

        public Body Body
        {
            get
            {
                return body;
            }
            set
            {
                body = value;
            }
        }

    }
    #endregion

    #region Body
    /// <summary>
    /// Raw message content as bytes with a charset name stored beside them. No decoding happens
    /// here, so turning BodyData into text needs both CharSet and BodyData. Type holds a BodyType
    /// value alongside.
    /// </summary>
    [Serializable]
    public class Body
    {
        private string charset;
        private byte[] body;
        private BodyType type;
        /// <summary>
        /// Leaves charset and the byte array null and type at the enum's zero value.
        /// </summary>
        public Body()
        {

        }
        /// <summary>
        /// Stores the caller's array reference, not a copy, so later writes to that array change
        /// this Body's content.
        /// </summary>
        public Body(string charset, byte[] body, BodyType type)
        {
            this.charset = charset;
            this.body = body;
            this.type = type;
        }

        public string CharSet
        {
            get
            {
                return charset;
            }
            set
            {
                charset = value;
            }
        }

        /// <summary>
        /// Returns the stored array itself; writing into it alters this Body.
        /// </summary>
        public byte[] BodyData
        {
            get
            {
                return body;
            }
            set
            {
                body = value;
            }
        }

        public BodyType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

    }
    #endregion

    #region Address
    /// <summary>
    /// Unlike most classes here, its parameterless constructor fills the strings with non-null
    /// values.
    /// </summary>
    [Serializable]
    public class Address
    {
        private string displayName;
        private string email;
        private AddressType addressType;

        /// <summary>
        /// Starts with an empty display name and email and the type To, so a default-built Address
        /// has no null strings unless a setter later supplies null.
        /// </summary>
        public Address()
        {
            displayName = String.Empty;
            email = String.Empty;
            addressType = AddressType.To;
        }

        /// <summary>
        /// Stores arguments with no check, so null strings can enter here even though the
        /// parameterless constructor avoids them.
        /// </summary>
        public Address(string displayName, string email, AddressType type)
        {
            this.displayName = displayName;
            this.email = email;
            this.addressType = type;
        }

        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }

        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }

        public AddressType Type
        {
            get
            {
                return addressType;
            }
            set
            {
                addressType = value;
            }
        }

    }
    #endregion

    #region Attachment
    /// <summary>
    /// Attachment metadata only (name, id, size, content id and location) without the attachment
    /// bytes; DetailedMessage holds an array of these.
    /// </summary>
    [Serializable]
    public class Attachment
    {
        private int attachmentId;
        private string fileName;
        private int size;
        private string contentId;
        private string contentLocation;

        /// <summary>
        /// Sets the strings to empty rather than null; the two int assignments repeat the zero that
        /// int fields already hold.
        /// </summary>
        public Attachment()
        {
            attachmentId = 0;
            size = 0;
            fileName = String.Empty;
            contentId = String.Empty;
            contentLocation = String.Empty;
        }

        /// <summary>
        /// fileName comes first although attachmentId is the first field, and attachmentId and size
        /// are adjacent ints. A call passing "a.txt", 7, 1024 stores id 7 and size 1024, while
        /// swapping the numbers would store id 1024 and size 7 with no error.
        /// </summary>
        public Attachment(string fileName, int attachmentId, int size, string contentId, string contentLocation)
        {
            this.attachmentId = attachmentId;
            this.fileName = fileName;
            this.size = size;
            this.contentId = contentId;
            this.contentLocation = contentLocation;
        }


        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        public int AttachmentId
        {
            get
            {
                return attachmentId;
            }
            set
            {
                attachmentId = value;
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        public string ContentId
        {
            get
            {
                return contentId;
            }
            set
            {
                contentId = value;
            }
        }

        public string ContentLocation
        {
            get
            {
                return contentLocation;
            }
            set
            {
                contentLocation = value;
            }
        }
    }
    #endregion

    #region Ticket
    /// <summary>
    /// Two long timestamps plus a user id and a database Guid; ResultSet carries one of these.
    /// </summary>
    [Serializable]
    public class Ticket
    {
        private long timeStamp;
        private long ceilingTimeStamp;
        private string userId;
        /// <summary>
        /// A struct, so unlike userId it can never be null.
        /// </summary>
        private Guid databaseId;

        // the default construtor is need for .net serialization
        public Ticket()
        {
        }

        /// <summary>
        /// Stores timeStamp and ceilingTimeStamp as given without comparing them. Because both are
        /// longs in adjacent positions, passing them swapped compiles as well.
        /// </summary>
        public Ticket(long timeStamp, long ceilingTimeStamp, string userId, Guid databaseId)
        {
            this.timeStamp = timeStamp;
            this.ceilingTimeStamp = ceilingTimeStamp;
            this.databaseId = databaseId;
            this.userId = userId;
        }

        public long TimeStamp
        {
            get
            {
                return timeStamp;
            }
            set
            {
                timeStamp = value;
            }
        }

        public long CeilingTimeStamp
        {
            get
            {
                return ceilingTimeStamp;
            }
            set
            {
                ceilingTimeStamp = value;
            }
        }

        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }

        public Guid DatabaseId
        {
            get
            {
                return databaseId;
            }
            set
            {
                databaseId = value;
            }
        }
    }
    #endregion

    #region DeletedMessage
    /// <summary>
    /// Records a message by id and a timestamp only, with none of its other fields; ResultSet
    /// carries these in DeletedMessages.
    /// </summary>
    [Serializable]
    public class DeletedMessage
    {
        private int messageId;
        private long timeStamp;

        // the default construtor is need for .net serialization
        public DeletedMessage()
        {
        }

        /// <summary>
        /// Both values are stored unchanged; nothing here checks that the id or timestamp is
        /// positive.
        /// </summary>
        public DeletedMessage(int messageId, long timeStamp)
        {
            this.messageId = messageId;
            this.timeStamp = timeStamp;
        }

        public int MessageId
        {
            get
            {
                return messageId;
            }
            set
            {
                messageId = value;
            }
        }

        public long TimeStamp
        {
            get
            {
                return timeStamp;
            }
            set
            {
                timeStamp = value;
            }
        }

    }
    #endregion

    #region TagUpdate
    /// <summary>
    /// One tag change on one message: it repeats Tag's name, type, value and folder id in flat form
    /// and adds the messageId it applies to and a timestamp.
    /// </summary>
    [Serializable]
    public class TagUpdate
    {
        private int messageId;
        private string tagName;
        private TagType tagType;
        private string tagValue;
        private long timeStamp;
        private string folderId;

        // the default construtor is need for .net serialization
        public TagUpdate()
        {
        }

        /// <summary>
        /// tagType sits between tagName and tagValue, and tagValue and folderId are adjacent
        /// strings. Passing those two swapped compiles and stores each under the other's name.
        /// </summary>
        public TagUpdate(int messageId, string tagName, TagType tagType,
            string tagValue, string folderId, long timeStamp)
        {
            this.messageId = messageId;
            this.tagName = tagName;
            this.tagValue = tagValue;
            this.tagType = tagType;
            this.folderId = folderId;
            this.timeStamp = timeStamp;
        }

        public int MessageId
        {
            get
            {
                return messageId;
            }
            set
            {
                messageId = value;
            }
        }

        public string TagName
        {
            get
            {
                return tagName;
            }
            set
            {
                tagName = value;
            }
        }

        public string TagValue
        {
            get
            {
                return tagValue;
            }
            set
            {
                tagValue = value;
            }
        }

        public string FolderId
        {
            get
            {
                return folderId;
            }
            set
            {
                folderId = value;
            }
        }

        public TagType TagType
        {
            get
            {
                return tagType;
            }
            set
            {
                tagType = value;
            }
        }

        public long TimeStamp
        {
            get
            {
                return timeStamp;
            }
            set
            {
                timeStamp = value;
            }
        }

    }
    #endregion

    #region SimpleMessage
    /// <summary>
    /// A lighter message shape than DetailedMessage. It drops the body, the address and attachment
    /// arrays, the inet message id, the signed and encrypted flags and the direction. Instead it
    /// keeps sender, sender name and recipients as single strings, plus a flag for attachments.
    /// </summary>
    [Serializable]
    public class SimpleMessage
    {
        /// <summary>
        /// Nullable like its DetailedMessage counterpart, so it is the only date here that can be
        /// absent.
        /// </summary>
        private DateTime? archivedDate;
        private DateTime receivedDate;
        private DateTime sentDate;
        private string subject;
        private string threadIndex;
        private string threadTopic;
        private int size;
        private int messageId;
        private int priority;
        private long timeStamp;
        /// <summary>
        /// Backs HasAttachments; the constructor copies its hasAttachments parameter here.
        /// </summary>
        private bool hasAttachements;
        private string sender;
        private string senderName;
        /// <summary>
        /// A single string rather than an Address array; nothing in this class splits or formats
        /// it.
        /// </summary>
        private string recipients;
        /// <summary>
        /// Not set by the constructor, so it stays null until the TagCollection setter is used.
        /// </summary>
        private Tag[] tagCollection;

        // the default constructor is need for the serialization
        public SimpleMessage()
        {

        }

        /// <summary>
        /// Takes fourteen positional arguments. subject and threadTopic, size and priority, and
        /// sender, senderName and recipients each form runs of one type, so any swap within a run
        /// compiles and stores values under the wrong properties.
        /// </summary>
        public SimpleMessage(int messageId,
                     string threadIndex,
                     DateTime receivedDate,
                     DateTime? archivedDate,
                     DateTime sentDate,
                     string subject,
                     string threadTopic,
                     int size,
                     int priority,
                     long timeStamp,
                     bool hasAttachments,
                     string sender,
                     string senderName,
                     string recipients)
        {
            this.messageId = messageId;
            this.threadIndex = threadIndex;
            this.receivedDate = receivedDate;
            this.archivedDate = archivedDate;
            this.sentDate = sentDate;
            this.subject = subject;
            this.size = size;
            this.priority = priority;
            this.timeStamp = timeStamp;
            this.threadTopic = threadTopic;
            this.hasAttachements = hasAttachments;
            this.sender = sender;
            this.senderName = senderName;
            this.recipients = recipients;
        }

        public long TimeStamp
        {
            get
            {
                return timeStamp;
            }
            set
            {
                timeStamp = value;
            }
        }


        public int Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        public int MessageId
        {
            get
            {
                return messageId;
            }
            set
            {
                messageId = value;
            }
        }

        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        public string ThreadTopic
        {
            get
            {
                return threadTopic;
            }
            set
            {
                threadTopic = value;
            }
        }

        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                subject = value;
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

       
        public DateTime SentDate
        {
            get
            {
                return sentDate;
            }
            set
            {
                sentDate = value;
            }
        }


        public DateTime ReceivedDate
        {
            get
            {
                return receivedDate;
            }
            set
            {
                receivedDate = value;
            }
        }

        public DateTime? ArchivedDate
        {
            get
            {
                return archivedDate;
            }
            set
            {
                archivedDate = value;
            }
        }

        public string Sender
        {
            get
            {
                return sender;
            }
            set
            {
                sender = value;
            }
        }

        public string SenderName
        {
            get
            {
                return senderName;
            }
            set
            {
                senderName = value;
            }
        }

        public string Recipients
        {
            get
            {
                return recipients;
            }
            set
            {
                recipients = value;
            }
        }

        /// <summary>
        /// Reads and writes the hasAttachements field that the constructor fills.
        /// </summary>
        public bool HasAttachments
        {
            get
            {
                return hasAttachements;
            }
            set
            {
                hasAttachements = value;
            }
        }

        public Tag[] TagCollection
        {
            get
            {
                return tagCollection;
            }
            set
            {
                tagCollection = value;
            }
        }

    }
    #endregion

    #region ResultSet
    /// <summary>
    /// Groups new messages, tag updates and deleted messages with one Ticket. Either constructor
    /// can leave any of the four null, so readers should check for null as well as for empty
    /// arrays.
    /// </summary>
    [Serializable]
    public class ResultSet
    {
        private SimpleMessage[] newMessages;
        private TagUpdate[] tagUpdates;
        private DeletedMessage[] deletedMessages;
        private Ticket ticket;

        // the default constructor is need for the serialization
        public ResultSet()
        {
            // These assignments repeat the null that reference fields already hold, so a
            // default-built ResultSet has null arrays, not empty ones.
            newMessages = null;
            tagUpdates = null;
            deletedMessages = null;
            ticket = null;
        }

        /// <summary>
        /// Keeps the caller's array references rather than copies, so later edits to those arrays
        /// show through NewMessages, TagUpdates and DeletedMessages.
        /// </summary>
        public ResultSet(SimpleMessage[] newMessages, TagUpdate[] tagUpdates, DeletedMessage[] deletedMessages, Ticket ticket)
        {
            this.newMessages = newMessages;
            this.tagUpdates = tagUpdates;
            this.deletedMessages = deletedMessages;
            this.ticket = ticket;
        }

        public SimpleMessage[] NewMessages
        {
            get
            {
                return newMessages;
            }
            set
            {
                newMessages = value;
            }
        }

        public TagUpdate[] TagUpdates
        {
            get
            {
                return tagUpdates;
            }
            set
            {
                tagUpdates = value;
            }
        }

        public DeletedMessage[] DeletedMessages
        {
            get
            {
                return deletedMessages;
            }
            set
            {
                deletedMessages = value;
            }
        }

        /// <summary>
        /// A single Ticket, not an array; it is null when the parameterless constructor was used.
        /// </summary>
        public Ticket Ticket
        {
            get
            {
                return ticket;
            }
            set
            {
                ticket = value;
            }
        }

    }
    #endregion
}
