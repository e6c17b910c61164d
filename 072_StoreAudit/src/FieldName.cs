/*
 * Lists the audit field names, with implicit values 0 to 11 in declaration order, starting at
 * ObjectName.
 */
using System;

namespace Store.Audit
{
    /// <summary>
    /// Audit Field Names
    /// </summary>
    public enum FieldName
    {
        ObjectName,
        ObjectType,
        EventClass,
        StartTime,
        HostName,
        ServerName,
        ApplicationName,
        LoginName,
        DatabaseName,
        ClientProcessId,
        SPID,
        DateOnly
    }
}
