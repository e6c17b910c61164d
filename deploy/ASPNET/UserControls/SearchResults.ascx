<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.SearchResults" %>
<%-- The search results (SearchResults): one page of the hits of the search (SearchQuery through the Search
     component), sorted by the chosen field and order; a row opens the message view (openSearchWindow of the
     hosting page). No hits: the list's empty text (common_results lblNoRecords). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<style type="text/css">
.RadGrid table { width: 100%; border-collapse: collapse; }
.RadGrid th { text-align: left; background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 3px 5px; font-weight: normal; }
.RadGrid td { padding: 3px 5px; border-bottom: 1px solid #e4e8f0; }
.RadGrid tr.GridRow, .RadGrid tr.GridAltRow { cursor: pointer; }
.RadGrid tr.GridPager td { background: #f7f9fc; border-top: 1px solid #7f9db9; }
</style>
<table cellpadding="2" cellspacing="0" style="margin-bottom: 4px">
	<tr>
		<td><asp:Label ID="txtSortLabel" runat="server" Text="Sort by:" /></td>
		<td><radT:RadComboBox ID="comboSortBy" runat="server" AutoPostBack="true" Width="160px" OnSelectedIndexChanged="comboSortBy_SelectedIndexChanged" /></td>
		<td><radT:RadComboBox ID="comboOrder" runat="server" AutoPostBack="true" Width="160px" OnSelectedIndexChanged="comboOrder_SelectedIndexChanged" /></td>
	</tr>
</table>
<radT:RadGrid ID="RadSearchGrid" runat="server" AllowPaging="true" AllowCustomPaging="true" AutoGenerateColumns="false"
	OnItemDataBound="RadSearchGrid_ItemDataBound" OnPageIndexChanged="RadSearchGrid_PageIndexChanged"
	MasterTableView-NoMasterRecordsText='<%# GetNoRecordsText() %>'>
	<MasterTableView AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true">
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
