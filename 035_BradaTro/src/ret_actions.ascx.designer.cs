//------------------------------------------------------------------------------
// Designer half of Pages_ret_actions: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

public partial class Pages_ret_actions {

    /// <summary>
    /// StringsProvider1 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

    /// <summary>
    /// imgError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image imgError;

    /// <summary>
    /// lbDays control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbDays;

    /// <summary>
    /// rbAfter control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton rbAfter;

    /// <summary>
    /// rbImmediate control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton rbImmediate;

    /// <summary>
    /// txtDays control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox txtDays;
}
