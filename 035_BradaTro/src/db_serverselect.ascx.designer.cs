//------------------------------------------------------------------------------
// Designer half of Pages_db_serverselect: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

public partial class Pages_db_serverselect {

    /// <summary>
    /// StringsProvider1 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

    /// <summary>
    /// IMG_LoginError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image IMG_LoginError;

    /// <summary>
    /// IMG_ServerError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image IMG_ServerError;

    /// <summary>
    /// IMG_UserError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image IMG_UserError;

    /// <summary>
    /// LBL_Login control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label LBL_Login;

    /// <summary>
    /// LBL_Password control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label LBL_Password;

    /// <summary>
    /// RB_SQLServer control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton RB_SQLServer;

    /// <summary>
    /// RB_Windows control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton RB_Windows;

    /// <summary>
    /// RDDL_Servers control.
    /// </summary>
    protected global::Telerik.WebControls.RadComboBox RDDL_Servers;

    /// <summary>
    /// TXB_Login control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox TXB_Login;

    /// <summary>
    /// TXB_Password control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox TXB_Password;

    /// <summary>
    /// lbNote control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbNote;

    /// <summary>
    /// lblSelectServer control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblSelectServer;
}
