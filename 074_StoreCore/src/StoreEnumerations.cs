/*
 * Define folder kinds, message file formats and schema check results; only SchemaStatus pins
 * explicit numeric values.
 */
using System;

namespace Store.Core
{
    [Serializable]
    public enum FolderType
    {
        Inbox,
        SentItems,
        Other,
        DeletedItems,
    }

    public enum MessageFormat
    {
        eml,
        msg,
    }

    public enum SchemaStatus
    {
        Ok=0,
        Failed=1,
        AuditingNeedsUpgrade =2,
        ArchiveNeedsUpgrade=3,
        AllNeedUpgrade=4,
    }
}
