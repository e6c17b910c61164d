namespace BradaTro.Web
{
    public partial class retention_configure
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.PlaceHolder plhWizardStep;

        protected global::System.Web.UI.WebControls.Panel ErrorPanel;

        protected global::System.Web.UI.WebControls.Image imgError;

        protected global::System.Web.UI.WebControls.Label lbError;

        protected global::System.Web.UI.WebControls.Button btnPrev;

        protected global::System.Web.UI.WebControls.Button btnNext;

        protected global::System.Web.UI.WebControls.Button btnFinish;

        protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
    }
}
