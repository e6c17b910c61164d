<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.mailbox_folder_results" %>
<%-- The e-mails of a mailbox folder (mailbox_folder_results): one page of the folder's messages in the chosen archive
     store (GetFolderMessages), sorted by the chosen field and order, with a go-to-page box in the pager; a row opens
     the message view popup (mailview.aspx). The sort and store combos post back; the control's Page_Load raises the
     sort combos' changes itself. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<script type="text/javascript">
var ElementInFocus = null;
function openWindow(url) {
	var w = window.open(url, "MailArchiverMessage", "width=820,height=640,resizable=yes,scrollbars=yes,status=yes");
	if (w) w.focus();
}
</script>
<style type="text/css">
.RadGrid table { width: 100%; border-collapse: collapse; }
.RadGrid th { text-align: left; background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 3px 5px; font-weight: normal; }
.RadGrid td { padding: 3px 5px; border-bottom: 1px solid #e4e8f0; }
.RadGrid tr.GridRow, .RadGrid tr.GridAltRow { cursor: pointer; }
.RadGrid tr.GridPager td { background: #f7f9fc; border-top: 1px solid #7f9db9; }
</style>
<table cellpadding="2" cellspacing="0" style="margin-bottom: 4px">
	<tr>
		<td><asp:Label ID="txtDatabaseLabel" runat="server" Text="Archive store:" /></td>
		<td><radT:RadComboBox ID="comboDB" runat="server" AutoPostBack="true" Width="220px" OnSelectedIndexChanged="comboDB_SelectedIndexChanged" /></td>
		<td style="padding-left: 12px"><asp:Label ID="txtSortLabel" runat="server" Text="Sort by:" /></td>
		<td><radT:RadComboBox ID="comboSortBy" runat="server" AutoPostBack="true" Width="160px" /></td>
		<td><radT:RadComboBox ID="comboOrder" runat="server" AutoPostBack="true" Width="160px" /></td>
	</tr>
</table>
<radT:RadGrid ID="RadSearchGrid" runat="server" AllowPaging="true" AllowCustomPaging="true" AutoGenerateColumns="false"
	OnItemCreated="RadSearchGrid_ItemCreated" OnItemDataBound="RadSearchGrid_ItemDataBound"
	OnItemCommand="RadSearchGrid_ItemCommand" OnPageIndexChanged="RadSearchGrid_PageIndexChanged">
	<MasterTableView AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" NoMasterRecordsText="No e-mails are archived in this folder.">
		<Columns>
			<radT:GridTemplateColumn HeaderText="">
				<ItemTemplate><img src='<%# GetMessageImage(Container.DataItem) %>' alt="" onerror="this.style.display='none'" /></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="Subject">
				<ItemTemplate><%# GetSubject(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="From">
				<ItemTemplate><%# GetSender(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="To">
				<ItemTemplate><%# GetRecepients(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="Date">
				<ItemTemplate><%# GetMessageDate(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="Size">
				<ItemTemplate><%# GetMessageSize(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
		</Columns>
	</MasterTableView>
</radT:RadGrid>
