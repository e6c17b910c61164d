<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.auditing_bulkimport" %>
<%@ Register Src="~/UserControls/audit_bulkimports_searchresults.ascx" TagPrefix="uc" TagName="BulkImportResults" %>
<%-- Bulk import audit report (auditing_bulkimport): the imports per archive store (PST and mailbox imports), read from
     the audit database through the Store's AuditRetrieval; the view master's Load request binds the list. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="lblTitle" runat="server" Text="Bulk imports" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="lblDescription" runat="server" Text="How many e-mails were imported into each archive store, and when." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<uc:BulkImportResults ID="audit_bulkimports_searchresults" runat="server" />
</asp:Content>
