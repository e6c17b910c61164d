//------------------------------------------------------------------------------
// Designer half of Pages_database_statistics: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

public partial class Pages_database_statistics {

    /// <summary>
    /// StringsProvider1 control.
    /// </summary>
    protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

    /// <summary>
    /// lbBinPath control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbBinPath;

    /// <summary>
    /// lbBinSize control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbBinSize;

    /// <summary>
    /// lbConnName control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbConnName;

    /// <summary>
    /// lbCreationDate control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbCreationDate;

    /// <summary>
    /// lbDBName control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbDBName;

    /// <summary>
    /// lbDBSize control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbDBSize;

    /// <summary>
    /// lbDbType control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbDbType;

    /// <summary>
    /// lbFirstDate control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbFirstDate;

    /// <summary>
    /// lbIndex control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbIndex;

    /// <summary>
    /// lbIndexSize control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbIndexSize;

    /// <summary>
    /// lbIndexedEmails control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbIndexedEmails;

    /// <summary>
    /// lbLastDate control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbLastDate;

    /// <summary>
    /// lbNoArcEmls control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbNoArcEmls;

    /// <summary>
    /// lbReadOnly control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbReadOnly;

    /// <summary>
    /// lbServer control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbServer;

    /// <summary>
    /// lbVisible control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lbVisible;

    /// <summary>
    /// lblWarning control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblWarning;
}
