/*
 * Lists the service trace actions, numbered implicitly from ServiceState as 0, so an unset value
 * reads as ServiceState.
 */
namespace Store.Audit
{
    /// <summary>
    /// Service Trace Actions
    /// </summary>
    public enum TraceAction
    {
        ServiceState,
        Dbcc,
        Schema,
        DirectAccess,
        BackupRestore,
        TraceChange,
        GetDatabases,
        CreateTrace,
        LoadTrace,
        EnableTrace,
        StopTraces,
        SetData,
        CheckRole,
        VerifySchema,
        CreateSchema,
        CreateDatabase,
        UpgradeSchema,
        UpdateSchema,
        DeleteSchema,
        UpdateTokens,
        CreateArchiveUser,
        CreateBrowseUser,
        ReadOnly,
        /// <summary>
        /// None sits mid-list at 23; the members after it start at 24, and inserting any member
        /// earlier shifts their values.
        /// </summary>
        None,
        TestArchiving,
        TestBrowsing,
        UpdateTrace,
        UpdateFolders
    }
}
