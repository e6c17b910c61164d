/*
 * Lists the audited user actions, numbered implicitly from Browse as 0; None comes last at 15, so
 * an unset value reads as Browse.
 */
namespace Store.Audit
{
    /// <summary>
    /// Audit Actions
    /// </summary>
    public enum AuditAction
    {
        Browse,
        Search,
        AccountList,
        Config,
        Delete,
        View,
        ConversationThreads,
        InternetHeaders,
        Forward,
        Download,
        Print,
        Labels,
        AddLabel,
        RemoveLabel,
        OpenAttachment,
        None
    }
}
