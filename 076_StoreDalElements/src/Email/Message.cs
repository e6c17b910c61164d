using System;

namespace Store.Dal.Elements.Email {
  /// <summary>
  /// The attribute is placed before the doc comment here, which still applies both to the class.
  /// </summary>
  [Serializable]
  /// <summary>
  /// Representing an email message
  /// </summary>
  public class Message {
    private Address[] addressCollection;
    private Attachment[] attachmentCollection;
    private Owner[] ownersCollection;
    private DateTime receivedDate;
    private DateTime archivedDate;
    private DateTime sentDate;
    private string subject;
    private string inetMessageId;
    private string ruleId;
    private string duplicateThreadIndex;
    private long timeStamp;
    private int size;
    private int threadId;
    private int parentId;
    private int messageId;
    private int priority;
    private bool encrypted;
    private bool signed;

    /// <summary>
    /// [Get / Set] All attachments
    /// </summary>
    public Attachment[] AttachmentCollection {
      get {
        return attachmentCollection;
      }
      set {
        attachmentCollection = value;
      }
    }
    /// <summary>
    /// [Get / Set] Array of email addresses
    /// </summary>
    public Address[] AddressCollection {
      get {
        return addressCollection;
      }
      set {
        addressCollection = value;
      }
    }
    /// <summary>
    /// [Get / Set] Array of owners representing this email in server
    /// </summary>
    public Owner[] OwnersCollection {
      get {
        return ownersCollection;
      }
      set {
        ownersCollection = value;
      }
    }
    /// <summary>
    /// [Get / Set] Timestamp of the message (last modified)
    /// </summary>
    public long TimeStamp {
      get {
        return timeStamp;
      }
      set {
        timeStamp = value;
      }
    }
    /// <summary>
    /// [Get / Set] Representing the rule id of the message
    /// </summary>
    public string RuleId {
      get {
        return ruleId;
      }
      set {
        ruleId = value;
      }
    }
    /// <summary>
    /// [Get / Set] Value giving high or low (or normal) priority
    /// </summary>
    public int Priority {
      get {
        return priority;
      }
      set {
        priority = value;
      }
    }
    /// <summary>
    /// [Get / Set] Unique id of message
    /// </summary>
    public int MessageId {
      get {
        return messageId;
      }
      set {
        messageId = value;
      }
    }
    /// <summary>
    /// [Get / Set] Unique id of parent, representing the direct parent
    /// </summary>
    public int ParentId {
      get {
        return parentId;
      }
      set {
        parentId = value;
      }
    }
    /// <summary>
    /// [Get / Set] Unique thread id representing start of thread
    /// </summary>
    public int ThreadId {
      get {
        return threadId;
      }
      set {
        threadId = value;
      }
    }
    /// <summary>
    /// [Get / Set] Size of the message (in bytes)
    /// </summary>
    public int Size {
      get {
        return size;
      }
      set {
        size = value;
      }
    }
    /// <summary>
    /// [Get / Set] Subject of message
    /// </summary>
    public string Subject {
      get {
        return subject;
      }
      set {
        subject = value;
      }
    }
    /// <summary>
    /// [Get / Set] Unique net message-id
    /// </summary>
    public string InetMessageId {
      get {
        return inetMessageId;
      }
      set {
        inetMessageId = value;
      }
    }
    /// <summary>
    /// [Get / Set] Duplicate threadindex field concatenated
    /// </summary>
    public string DuplicateThreadIndex {
      get {
        return duplicateThreadIndex;
      }
      set {
        duplicateThreadIndex = value;
      }
    }
    /// <summary>
    /// [Get / Set] Bool indicating the message is either Signed or unSigned
    /// </summary>
    public bool Signed {
      get {
        return signed;
      }
      set {
        signed = value;
      }
    }
    /// <summary>
    /// [Get / Set] Bool indicating message is either Encrypted or unEncrypted
    /// </summary>
    public bool Encrypted {
      get {
        return encrypted;
      }
      set {
        encrypted = value;
      }
    }
    /// <summary>
    /// [Get / Set] Date message was sent
    /// </summary>
    public DateTime SentDate {
      get {
        return sentDate;
      }
      set {
        sentDate = value;
      }
    }
    /// <summary>
    /// [Get / Set] Date message was archived
    /// </summary>
    public DateTime ArchivedDate {
      get {
        return archivedDate;
      }
      set {
        archivedDate = value;
      }
    }
    /// <summary>
    /// [Get / Set] Date message was received
    /// </summary>
    public DateTime ReceivedDate {
      get {
        return receivedDate;
      }
      set {
        receivedDate = value;
      }
    }
    /// <summary>
    /// Constructor
    /// </summary>
    /// <remarks>Empty constructor</remarks>
    public Message() {
    }
    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="messageId">Unique id of message</param>
    /// <param name="threadId">Unique thread id representing unique Thread of which message is a part</param>
    /// <param name="parentId">Unique id of parent message</param>
    /// <param name="sentDate">DateTime when message was sent</param>
    /// <param name="receivedDate">DateTime when message was received</param>
    /// <param name="archivedDate">DateTime when message was archived</param>
    /// <param name="encrypted">Bool to indicate message was encrypted (encrypted = true, unencrypted = false)</param>
    /// <param name="signed">Bool to indicate message was signed (signed = true, unsigned = false</param>
    /// <param name="priority">Value representing the message priority (1-high - 3-low)</param>
    /// <param name="subject">String value of message subject</param>
    /// <param name="inetMessageId">String value of Internet message Id.</param>
    /// <param name="size">Value of message size (in bytes)</param>
    /// <param name="timeStamp">Value of timestamp when message was last modified</param>
    /// <param name="ruleId">String value of ruleId</param>
    public Message(int messageId, int threadId, int parentId, DateTime sentDate, DateTime receivedDate, DateTime archivedDate, bool encrypted, bool signed, int priority, string subject, string inetMessageId, int size, long timeStamp, string ruleId) {
      // Neither constructor sets the address, attachment or owner arrays; they must be assigned
      // afterwards.
      this.archivedDate = archivedDate;
      this.sentDate = sentDate;
      this.receivedDate = receivedDate;
      this.encrypted = encrypted;
      this.signed = signed;
      // Priority is not range checked; the documented range is 1 (high) to 3 (low).
      this.priority = priority;
      this.subject = subject;
      this.inetMessageId = inetMessageId;
      this.size = size;
      this.threadId = threadId;
      this.parentId = parentId;
      this.messageId = messageId;
      this.timeStamp = timeStamp;
      // This constructor leaves DuplicateThreadIndex null.
      this.ruleId = ruleId;
    }
    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="messageId">Unique id of message</param>
    /// <param name="threadId">Unique thread id representing unique Thread of which message is a part</param>
    /// <param name="duplicateThreadIndex">Concatenated duplicate threadIndex</param>
    /// <param name="parentId">Unique id of parent message</param>
    /// <param name="sentDate">DateTime when message was sent</param>
    /// <param name="receivedDate">DateTime when message was received</param>
    /// <param name="archivedDate">DateTime when message was archived</param>
    /// <param name="encrypted">Bool to indicate message was encrypted (encrypted = true, unencrypted = false)</param>
    /// <param name="signed">Bool to indicate message was signed (signed = true, unsigned = false</param>
    /// <param name="priority">Value representing the message priority (1-high - 3-low)</param>
    /// <param name="subject">String value of message subject</param>
    /// <param name="inetMessageId">String value of Internet message Id.</param>
    /// <param name="size">Value of message size (in bytes)</param>
    /// <param name="timeStamp">Value of timestamp when message was last modified</param>
    /// <param name="ruleId">String value of message ruleId</param>
    public Message(int messageId, int threadId, string duplicateThreadIndex, int parentId, DateTime sentDate, DateTime receivedDate, DateTime archivedDate, bool encrypted, bool signed, int priority, string subject, string inetMessageId, int size, long timeStamp, string ruleId) {
      // Same as the other constructor apart from DuplicateThreadIndex, which is stored as given.
      this.duplicateThreadIndex = duplicateThreadIndex;
      this.archivedDate = archivedDate;
      this.sentDate = sentDate;
      this.receivedDate = receivedDate;
      this.encrypted = encrypted;
      this.signed = signed;
      this.priority = priority;
      this.subject = subject;
      this.inetMessageId = inetMessageId;
      this.size = size;
      this.threadId = threadId;
      this.parentId = parentId;
      this.messageId = messageId;
      this.timeStamp = timeStamp;
      this.ruleId = ruleId;
    }

  }
}
