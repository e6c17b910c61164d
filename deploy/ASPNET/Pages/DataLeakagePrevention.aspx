<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.auditing_dataleakageprevention" %>
<%@ Register Src="~/UserControls/audit_dataleakageprevention_searchresults.ascx" TagPrefix="uc" TagName="DataLeakageResults" %>
<%-- Data leakage prevention audit report (auditing_dataleakageprevention): the archived e-mails users viewed,
     forwarded, downloaded, printed or restored, read from the audit database through the Store's AuditRetrieval;
     the view master's Load request binds the list. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="lblTitle" runat="server" Text="Data leakage prevention" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="lblDescription" runat="server" Text="What users did with archived e-mails: viewed, forwarded, downloaded, printed or restored." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<uc:DataLeakageResults ID="audit_dataleakageprevention_searchresults" runat="server" />
</asp:Content>
