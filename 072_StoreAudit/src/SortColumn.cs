/*
 * Pairs each sortable column with an ascending and a descending member, giving 22 implicit values
 * in which each Asc is even and its Desc is the next number.
 */
namespace Store.Audit
{
    /// <summary>
    /// Audit Statistics Sort columns
    /// </summary>
    public enum SortColumn
    {
        DatabaseNameAsc,
        DatabaseNameDesc,

        TotalMessagesAsc,
        TotalMessagesDesc,

        DateAsc,
        DateDesc,

        RuleNameAsc,
        RuleNameDesc,

        UserNameAsc,
        UserNameDesc,

        AuditActionAsc,
        AuditActionDesc,

        AffectedUserAsc,
        AffectedUserDesc,

        PermissionAsc,
        PermissionDesc,

        SectionAsc,
        SectionDesc,

        TraceActionAsc,
        TraceActionDesc,

        HostNameAsc,
        /// <summary>
        /// HostNameDesc is the last value, 21.
        /// </summary>
        HostNameDesc
    }
}
