<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.auditing_retentionpolicy" %>
<%@ Register Src="~/UserControls/audit_retentionpolicy_searchresults.ascx" TagPrefix="uc" TagName="RetentionResults" %>
<%-- Retention audit report (auditing_retentionpolicy): the retention runs (e-mails deleted per archive store and
     retention policy), read from the audit database through the Store's AuditRetrieval; the view master's Load
     request binds the list, and a row opens the run's details (auditing_retentionpolicyview.aspx). --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="lblTitle" runat="server" Text="Retention policy runs" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="lblDescription" runat="server" Text="How many archived e-mails each retention policy deleted from each archive store, and when." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<script type="text/javascript">
	// A row opens the details of its retention run (auditing_retentionpolicyview.aspx) in a popup.
	function openWindow(url) {
		window.open(url, "_blank", "width=520,height=420,toolbar=no,menubar=no,status=no,scrollbars=yes,resizable=yes");
	}
	</script>
	<uc:RetentionResults ID="audit_retentionpolicy_searchresults" runat="server" />
</asp:Content>
