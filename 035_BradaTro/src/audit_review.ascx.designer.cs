//------------------------------------------------------------------------------
// Designer half of Pages_audit_review: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

public partial class Pages_audit_review {

    /// <summary>
    /// StringsProvider1 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

    /// <summary>
    /// lblDatabase control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblDatabase;

    /// <summary>
    /// lblEnabled control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblEnabled;

    /// <summary>
    /// lblServer control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblServer;

    /// <summary>
    /// lblTracePath control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblTracePath;
}
