<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.auditing_archivedemails" %>
<%@ Register Src="~/UserControls/audit_archivedemails_searchresults.ascx" TagPrefix="uc" TagName="ArchivedEmailsResults" %>
<%-- Archived e-mails audit report (auditing_archivedemails): the archiving runs per archive store, read from the audit
     database through the Store's AuditRetrieval; the view master's Load request binds the list. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="lblTitle" runat="server" Text="Archived e-mails" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="lblDescription" runat="server" Text="How many e-mails were archived into each archive store, and when." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<uc:ArchivedEmailsResults ID="audit_archivedemails_searchresults" runat="server" />
</asp:Content>
