//------------------------------------------------------------------------------
// Designer half of Pages_db_dbverify: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

public partial class Pages_db_dbverify {

    /// <summary>
    /// StringsProvider1 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

    /// <summary>
    /// LBL_Progress control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label LBL_Progress;

    /// <summary>
    /// RadCallback control.
    /// </summary>
    protected global::Telerik.WebControls.RadCallback RadCallback;
}
