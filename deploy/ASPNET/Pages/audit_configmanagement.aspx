<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.auditing_configmanagement" %>
<%@ Register Src="~/UserControls/audit_configurationmanagement_searchresults.ascx" TagPrefix="uc" TagName="ConfigManagementResults" %>
<%-- Configuration changes audit report (auditing_configmanagement): the configuration sections saved by the
     administrators, read from the audit database through the Store's AuditRetrieval; a row opens the section's
     old and new settings (auditing_configmanagementview.aspx). The view master's Load request binds the list. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="lblTitle" runat="server" Text="Configuration changes" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="lblDescription" runat="server" Text="The changes made to the configuration, by whom and when. Click a row to see the settings before and after the change." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<uc:ConfigManagementResults ID="Audit_configmanagement_searchresults1" runat="server" />
</asp:Content>
