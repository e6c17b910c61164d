namespace Store.Audit
{
    /// <summary>
    /// Audit Types
    /// </summary>
    public enum AuditType
    {
        /// <summary>
        /// Text is 0 and so is the default when no type is set.
        /// </summary>
        Text,
        MsSql,
        FireBird,
        /// <summary>
        /// No audit database is configured; a placeholder until the settings are read.
        /// </summary>
        None
    }
}
