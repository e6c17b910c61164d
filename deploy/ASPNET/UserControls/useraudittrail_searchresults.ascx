<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.audit_useraudittrail_searchresults" %>
<%-- The user audit trail list (audit_useraudittrail_searchresults): one page of dates (or users, grouped by the
     buttons) with the day's (the user's) actions in the detail table under each row (GetUserDateActions /
     GetUserActions), the filter (date, user, action) and the sort menu; an action opens
     auditing_useraudittrailview.aspx (openWindow), the print link auditing_useraudittrailprintview.aspx (or the
     warning page first when the filter does not narrow the list). --%>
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
	// An action: its details.
	function openWindow(url) {
		window.open(url, "_blank", "width=760,height=560,toolbar=no,menubar=no,status=yes,scrollbars=yes,resizable=yes");
	}
	</script>
</asp:PlaceHolder>
<asp:PlaceHolder ID="phFilterSortingMenu" runat="server">
	<radT:RadAjaxPanel ID="RadAjaxPanelFiltering" runat="server">
		<table class="auditMenu" cellpadding="0" cellspacing="0">
			<tr>
				<td>
					<asp:PlaceHolder ID="phAnimatedSortFilter" runat="server"><img src="../Images/sortfilter.gif" alt="" onerror="this.style.display='none'" /></asp:PlaceHolder>
					<asp:Image ID="imgStaticSortFilter" runat="server" Visible="false" ImageUrl="~/Images/sortfilter_disabled.gif" onerror="this.style.display='none'" />
				</td>
				<td>
					<asp:ImageButton ID="imgGrpByDate" runat="server" ImageUrl="~/Images/groupbydate.gif" AlternateText="By date" OnClick="imgGrpByDate_Click" />
					<asp:ImageButton ID="imgGrpByUser" runat="server" ImageUrl="~/Images/groupbyuser.gif" AlternateText="By user" OnClick="imgGrpByUser_Click" />
				</td>
				<td><asp:Label ID="lblFilterBy" runat="server" Text="Filter by:" /></td>
				<td><radT:RadComboBox ID="comboFilterList" runat="server" AutoPostBack="true" Width="170px" OnSelectedIndexChanged="comboFilterList_SelectedIndexChanged" /></td>
				<td>
					<radT:RadComboBox ID="comboFilterDateList" runat="server" AutoPostBack="true" Width="130px" OnSelectedIndexChanged="comboFilterDateList_SelectedIndexChanged" />
					<radT:RadComboBox ID="comboFilterUser" runat="server" Width="200px" Visible="false" />
					<radT:RadComboBox ID="comboFilterConfigSection" runat="server" Width="200px" Visible="false" />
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
					<asp:PlaceHolder ID="phAnimatedPrint" runat="server"><a href="#" onclick="<%= strQuerystring %>; return false;" class="printPreview">Print preview</a></asp:PlaceHolder>
					<asp:Image ID="imgStaticPrint" runat="server" Visible="false" ImageUrl="~/Images/print_disabled.gif" onerror="this.style.display='none'" />
				</td>
			</tr>
		</table>
	</radT:RadAjaxPanel>
</asp:PlaceHolder>
<radT:RadGrid ID="RadUserAuditTrailResultsGrid" runat="server" AllowPaging="true" AllowCustomPaging="true" AutoGenerateColumns="false"
	OnPageIndexChanged="RadUserAuditTrailResultsGrid_PageIndexChanged" OnItemCreated="RadUserAuditTrailResultsGrid_ItemCreated"
	OnItemCommand="RadUserAuditTrailResultsGrid_ItemCommand" OnItemDataBound="RadRetentionResultsGrid_ItemDataBound"
	OnDetailTableDataBind="RadUserAuditTrailResultsGrid_DetailTableDataBind">
	<MasterTableView AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" NoMasterRecordsText="There are no records to display.">
		<Columns>
			<radT:GridTemplateColumn>
				<HeaderTemplate><%= getMainHeaderTitle("lblUserOrDate") %></HeaderTemplate>
				<ItemTemplate>
					<asp:Label ID="lblUserDate" runat="server" Text='<%# GetUserDateValue(Container.DataItem) %>' />
					<asp:Label ID="lblUserDateSplit" runat="server" Style="display: none" Text='<%# GetUserDateValueSplit(Container.DataItem) %>' />
				</ItemTemplate>
			</radT:GridTemplateColumn>
		</Columns>
		<DetailTables>
			<radT:GridTableView AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true">
				<Columns>
					<radT:GridTemplateColumn>
						<HeaderTemplate><%= getMainHeaderTitle("lblUser_DateTime") %></HeaderTemplate>
						<ItemTemplate><%# GetUser_DateValue(Container.DataItem) %></ItemTemplate>
					</radT:GridTemplateColumn>
					<radT:GridTemplateColumn HeaderText="Time">
						<ItemTemplate><%# GetTimeValue(Container.DataItem) %></ItemTemplate>
					</radT:GridTemplateColumn>
					<radT:GridTemplateColumn HeaderText="Action">
						<ItemTemplate><%# GetAction(Container.DataItem) %></ItemTemplate>
					</radT:GridTemplateColumn>
				</Columns>
			</radT:GridTableView>
		</DetailTables>
	</MasterTableView>
</radT:RadGrid>
