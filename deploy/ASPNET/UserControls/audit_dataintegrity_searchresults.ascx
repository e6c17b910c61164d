<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.audit_dataintegrity_searchresults" %>
<%-- The data integrity list (audit_dataintegrity_searchresults): for the SQL Server chosen in the server menu, one
     page of trace event types (or dates, grouped by the buttons), the dates (event types) below each and the trace
     events below those (GetDISeverityActions / GetDIDateData), the filter (date, event, database, database user,
     action, originating host) and the sort menu; an event opens auditing_dataintegrityview.aspx (openWindow), the
     print link auditing_dataintegrity_printview.aspx (or the warning page first when the filter does not narrow the
     list). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<style type="text/css">
.RadGrid table { width: 100%; border-collapse: collapse; }
.RadGrid th { text-align: left; background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 3px 5px; font-weight: normal; }
.RadGrid td { padding: 3px 5px; border-bottom: 1px solid #e4e8f0; }
.RadGrid tr.GridRow, .RadGrid tr.GridAltRow { cursor: pointer; }
.RadGrid tr.GridPager td { background: #f7f9fc; border-top: 1px solid #7f9db9; }
.auditMenu { margin-bottom: 6px; }
.auditMenu td { padding: 2px 4px; vertical-align: middle; }
</style>
<asp:PlaceHolder ID="phScripts" runat="server">
	<script type="text/javascript">
	function openPrintPreviewPopupWindow(url) {
		window.open(url, "_blank", "width=420,height=220,toolbar=no,menubar=no,status=no,scrollbars=no,resizable=yes");
	}
	// An event: its details and its SQL text.
	function openWindow(url) {
		window.open(url, "_blank", "width=760,height=560,toolbar=no,menubar=no,status=yes,scrollbars=yes,resizable=yes");
	}
	</script>
</asp:PlaceHolder>
<radT:RadAjaxPanel ID="RadAjaxPanelFiltering" runat="server">
	<asp:PlaceHolder ID="phServerMenu" runat="server">
		<table class="auditMenu" cellpadding="0" cellspacing="0">
			<tr>
				<td>
					<asp:PlaceHolder ID="phAnimatedSQLServer" runat="server"><img src="../Images/sqlserver.gif" alt="" title="<%= GetSQLServerTitle() %>" onerror="this.style.display='none'" /></asp:PlaceHolder>
					<asp:Image ID="imgStaticSQLServer" runat="server" Visible="false" ImageUrl="~/Images/sqlserver_disabled.gif" onerror="this.style.display='none'" />
				</td>
				<td><asp:Label ID="lblMsSqlServer" runat="server" Text="SQL Server:" /></td>
				<td><radT:RadComboBox ID="comboServer" runat="server" AutoPostBack="true" Width="220px" OnSelectedIndexChanged="comboServer_SelectedIndexChanged" /></td>
				<td><asp:Label ID="lblViewTraceData" runat="server" /></td>
			</tr>
		</table>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="phFilterSortingMenu" runat="server">
		<table class="auditMenu" cellpadding="0" cellspacing="0">
			<tr>
				<td>
					<asp:PlaceHolder ID="phAnimatedSortFilter" runat="server"><img src="../Images/sortfilter.gif" alt="" title="<%= GetSortFilterTitle() %>" onerror="this.style.display='none'" /></asp:PlaceHolder>
					<asp:Image ID="imgStaticSortFilter" runat="server" Visible="false" ImageUrl="~/Images/sortfilter_disabled.gif" onerror="this.style.display='none'" />
				</td>
				<td>
					<asp:ImageButton ID="imgGrpByEvent" runat="server" ImageUrl="~/Images/groupbyevent.gif" AlternateText="By event" OnClick="imgGrpByEvent_Click" />
					<asp:ImageButton ID="imgGrpByDate" runat="server" ImageUrl="~/Images/groupbydate.gif" AlternateText="By date" OnClick="imgGrpByDate_Click" />
				</td>
				<td><asp:Label ID="lblFilterBy" runat="server" Text="Filter by:" /></td>
				<td><radT:RadComboBox ID="comboFilterList" runat="server" AutoPostBack="true" Width="170px" OnSelectedIndexChanged="comboFilterList_SelectedIndexChanged" /></td>
				<td>
					<radT:RadComboBox ID="comboFilterDateList" runat="server" AutoPostBack="true" Width="130px" OnSelectedIndexChanged="comboFilterDateList_SelectedIndexChanged" />
					<radT:RadComboBox ID="comboFilterEvent" runat="server" Width="180px" Visible="false" />
					<radT:RadComboBox ID="comboFilterDatabase" runat="server" Width="180px" Visible="false" />
					<radT:RadComboBox ID="comboFilterDatabaseUser" runat="server" Width="180px" Visible="false" />
					<radT:RadComboBox ID="comboFilterAction" runat="server" Width="180px" Visible="false" />
					<radT:RadComboBox ID="comboFilterOriginatingFrom" runat="server" Width="180px" Visible="false" />
				</td>
				<td>
					<asp:PlaceHolder ID="plhDateCondition" runat="server" Visible="false">
						<radT:RadDatePicker ID="txtDate" runat="server" Width="100px" />
						<span id="imgCalendar" runat="server"></span>
					</asp:PlaceHolder>
				</td>
				<td><asp:Label ID="lblSortBy" runat="server" Text="Sort by:" /></td>
				<td><radT:RadComboBox ID="comboSortBy" runat="server" AutoPostBack="true" Width="170px" OnSelectedIndexChanged="comboSortBy_SelectedIndexChanged" /></td>
				<td><radT:RadComboBox ID="comboOrder" runat="server" Width="130px" /></td>
				<td><asp:Button ID="btnApplySortingFiltering" runat="server" CssClass="button" Text="Apply" OnClick="btnApplySortingFiltering_Click" /></td>
				<td>
					<asp:PlaceHolder ID="phAnimatedPrint" runat="server"><a href="#" onclick="<%= strQuerystring %>; return false;" title="<%= GetPrintPreviewTitle() %>" class="printPreview">Print preview</a></asp:PlaceHolder>
					<asp:Image ID="imgStaticPrint" runat="server" Visible="false" ImageUrl="~/Images/print_disabled.gif" onerror="this.style.display='none'" />
				</td>
			</tr>
		</table>
	</asp:PlaceHolder>
</radT:RadAjaxPanel>
<radT:RadGrid ID="RadDataIntegrityResultsGrid" runat="server" AllowPaging="true" AllowCustomPaging="true" AutoGenerateColumns="false"
	OnPageIndexChanged="RadDataIntegrityResultsGrid_PageIndexChanged" OnItemCreated="RadDataIntegrityResultsGrid_ItemCreated"
	OnItemCommand="RadDataIntegrityResultsGrid_ItemCommand" OnItemDataBound="RadDataIntegrityResultsGrid_ItemDataBound"
	OnDetailTableDataBind="RadDataIntegrityResultsGrid_DetailTableDataBind" MasterTableView-NoMasterRecordsText='<%# GetNoRecordsText() %>'>
	<MasterTableView AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true">
		<Columns>
			<radT:GridTemplateColumn>
				<HeaderTemplate><%= getMainHeaderTitle("lblEventOrDate") %></HeaderTemplate>
				<ItemTemplate>
					<asp:Label ID="lblEventDate" runat="server" Text='<%# GetEventDateValue(Container.DataItem) %>' />
					<asp:Label ID="lblEventDateSplit" runat="server" Style="display: none" Text='<%# GetEventDateValueSplit(Container.DataItem) %>' />
				</ItemTemplate>
			</radT:GridTemplateColumn>
		</Columns>
		<DetailTables>
			<radT:GridTableView AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true">
				<Columns>
					<radT:GridTemplateColumn>
						<HeaderTemplate><%= getMainHeaderTitle("lblEvent_DateTime") %></HeaderTemplate>
						<ItemTemplate>
							<asp:Label ID="lblEvent_Date" runat="server" Text='<%# GetEvent_DateValue(Container.DataItem, true) %>' />
							<asp:Label ID="lblCleanEventName_Date" runat="server" Style="display: none" Text='<%# GetEvent_DateValue(Container.DataItem, false) %>' />
						</ItemTemplate>
					</radT:GridTemplateColumn>
				</Columns>
				<DetailTables>
					<radT:GridTableView AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true">
						<Columns>
							<radT:GridBoundColumn DataField="Date" HeaderText="Date/Time" />
							<radT:GridBoundColumn DataField="DbName" HeaderText="Database" />
							<radT:GridBoundColumn DataField="DbUser" HeaderText="Database user" />
							<radT:GridTemplateColumn HeaderText="Action">
								<ItemTemplate><%# GetTraceAction(Container.DataItem) %></ItemTemplate>
							</radT:GridTemplateColumn>
							<radT:GridBoundColumn DataField="HostName" HeaderText="Originating from" />
						</Columns>
					</radT:GridTableView>
				</DetailTables>
			</radT:GridTableView>
		</DetailTables>
	</MasterTableView>
</radT:RadGrid>
