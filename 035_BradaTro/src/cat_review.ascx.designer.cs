//------------------------------------------------------------------------------
// Designer half of Pages_cat_review: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

public partial class Pages_cat_review {

    /// <summary>
    /// StringsProvider1 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

    /// <summary>
    /// lblAll control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblAll;

    /// <summary>
    /// lblConditions control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblConditions;

    /// <summary>
    /// lbAnd control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbAnd;

    /// <summary>
    /// lbBody control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbBody;

    /// <summary>
    /// lbBodyAnd control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbBodyAnd;

    /// <summary>
    /// lbBodySummary control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbBodySummary;

    /// <summary>
    /// lbRecipient control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbRecipient;

    /// <summary>
    /// lbRecipientSummary control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbRecipientSummary;

    /// <summary>
    /// lbSender control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbSender;

    /// <summary>
    /// lbSenderAnd control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbSenderAnd;

    /// <summary>
    /// lbSenderSummary control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbSenderSummary;

    /// <summary>
    /// lbSubject control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbSubject;

    /// <summary>
    /// lbSubjectSummary control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbSubjectSummary;
}
