<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="Mar6UI.Pages.summary" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- The administrator's summary (Mar6UI.Pages.summary): licence status, legal hold, user mailbox synchronization,
     the mail servers archived from (an inactive one can be activated; the master's Save writes the data sources to
     the configuration service), the auditing servers and the archive stores with their index state. Each section
     reads the Core's configuration; the Store and Search answer only where they run ("N/A" otherwise). --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Summary" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The state of the licence, the mail servers archived from, auditing and the archive stores." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<%= openWindowScript %>
	<script type="text/javascript">
	// The store, audit and statistics popups of the rows: a RadWindow whose Argument is this window (GetConfigXml...).
	function openWindow(url) {
		var w = radopen(url, "SummaryWindow");
		w.Argument = window;
	}
	// "Schema needs upgrade" links: the row's Configure command.
	function TriggerLink(link) { }
	</script>
	<rad:RadWindowManager ID="WindowManager1" runat="server">
		<Windows>
			<rad:RadWindow ID="SummaryWindow" runat="server" Modal="true" Width="640px" Height="480px" Title="Summary" />
		</Windows>
	</rad:RadWindowManager>

	<asp:PlaceHolder ID="plhLicenseStatus" runat="server">
		<asp:Label ID="lblLicenseStatusHeader" runat="server" CssClass="section" Text="Licence" />
		<table>
			<tr><td><asp:Label ID="lblLicenseStatus" runat="server" Text="Status:" /></td><td><asp:Label ID="lblStatusValue" runat="server" /></td></tr>
			<tr><td><asp:Label ID="lblLicensedUsers" runat="server" Text="Licensed users:" /></td><td><asp:Label ID="lblLicensedUsersValue" runat="server" /></td></tr>
			<tr><td><asp:Label ID="lblMailEnabledUsers" runat="server" Text="Mail-enabled users:" /></td><td><asp:Label ID="lblRunningUsersValue" runat="server" /></td></tr>
			<tr><td><asp:Label ID="lblStatistics" runat="server" Text="Statistics:" /></td><td><asp:Label ID="lblRunningDaysValue" runat="server" /></td></tr>
		</table>
	</asp:PlaceHolder>

	<asp:PlaceHolder ID="plhLegalHold" runat="server">
		<asp:Label ID="lblLegalHoldStatusHeader" runat="server" CssClass="section" Text="Legal hold" />
		<table>
			<tr><td><asp:Label ID="lblLegalHoldStatus" runat="server" Text="Status:" /></td><td><asp:Label ID="lblLegalHoldStatusValue" runat="server" CssClass="WarningLabel" Text="Retention is on hold." /></td></tr>
			<tr><td><asp:Label ID="lblPolicyNoHeader" runat="server" Text="Enabled retention policies:" /></td><td><asp:Label ID="lblPolicyNo" runat="server" /></td></tr>
			<tr><td></td><td><asp:Label ID="lnkLegalHoldConfigure" runat="server" /></td></tr>
		</table>
	</asp:PlaceHolder>

	<asp:PlaceHolder ID="plhUsrMailbxSync" runat="server">
		<asp:Label ID="lblUsrMailbxSyncHeader" runat="server" CssClass="section" Text="User mailbox synchronization" />
		<table>
			<tr><td><asp:Label ID="lblUmStatusHeader" runat="server" Text="Status:" /></td><td><asp:Label ID="lblUmStatus" runat="server" /></td></tr>
			<tr><td><asp:Label ID="lblUmConfigHeader" runat="server" Text="Account:" /></td><td><asp:Label ID="lblUmConfig" runat="server" /></td></tr>
			<tr><td></td><td><asp:Label ID="lblumLinkConfigure" runat="server" /></td></tr>
		</table>
	</asp:PlaceHolder>

	<asp:PlaceHolder ID="plhMailServerArch" runat="server">
		<asp:Label ID="lblMailServerArchHeader" runat="server" CssClass="section" Text="Mail servers archived from" />
		<p><asp:Label ID="lblMailServerArchStatus" runat="server" /></p>
		<asp:ObjectDataSource ID="LocationsDataSource" runat="server" TypeName="DataSourcesHelper" SelectMethod="GetLocations"
			OnObjectCreating="LocationsDataSource_ObjectCreating" />
		<rad:RadGrid ID="gridLocations" runat="server" DataSourceID="LocationsDataSource" AutoGenerateColumns="false">
			<MasterTableView DataKeyNames="DataSourceName" AutoGenerateColumns="false">
				<Columns>
					<rad:GridTemplateColumn HeaderText="Mail server">
						<ItemTemplate><%# HttpUtility.HtmlEncode(ResolveName(Container.DataItem)) %></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="Active">
						<ItemTemplate><asp:CheckBox ID="chkActive" runat="server" Enabled="false" Checked='<%# Eval("Active") %>' /></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="">
						<ItemTemplate><asp:LinkButton ID="btnActivate" runat="server" CommandName="Configure" Text='<%# ActivateString %>'
							Visible='<%# CanActivate(Container.DataItem) %>' /></ItemTemplate>
					</rad:GridTemplateColumn>
				</Columns>
			</MasterTableView>
		</rad:RadGrid>
	</asp:PlaceHolder>

	<asp:PlaceHolder ID="plhAuditing" runat="server">
		<asp:Label ID="lblAuditingHeader" runat="server" CssClass="section" Text="Auditing" />
		<asp:ObjectDataSource ID="AuditDataSource" runat="server" TypeName="AuditHelper" SelectMethod="GetAuditDatabases"
			OnObjectCreating="AuditDataSource_ObjectCreating" />
		<rad:RadGrid ID="RadServerGrid" runat="server" AutoGenerateColumns="false"
			OnItemCommand="RadServerGrid_ItemCommand" OnDetailTableDataBind="RadServerGrid_DetailTableDataBind">
			<MasterTableView DataKeyNames="Guid" AutoGenerateColumns="false">
				<Columns>
					<rad:GridTemplateColumn HeaderText="Server">
						<ItemTemplate><asp:Label ID="lbServerName" runat="server" Text='<%# Eval("ServerName") %>' />
							<asp:Label ID="lbServer" runat="server" Visible="false" Text='<%# Eval("Server") %>' /></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="Audit database">
						<ItemTemplate><%# HttpUtility.HtmlEncode((string)Eval("Database")) %><%# GetPrimaryServer(Container.DataItem) ? " (primary)" : "" %></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="Schema">
						<ItemTemplate><%# GetAuditingSchemaStatus(Container.DataItem) %></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="">
						<ItemTemplate><asp:LinkButton ID="btnConfigure" runat="server" CommandName="Configure" Text="Configure" /></ItemTemplate>
					</rad:GridTemplateColumn>
				</Columns>
				<DetailTables>
					<rad:GridTableView AutoGenerateColumns="false">
						<Columns>
							<rad:GridBoundColumn DataField="StoreName" HeaderText="Archive store" />
						</Columns>
					</rad:GridTableView>
				</DetailTables>
			</MasterTableView>
		</rad:RadGrid>
	</asp:PlaceHolder>

	<asp:PlaceHolder ID="plhArchStoreIndex" runat="server">
		<asp:Label ID="lblArchStoreIndexHeader" runat="server" CssClass="section" Text="Archive stores and indexes" />
		<p><asp:Label ID="lblReadOnlyNote" runat="server" Visible="false" /></p>
		<rad:RadGrid ID="RadDatabaseGrid" runat="server" AutoGenerateColumns="false" OnItemCommand="RadDatabaseGrid_ItemCommand">
			<MasterTableView DataKeyNames="DatabaseId" AutoGenerateColumns="false">
				<Columns>
					<rad:GridTemplateColumn HeaderText="Archive store">
						<ItemTemplate><%# HttpUtility.HtmlEncode(GetArchiveStoreName(Container.DataItem)) %></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="Type">
						<ItemTemplate><%# HttpUtility.HtmlEncode(GetDBType(Container.DataItem)) %></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="Browsing">
						<ItemTemplate><asp:CheckBox ID="chkVisible" runat="server" Enabled="false" Checked='<%# IsUserBrowingAllowed(Container.DataItem) %>' /></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="Archiving">
						<ItemTemplate><asp:CheckBox ID="chkArchiving" runat="server" Enabled="false" Checked='<%# IsFurtherArchivingAllowed(Container.DataItem) %>' /></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="Schema">
						<ItemTemplate><%# GetSchemaStatus(Container.DataItem) %></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="Index">
						<ItemTemplate><%# GetIndexState(Container.DataItem) %></ItemTemplate>
					</rad:GridTemplateColumn>
					<rad:GridTemplateColumn HeaderText="">
						<ItemTemplate><asp:LinkButton ID="btnStats" runat="server" CommandName="Stats" Text="Statistics" ToolTip='<%# GetViewStatisticsTooltip() %>' /></ItemTemplate>
					</rad:GridTemplateColumn>
				</Columns>
			</MasterTableView>
		</rad:RadGrid>
	</asp:PlaceHolder>
</asp:Content>
