//------------------------------------------------------------------------------
// Designer half of Pages_db_general: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

public partial class Pages_db_general {

    /// <summary>
    /// StringsProvider1 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

    /// <summary>
    /// CHK_ReadOnly control.
    /// </summary>
    protected global::System.Web.UI.WebControls.CheckBox CHK_ReadOnly;

    /// <summary>
    /// CHK_Visible control.
    /// </summary>
    protected global::System.Web.UI.WebControls.CheckBox CHK_Visible;

    /// <summary>
    /// IMG_NameError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image IMG_NameError;

    /// <summary>
    /// TXB_ConnectionName control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox TXB_ConnectionName;

    /// <summary>
    /// lblReadOnlyNote control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblReadOnlyNote;
}
