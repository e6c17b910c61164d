//------------------------------------------------------------------------------
// Designer half of Pages_Exchange: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

public partial class Pages_Exchange {

    /// <summary>
    /// StringsProvider1 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

    /// <summary>
    /// StringsProvider2 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;

    /// <summary>
    /// StringsProvider3 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

    /// <summary>
    /// IMG_UserError control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image IMG_UserError;

    /// <summary>
    /// RadFolderRuleGrid control.
    /// </summary>
    protected global::Telerik.WebControls.RadGrid RadFolderRuleGrid;

    /// <summary>
    /// btnAdd control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnAdd;

    /// <summary>
    /// btnTest control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnTest;

    /// <summary>
    /// cbPollingEnable control.
    /// </summary>
    protected global::System.Web.UI.WebControls.CheckBox cbPollingEnable;

    /// <summary>
    /// lbLogin control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbLogin;

    /// <summary>
    /// lbPassword control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbPassword;

    /// <summary>
    /// lblConnectingUsing control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblConnectingUsing;

    /// <summary>
    /// lblConnectionSettings control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblConnectionSettings;

    /// <summary>
    /// lblExchangeServerSyncDesc control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblExchangeServerSyncDesc;

    /// <summary>
    /// lblLoginHere control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblLoginHere;

    /// <summary>
    /// lblNoteConfigure control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblNoteConfigure;

    /// <summary>
    /// lblRequiresDownload control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblRequiresDownload;

    /// <summary>
    /// lblSupportsEWS control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblSupportsEWS;

    /// <summary>
    /// lblSupportsMAPI control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblSupportsMAPI;

    /// <summary>
    /// rbEWS control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton rbEWS;

    /// <summary>
    /// rbMAPI control.
    /// </summary>
    protected global::System.Web.UI.WebControls.RadioButton rbMAPI;

    /// <summary>
    /// tbLogin control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox tbLogin;

    /// <summary>
    /// tbPassword control.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox tbPassword;
}
