<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.audit_accesscontrol_searchresults" %>
<%-- The access control audit list (audit_accesscontrol_searchresults): one page of the permission changes
     (GetAccessControlData), with the filter (date, user making the change, affected user, granted/revoked) and the
     sort menu, and the print view (auditing_accesscontrol_printview.aspx, or the warning page first when the filter
     does not narrow the list). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<style type="text/css">
.RadGrid table { width: 100%; border-collapse: collapse; }
.RadGrid th { text-align: left; background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 3px 5px; font-weight: normal; }
.RadGrid td { padding: 3px 5px; border-bottom: 1px solid #e4e8f0; }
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
				<td><radT:RadComboBox ID="comboFilterList" runat="server" AutoPostBack="true" Width="170px" OnSelectedIndexChanged="comboFilterList_SelectedIndexChanged" /></td>
				<td>
					<radT:RadComboBox ID="comboFilterDateList" runat="server" AutoPostBack="true" Width="130px" OnSelectedIndexChanged="comboFilterDateList_SelectedIndexChanged" />
					<radT:RadComboBox ID="comboFilterConfigUsers" runat="server" Width="200px" Visible="false" />
					<radT:RadComboBox ID="comboFilterAffectedUsers" runat="server" Width="200px" Visible="false" />
					<radT:RadComboBox ID="comboFilterPermission" runat="server" Width="150px" Visible="false" />
				</td>
				<td>
					<asp:PlaceHolder ID="plhDateCondition" runat="server" Visible="false">
						<radT:RadDatePicker ID="txtDate" runat="server" Width="100px" />
						<span id="imgCalendar" runat="server"></span>
					</asp:PlaceHolder>
				</td>
				<td><radT:RadComboBox ID="comboSortBy" runat="server" AutoPostBack="true" Width="170px" OnSelectedIndexChanged="comboSortBy_SelectedIndexChanged" /></td>
				<td><radT:RadComboBox ID="comboOrder" runat="server" Width="130px" /></td>
				<td><asp:Button ID="btnApplySortingFiltering" runat="server" CssClass="button" Text="Apply" OnClick="btnApplySortingFiltering_Click" /></td>
				<td>
					<asp:PlaceHolder ID="phAnimatedPrint" runat="server"><a href="#" onclick="<%= strQuerystring %>; return false;" title="<%= GetPrintPreviewTitle() %>" class="printPreview">Print preview</a></asp:PlaceHolder>
					<asp:Image ID="imgStaticPrint" runat="server" Visible="false" ImageUrl="~/Images/print_disabled.gif" onerror="this.style.display='none'" />
				</td>
			</tr>
		</table>
	</radT:RadAjaxPanel>
</asp:PlaceHolder>
<radT:RadGrid ID="RadAccessControlResultsGrid" runat="server" AllowPaging="true" AllowCustomPaging="true" AutoGenerateColumns="false"
	OnPageIndexChanged="RadAccessControlResultsGrid_PageIndexChanged" OnItemCreated="RadAccessControlResultsGrid_ItemCreated"
	OnItemCommand="RadAccessControlResultsGrid_ItemCommand">
	<MasterTableView AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" NoMasterRecordsText="There are no records to display.">
		<Columns>
			<radT:GridTemplateColumn HeaderText="Date/Time">
				<ItemTemplate><%# GetDateTimeValue(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="Changes made by">
				<ItemTemplate><%# GetChangesMadeByValue(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="Affected user">
				<ItemTemplate><%# GetAffectedUserValue(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="Permission change">
				<ItemTemplate><%# GetPermissionChangeValue(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
		</Columns>
	</MasterTableView>
</radT:RadGrid>
