<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.ProductRoot" %>
<%-- The home page and the section overviews of the navigation tree (nid: none = product and version,
     10 configuration, 11 archive, 12 auditing, 13 auditing reports, 14 data handling reports). --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<asp:Label ID="txtTitle" runat="server" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<asp:Label ID="txtDescription" runat="server" />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<script type="text/javascript">
	function ProcessClientClick() { window.open("help.aspx", "MailArchiverHelp"); }
	</script>
	<asp:PlaceHolder ID="plhRoot" runat="server" Visible="false">
		<p><asp:Label ID="txtProductLabel" runat="server" Text="LANDETRO Mail Archiver" Font-Bold="true" /></p>
		<table>
			<tr><td><asp:Label ID="txtVersionLabel" runat="server" Text="Version:" /></td><td><asp:Label ID="txtVersion" runat="server" /></td></tr>
			<tr><td><asp:Label ID="txtBuildLabel" runat="server" Text="Build:" /></td><td><asp:Label ID="txtBuild" runat="server" /></td></tr>
		</table>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="plhConfiguration" runat="server" Visible="false">
		<p><asp:Label ID="lblConfigInstruction" runat="server" Text="Use the configuration nodes of the tree to set up archive stores, data sources, retention and categorization policies, security and auditing. Save each page with the Save button." /></p>
		<p><asp:Label ID="lblConfigMoreInfo" runat="server" Text="More information:" /></p>
		<ul>
			<li><asp:Label ID="lblConfigFAQS" runat="server" /></li>
			<li><asp:Label ID="lblConfigUserManual" runat="server" /></li>
			<li><asp:Label ID="lblConfigForum" runat="server" /></li>
			<li><asp:Label ID="lblConfigKnowledgeBase" runat="server" /></li>
		</ul>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="plhConversations" runat="server" Visible="false">
		<ul>
			<li><asp:Label ID="txtConversationsLabel" runat="server" Text="Conversations: browse the archived e-mail by conversation, account and mailbox folder." /></li>
			<li><asp:Label ID="txtSearchLabel" runat="server" Text="Search: find archived e-mail by sender, recipient, subject, content and date, and keep searches as search folders." /></li>
		</ul>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="plhAuditing" runat="server" Visible="false">
		<ul>
			<li><asp:Label ID="txtASettingsLabel" runat="server" Text="Auditing settings: the SQL Server auditing of the archive stores." /></li>
			<li><asp:Label ID="txtAReportsLabel" runat="server" Text="Auditing reports: who did what in the archive and its configuration." /></li>
		</ul>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="plhAuditingReports" runat="server" Visible="false">
		<ul>
			<li><asp:Label ID="txtReportCM" runat="server" Text="Configuration changes" /></li>
			<li><asp:Label ID="txtReportAC" runat="server" Text="Access control changes" /></li>
			<li><asp:Label ID="txtReportDI" runat="server" Text="Data integrity" /></li>
			<li><asp:Label ID="txtReportDH" runat="server" Text="Data handling" /></li>
			<li><asp:Label ID="txtReportDLP" runat="server" Text="Data leakage prevention" /></li>
			<li><asp:Label ID="txtReportUAT" runat="server" Text="User audit trail" /></li>
		</ul>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="plhAuditingDataHandlingReports" runat="server" Visible="false">
		<ul>
			<li><asp:Label ID="txtReportAE" runat="server" Text="Archived e-mails" /></li>
			<li><asp:Label ID="txtReportBI" runat="server" Text="Bulk imports" /></li>
			<li><asp:Label ID="txtReportRet" runat="server" Text="Retention policy runs" /></li>
		</ul>
	</asp:PlaceHolder>
</asp:Content>
