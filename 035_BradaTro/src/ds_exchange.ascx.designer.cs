//------------------------------------------------------------------------------
// Designer half of Pages_ds_exchange: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

public partial class Pages_ds_exchange {

    /// <summary>
    /// StringsProvider1 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

    /// <summary>
    /// RadDatabaseGrid control.
    /// </summary>
    protected global::Telerik.WebControls.RadGrid RadDatabaseGrid;

    /// <summary>
    /// lblJournalingWarning control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblJournalingWarning;
}
