<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.audit_retentionpolicy_searchresults" %>
<%-- The retention audit list (audit_retentionpolicy_searchresults): one page of the retention runs (GetRetentionData:
     when, in which archive store, under which retention policy, how many e-mails were deleted), with the filter (date,
     archive store or policy) and the sort menu, and the print view (auditing_retentionpolicy_printview.aspx, or the
     warning page first when the filter does not narrow the list). A row opens the run's details with the policy as
     it was then (auditing_retentionpolicyview.aspx, through openWindow of the hosting page). --%>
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
	</script>
</asp:PlaceHolder>
<asp:PlaceHolder ID="phFilterSortingMenu" runat="server">
	<radT:RadAjaxPanel ID="RadAjaxPanelFiltering" runat="server">
		<table class="auditMenu" cellpadding="0" cellspacing="0">
			<tr>
				<td>
					<asp:PlaceHolder ID="phAnimatedSortFilter" runat="server"><img src="../Images/sortfilter.gif" alt="" title="<%= GetSortFilterTitle() %>" onerror="this.style.display='none'" /></asp:PlaceHolder>
					<asp:Image ID="imgStaticSortFilter" runat="server" Visible="false" ImageUrl="~/Images/sortfilter_disabled.gif" onerror="this.style.display='none'" />
				</td>
				<td><asp:Label ID="lblFilterBy" runat="server" Text="Filter by:" /></td>
				<td><radT:RadComboBox ID="comboFilterList" runat="server" AutoPostBack="true" Width="140px" OnSelectedIndexChanged="comboFilterList_SelectedIndexChanged" /></td>
				<td>
					<radT:RadComboBox ID="comboFilterDateList" runat="server" AutoPostBack="true" Width="120px" OnSelectedIndexChanged="comboFilterDateList_SelectedIndexChanged" />
					<radT:RadComboBox ID="comboFilterDB" runat="server" Width="200px" Visible="false" />
					<radT:RadComboBox ID="comboFilterRule" runat="server" Width="200px" Visible="false" />
				</td>
				<td>
					<asp:PlaceHolder ID="plhDateCondition" runat="server" Visible="false">
						<radT:RadDatePicker ID="txtDate" runat="server" Width="100px" />
						<span id="imgCalendar" runat="server"></span>
					</asp:PlaceHolder>
				</td>
				<td><asp:Label ID="lblSortBy" runat="server" Text="Sort by:" /></td>
				<td><radT:RadComboBox ID="comboSortBy" runat="server" AutoPostBack="true" Width="140px" OnSelectedIndexChanged="comboSortBy_SelectedIndexChanged" /></td>
				<td><radT:RadComboBox ID="comboOrder" runat="server" Width="120px" /></td>
				<td><asp:Button ID="btnApplySortingFiltering" runat="server" CssClass="button" Text="Apply" OnClick="btnApplySortingFiltering_Click" /></td>
				<td>
					<asp:PlaceHolder ID="phAnimatedPrint" runat="server"><a href="#" onclick="<%= strQuerystring %>; return false;" title="<%= GetPrintPreviewTitle() %>" class="printPreview">Print preview</a></asp:PlaceHolder>
					<asp:Image ID="imgStaticPrint" runat="server" Visible="false" ImageUrl="~/Images/print_disabled.gif" onerror="this.style.display='none'" />
				</td>
			</tr>
		</table>
	</radT:RadAjaxPanel>
</asp:PlaceHolder>
<radT:RadGrid ID="RadRetentionResultsGrid" runat="server" AllowPaging="true" AllowCustomPaging="true" AutoGenerateColumns="false"
	OnPageIndexChanged="RadRetentionResultsGrid_PageIndexChanged" OnItemCreated="RadRetentionResultsGrid_ItemCreated"
	OnItemCommand="RadRetentionResultsGrid_ItemCommand" OnItemDataBound="RadRetentionResultsGrid_ItemDataBound">
	<MasterTableView AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" NoMasterRecordsText="There are no records to display.">
		<Columns>
			<radT:GridTemplateColumn HeaderText="Date">
				<ItemTemplate><%# GetDateValue(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="Archive store">
				<ItemTemplate><%# GetArchiveStoreValue(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="Retention policy">
				<ItemTemplate><%# GetRetentionPolicyValue(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="E-mails deleted">
				<ItemTemplate><%# GetDeletedEmailsValue(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
		</Columns>
	</MasterTableView>
</radT:RadGrid>
