public partial class Pages_databases
{

    /// <summary>
    /// imgTop control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Image imgTop;

    /// <summary>
    /// txtTitle control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label txtTitle;

    /// <summary>
    /// StringsProvider1 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

    /// <summary>
    /// txtDescription control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label txtDescription;

    /// <summary>
    /// StringsProvider2 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;

    /// <summary>
    /// LBL_ActiveDb control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label LBL_ActiveDb;

    /// <summary>
    /// ActiveDatabaseList control.
    /// </summary>
    protected global::Telerik.WebControls.RadComboBox ActiveDatabaseList;

    /// <summary>
    /// lblReadOnlyNote control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblReadOnlyNote;

    /// <summary>
    /// RadDatabaseGrid control.
    /// </summary>
    protected global::Telerik.WebControls.RadGrid RadDatabaseGrid;

    /// <summary>
    /// BTN_Add control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button BTN_Add;

    /// <summary>
    /// BTN_AddBradatro3 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button BTN_AddBradatro3;

    /// <summary>
    /// DbsDataSource control.
    /// </summary>
    protected global::System.Web.UI.WebControls.ObjectDataSource DbsDataSource;

    /// <summary>
    /// StringsProvider3 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

    /// <summary>
    /// postBackButton control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button postBackButton;
}
