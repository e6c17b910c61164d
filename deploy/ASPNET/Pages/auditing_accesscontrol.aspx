<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.auditing_accesscontrol" %>
<%@ Register Src="~/UserControls/audit_accesscontrol_searchresults.ascx" TagPrefix="uc" TagName="AccessControlResults" %>
<%-- Access control audit report (auditing_accesscontrol): the permission changes made on the access control page
     (who granted or revoked whose access), read from the audit database through the Store's AuditRetrieval; the
     view master's Load request binds the list. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="lblTitle" runat="server" Text="Access control" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="lblDescription" runat="server" Text="The changes made to who may see whose archived e-mail." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<uc:AccessControlResults ID="audit_accesscontrol_searchresults" runat="server" />
</asp:Content>
