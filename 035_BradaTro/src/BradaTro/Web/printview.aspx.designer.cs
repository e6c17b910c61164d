namespace BradaTro.Web
{
	public partial class auditing_archivedemails_printview
	{
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.WebControls.PlaceHolder phErrorMsg;
		protected System.Web.UI.WebControls.Label lblErrorMsg;
		protected System.Web.UI.WebControls.Label lblArchivedEmails;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected BradaTro.Web.UserControls.audit_archivedemails_searchresults audit_archivedemails_searchresults;
	}
}
