<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.auditing_dataintegrity" %>
<%@ Register Src="~/UserControls/audit_dataintegrity_searchresults.ascx" TagPrefix="uc" TagName="DataIntegrityResults" %>
<%-- Data integrity report (auditing_dataintegrity): the SQL Server trace events of the archive stores (who read or
     changed the store databases directly, DBCC runs...), grouped by event or by date, read from the SQL Server's audit
     database through the Store's AuditRetrieval; an event opens its details (auditing_dataintegrityview.aspx). The
     view master's Load request binds the list. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="lblTitle" runat="server" Text="Data integrity" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="lblDescription" runat="server" Text="Direct access to the archive store databases on the SQL Servers, by event or by date. Click an event to see its details." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<uc:DataIntegrityResults ID="Audit_dataintegrity_searchresults1" runat="server" />
</asp:Content>
