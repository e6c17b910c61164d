<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.auditing_useraudittrail" %>
<%@ Register Src="~/UserControls/useraudittrail_searchresults.ascx" TagPrefix="uc" TagName="UserAuditTrailResults" %>
<%-- User audit trail report (auditing_useraudittrail): what each user did in the archive (searches, views, restores,
     configuration changes...), grouped by date or by user, read from the audit database through the Store's
     AuditRetrieval; an action opens its details (auditing_useraudittrailview.aspx). The view master's Load request
     binds the list. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="lblTitle" runat="server" Text="User audit trail" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="lblDescription" runat="server" Text="What the users did in the archive, by date or by user. Click an action to see its details." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<uc:UserAuditTrailResults ID="Audit_useraudittrail_searchresults1" runat="server" />
</asp:Content>
