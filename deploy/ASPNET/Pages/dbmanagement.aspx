<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="Pages_DbManagement" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Archive stores management (Pages_DbManagement): the store pool (PoolConnections) whose stores become the active
     archive store in turn, each for the months of the recurrence, from the start month on, in the order of the
     list; the next swap date follows from the schedule. Add and Configure open the store wizard
     (databases_configure.aspx?type=1), Statistics the statistics popup; the master's Save writes the pool to the
     configuration service. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Archive stores management" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="A pool of archive stores that take over as the active archive store one after another, on a schedule." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<script type="text/javascript">
	// The wizard and statistics popups: a RadWindow whose Argument is this window (GetConfigXml...).
	function openWindow(url) {
		var w = radopen(url, "DatabaseWindow");
		w.Argument = window;
	}
	// A button in a row acts on its row: the grid's selection is set to it before the postback.
	function SelectPoolDb(row) {
		document.getElementById("<%= gridPoolDbs.ClientID %>_selected").value = row;
	}
	</script>
	<rad:RadWindowManager ID="WindowManager1" runat="server">
		<Windows>
			<rad:RadWindow ID="DatabaseWindow" runat="server" Modal="true" Width="640px" Height="480px"
				Title="Archive store" ClientCallBackFunction="WindowCallback" />
		</Windows>
	</rad:RadWindowManager>
	<asp:Label ID="lblScheduleSettings" runat="server" CssClass="section" Text="Schedule" />
	<asp:Label ID="lblScheduleSettingsDescription" runat="server" CssClass="sectionDesc" Text="When the next archive store of the pool becomes the active archive store." />
	<p><asp:CheckBox ID="cbStatus" runat="server" Text="Change the active archive store on this schedule" AutoPostBack="true" OnCheckedChanged="Schedule_Changed" /></p>
	<table cellpadding="3" cellspacing="0">
		<tr>
			<td><asp:Label ID="lbStartMonth" runat="server" Text="Start:" /></td>
			<td><rad:RadComboBox ID="startMonth" runat="server" Width="120px" AutoPostBack="true" OnSelectedIndexChanged="Schedule_Changed" />
				<rad:RadComboBox ID="startYear" runat="server" Width="70px" AutoPostBack="true" OnSelectedIndexChanged="Schedule_Changed" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lbRecurrencePattern" runat="server" Text="Every:" /></td>
			<td><rad:RadComboBox ID="ltMonth" runat="server" Width="50px" AutoPostBack="true" OnSelectedIndexChanged="Schedule_Changed">
					<rad:RadComboBoxItem Text="1" Value="1" /><rad:RadComboBoxItem Text="2" Value="2" /><rad:RadComboBoxItem Text="3" Value="3" />
					<rad:RadComboBoxItem Text="4" Value="4" /><rad:RadComboBoxItem Text="5" Value="5" /><rad:RadComboBoxItem Text="6" Value="6" />
					<rad:RadComboBoxItem Text="7" Value="7" /><rad:RadComboBoxItem Text="8" Value="8" /><rad:RadComboBoxItem Text="9" Value="9" />
					<rad:RadComboBoxItem Text="10" Value="10" /><rad:RadComboBoxItem Text="11" Value="11" />
				</rad:RadComboBox>
				<asp:Label ID="lbMonth" runat="server" Text="month(s)" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lbNSD" runat="server" Text="Next change:" /></td>
			<td><asp:Label ID="NSD" runat="server" /></td>
		</tr>
	</table>
	<asp:Label ID="lblPool" runat="server" CssClass="section" Text="Archive stores of the pool" />
	<asp:ObjectDataSource ID="PoolDbsDataSource" runat="server" TypeName="DbManagementHelper" SelectMethod="GetPoolDatabases"
		OnObjectCreating="PoolDbsDataSource_ObjectCreating" />
	<rad:RadGrid ID="gridPoolDbs" runat="server" DataSourceID="PoolDbsDataSource" AutoGenerateColumns="false">
		<MasterTableView DataKeyNames="Guid" AutoGenerateColumns="false" NoMasterRecordsText="No archive stores in the pool.">
			<Columns>
				<rad:GridTemplateColumn HeaderText="">
					<ItemTemplate>
						<asp:ImageButton ID="btnUp" runat="server" AlternateText="Up" OnClick="btnUp_Click"
							ToolTip='<%# GetUpBtnTooltip() %>' Visible='<%# ShowUpButton(Container.DataItem) %>'
							OnClientClick='<%# "SelectPoolDb(" + Container.ItemIndex + ");" %>' />
						<asp:ImageButton ID="btnDown" runat="server" AlternateText="Down" OnClick="btnDown_Click"
							ToolTip='<%# GetDwnBtnTooltip() %>' Visible='<%# ShowDownButton(Container.DataItem) %>'
							OnClientClick='<%# "SelectPoolDb(" + Container.ItemIndex + ");" %>' />
					</ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Name">
					<ItemTemplate><%# HttpUtility.HtmlEncode((string)Eval("DatabaseName")) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Location">
					<ItemTemplate><%# HttpUtility.HtmlEncode(GetDatabaseLocationColumn(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Browsing">
					<ItemTemplate><asp:CheckBox ID="chkVisible" runat="server" Enabled="false" Checked='<%# Eval("Visible") %>' ToolTip='<%# GetBrowsingAllowedTooltip() %>' /></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Active from">
					<ItemTemplate><span title='<%# HttpUtility.HtmlAttributeEncode(GetNextSwapDate(Container.DataItem, true)) %>'><%# HttpUtility.HtmlEncode(GetNextSwapDate(Container.DataItem, false)) %></span></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="">
					<ItemTemplate>
						<asp:LinkButton ID="btnConfigure" runat="server" CommandName="Configure" Text="Configure" ToolTip='<%# GetEditStoreTooltip() %>'
							OnClientClick='<%# "SelectPoolDb(" + Container.ItemIndex + ");" %>' />
						<asp:LinkButton ID="btnStats" runat="server" CommandName="Stats" Text="Statistics" ToolTip='<%# GetViewStatisticsTooltip() %>'
							OnClientClick='<%# "SelectPoolDb(" + Container.ItemIndex + ");" %>' />
						<asp:LinkButton ID="btnDelete" runat="server" CommandName="Delete" Text="Remove" ToolTip='<%# GetRemoveStoreTooltip() %>'
							OnClientClick='<%# "SelectPoolDb(" + Container.ItemIndex + "); return confirm(\"Remove this archive store from the pool?\");" %>' />
					</ItemTemplate>
				</rad:GridTemplateColumn>
			</Columns>
		</MasterTableView>
	</rad:RadGrid>
	<p>
		<asp:Button ID="btnAdd" runat="server" Text="Add..." CssClass="button" />
		<asp:Button ID="postBackButton" runat="server" style="display:none" />
	</p>
</asp:Content>
