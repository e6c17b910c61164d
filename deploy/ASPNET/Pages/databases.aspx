<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="Pages_databases" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Archive stores (Pages_databases): the stores of the Store configuration with their index, the active store,
     and the store wizard (databases_configure.aspx) and statistics (database_statistics.aspx) popups. The popups
     read the hidden fields the page registers (GetConfigXml...) and return through WindowCallback; the master's
     Save writes the stores to the configuration service. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Archive stores" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The archive stores that keep the archived e-mails, and the store new e-mails go to." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<script type="text/javascript">
	// The wizard and statistics popups: a RadWindow whose Argument is this window (GetConfigXml...).
	function openWindow(url) {
		var w = radopen(url, "DatabaseWindow");
		w.Argument = window;
	}
	</script>
	<rad:RadWindowManager ID="WindowManager1" runat="server">
		<Windows>
			<rad:RadWindow ID="DatabaseWindow" runat="server" Modal="true" Width="640px" Height="480px"
				Title="Archive store" ClientCallBackFunction="WindowCallback" />
		</Windows>
	</rad:RadWindowManager>
	<p>
		<asp:Label ID="LBL_ActiveDb" runat="server" Text="Active archive store: " />
		<rad:RadComboBox ID="ActiveDatabaseList" runat="server" AutoPostBack="true"
			OnSelectedIndexChanged="ActiveDatabaseList_SelectedIndexChanged" />
	</p>
	<p><asp:Label ID="lblReadOnlyNote" runat="server" Text="Read-only stores cannot be the active store." Visible="false" /></p>
	<asp:ObjectDataSource ID="DbsDataSource" runat="server" TypeName="ArchiveStoresHelper" SelectMethod="GetDatabases"
		OnObjectCreating="DbsDataSource_ObjectCreating" />
	<rad:RadGrid ID="RadDatabaseGrid" runat="server" DataSourceID="DbsDataSource" AutoGenerateColumns="false">
		<MasterTableView DataKeyNames="Guid" AutoGenerateColumns="false">
			<Columns>
				<rad:GridTemplateColumn HeaderText="Name">
					<ItemTemplate><%# HttpUtility.HtmlEncode(GetDatabaseNameColumn(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Location">
					<ItemTemplate><%# HttpUtility.HtmlEncode(GetDatabaseLocationColumn(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Browsing">
					<ItemTemplate><asp:CheckBox ID="chkVisible" runat="server" Enabled="false" Checked='<%# Eval("Visible") %>' ToolTip='<%# GetBrowsingAllowedTooltip() %>' /></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Archiving">
					<ItemTemplate><asp:CheckBox ID="chkArchiving" runat="server" Enabled="false" Checked='<%# GetReadOnly(Container.DataItem) %>' ToolTip='<%# GetArchivingAllowedTooltip() %>' /></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="">
					<ItemTemplate>
						<asp:LinkButton ID="btnConfigure" runat="server" CommandName="Configure" Text="Configure" ToolTip='<%# GetEditStoreTooltip() %>' />
						<asp:LinkButton ID="btnStats" runat="server" CommandName="Stats" Text="Statistics" ToolTip='<%# GetViewStatisticsTooltip() %>' />
						<asp:LinkButton ID="btnDelete" runat="server" CommandName="Delete" Text="Remove" ToolTip='<%# GetRemoveStoreTooltip() %>'
							Visible='<%# GetDeleteVisible(Container.DataItem) %>' OnClientClick="return confirm('Remove this archive store?');" />
					</ItemTemplate>
				</rad:GridTemplateColumn>
			</Columns>
		</MasterTableView>
	</rad:RadGrid>
	<p>
		<asp:Button ID="BTN_Add" runat="server" Text="Add..." CssClass="button" OnClick="BTN_Add_Click" />
		<asp:Button ID="BTN_AddBradatro3" runat="server" Text="Add BradaTro 3 store..." CssClass="button" OnClick="BTN_AddBradatro3_Click" />
		<asp:Button ID="postBackButton" runat="server" style="display:none" />
	</p>
</asp:Content>
