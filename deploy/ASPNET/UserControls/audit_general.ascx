<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_audit_general" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- SQL Server auditing wizard, step "general": the SQL Server whose audit database is set up and the archive
     stores on it that are audited (Session AuditStores, filled by the auditing page). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="lblTitle" runat="server" CssClass="title" Text="SQL Server auditing wizard" />
<p><asp:Label ID="lblServer" runat="server" /></p>
<p><asp:Label ID="lblDescription" runat="server" Text="This wizard sets up the audit database of the SQL Server and the traces that record who reads and changes its archive stores. It needs Microsoft SQL Server and a login in its sysadmin role." /></p>
<asp:Panel ID="dbpanel" runat="server">
	<rad:RadGrid ID="RadDatabaseGrid" runat="server" AutoGenerateColumns="false">
		<MasterTableView AutoGenerateColumns="false">
			<Columns>
				<rad:GridBoundColumn DataField="StoreName" HeaderText="Archive store" />
				<rad:GridBoundColumn DataField="DbName" HeaderText="Database" />
				<rad:GridBoundColumn DataField="Status" HeaderText="Status" />
			</Columns>
		</MasterTableView>
	</rad:RadGrid>
</asp:Panel>
<p><asp:Label ID="lblClickNext" runat="server" Text="Press Next to continue." /></p>
