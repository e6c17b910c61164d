using System;

namespace BradaTro.CS
{
    /// <summary>
    /// Enum values which mark different CSProperties classes supported by the
    /// system
    /// </summary>
    [Serializable]
    public enum CSType
    {
        /// <summary>
        /// Explicit numbers fix the stored value of each settings kind, so existing entries must
        /// keep their numbers and new kinds need new ones.
        /// </summary>
        Archiving = 0,
        Security = 1,
        DataSources = 2,
        Licensing = 3,
        Other = 4,
        Store = 5,
        Retention = 6,
        Search = 7,
        Pool = 8,
        Category = 9,
        Auditing = 10,
        // Rel 3.5
        UMPolling = 11
    }

    [Serializable]
    public enum MessageType
    {
        /// <summary>
        /// Members have no explicit values, so their positions matter. Reordering or inserting
        /// before existing members changes stored and serialized values; Database writes the
        /// DatabaseType and MetaDbEngine values as integers.
        /// </summary>
        Eml,
        IM,
        Audit,
        Journal,
    }

    /// <summary>
    /// Enum values which mark the supported database types
    /// </summary>
    [Serializable]
    public enum DatabaseType
    {
        /// <summary>
        /// Database writes this type as an integer, so a member's position is its stored value. New
        /// types belong at the end.
        /// </summary>
        Access,
        MsSql,
        MySql,
        FS,
        None,
        FireBird,
        BradaTro3
    }

    /// <summary>
    /// Enum values which mark the supported types of metadata databases
    /// </summary>
    [Serializable]
    public enum MetaDbEngine
    {
        /// <summary>
        /// Stored as an integer by Database, so only append new engines.
        /// </summary>
        None,
        MsSql,
        FireBird
    }

    #region EncryptionKeyType enumeration
    /// <summary>
    /// Enum values which mark the supported ecryption key generation methods
    /// </summary>
    [Serializable]
    public enum EncryptionKeyType
    {
        Default,
        PasswordDerived,
        Certificate,
        Dummy
    }
    #endregion

    #region ActionType enumeration
    /// <summary>
    /// Enum values which mark the supported actions
    /// </summary>
    [Serializable]
    public enum ActionType
    {
        Delete,
        Move,
        Copy,
        Tag
    }
    #endregion

    #region PropertyType enumeration
    /// <summary>
    /// Enum values which mark the supported query item types
    /// </summary>
    [Serializable]
    public enum PropertyType
    {
        Sender,
        Recipient,
        Subject,
        Date,
        Owner,
        Size,
        Database,
        Body,
        Spam
    }
    #endregion

    #region OperatorType enumeration
    /// <summary>
    /// Enum values which mark the supported operators
    /// </summary>
    [Serializable]
    public enum OperatorType
    {
        LIKE,
        EQUAL,
        SMALLEREQUAL,
        GREATEREQUAL,
        SMALLER,
        GREATER,
    }
    #endregion

    #region OperandType enumeration
    /// <summary>
    /// Enum values which suggest the given/wanted result set union operand
    /// </summary>
    [Serializable]
    public enum OperandType
    {
        AND,
        OR,
        ANDNOT,
        ORNOT
    }

    #endregion

    #region ExcludeMode enumeration
    /// <summary>
    /// Enum values which mark the different modes for email/user exclusion from archive
    /// </summary>
    [Serializable]
    public enum ExcludeMode
    {
        None,
        ExcludeIfFromTheList,
        ExcludeIfNotFromTheList,
        LooseExclude,
        StrictInclude
    }
    #endregion

    #region ExcludeEntryType enumeration
    /// <summary>
    /// Enum values which mark the different types of entries which can appear in 
    /// excluded (from archive) list
    /// </summary>
    [Serializable]
    public enum ExcludeEntryType
    {
        Email,
        User
    }
    #endregion




    #region LocationSourceType enumeration
    /// <summary>
    /// Identifies the location from which to retrieve the messages.
    /// </summary>
    [Serializable]
    public enum LocationSourceType
    {
        Mailbox,
        PF,
    }
    #endregion

    #region ConnectionType enumeration
    /// <summary>
    /// Identifies the transport to use.
    /// </summary>
    [Serializable]
    public enum ConnectionType
    {
        MAPI,
        EWS
    }

    [Serializable]
    public enum LocationType
    {
        Imap,
        ExOleDb,
        EWS
    }
    #endregion

    #region MailboxType enumeration
    [Serializable]
    public enum MailboxType
    {
        /// <summary>
        /// The values start at 1, so a default (zero) MailboxType matches no named member.
        /// </summary>
        User = 1,
        Email = 2
    }


    #endregion
}
