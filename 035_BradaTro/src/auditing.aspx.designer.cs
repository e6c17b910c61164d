//------------------------------------------------------------------------------
// Designer half of Pages_auditing: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

public partial class Pages_auditing {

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
    /// RadServerGrid control.
    /// </summary>
    protected global::Telerik.WebControls.RadGrid RadServerGrid;

    /// <summary>
    /// ServerList control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList ServerList;

    /// <summary>
    /// cbAuditingEnable control.
    /// </summary>
    protected global::System.Web.UI.WebControls.CheckBox cbAuditingEnable;

    /// <summary>
    /// ddlDateFormat control.
    /// </summary>
    protected global::Telerik.WebControls.RadComboBox ddlDateFormat;

    /// <summary>
    /// LBL_ActiveDb control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label LBL_ActiveDb;

    /// <summary>
    /// lblDescription control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblDescription;

    /// <summary>
    /// lblEndNote control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblEndNote;

    /// <summary>
    /// lblLanguageCulture control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblLanguageCulture;

    /// <summary>
    /// lblReportShowDate control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblReportShowDate;

    /// <summary>
    /// lblReportShowDateTime control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblReportShowDateTime;
}
