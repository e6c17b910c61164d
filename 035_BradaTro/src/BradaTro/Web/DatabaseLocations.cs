namespace BradaTro.Web
{
    /// <summary>
    /// Special values of the databases_configure.aspx "dblocid" argument. Row indexes (0 and up) edit a store,
    /// -1 adds one; Audit marks the audit database, which takes no store steps.
    /// </summary>
    public enum DatabaseLocations
    {
        Audit = -2
    }
}
