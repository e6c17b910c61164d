<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.Conversations" %>
<%-- The conversation list (Conversations): one row per thread of the chosen store and user, a page at a time;
     a row opens into its messages (detail table), and a message opens in the message view popup (mailview.aspx). --%>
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
.RadGrid table table { margin: 2px 0 6px 0; background: #fbfcfe; }
</style>
<radT:RadGrid ID="RadConversationGrid" runat="server" AllowPaging="true" AllowCustomPaging="true" AutoGenerateColumns="false"
	OnItemCreated="RadConversationGrid_ItemCreated" OnItemDataBound="RadConversationGrid_ItemDataBound"
	OnItemCommand="RadConversationGrid_ItemCommand" OnPageIndexChanged="RadConversationGrid_PageIndexChanged"
	OnDetailTableDataBind="RadConversationGrid_DetailTableDataBind">
	<MasterTableView DataKeyNames="ThreadId,ThreadIndex" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true">
		<Columns>
			<radT:GridTemplateColumn HeaderText="Conversation">
				<ItemTemplate><asp:Label ID="txtTopic" runat="server" Text='<%# GetConversationTopic(Container.DataItem) %>' /></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="E-mails">
				<ItemTemplate><%# GetConversationEmailCount(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
			<radT:GridTemplateColumn HeaderText="Last e-mail">
				<ItemTemplate><%# GetLastDate(Container.DataItem) %></ItemTemplate>
			</radT:GridTemplateColumn>
		</Columns>
		<DetailTables>
			<radT:GridTableView AutoGenerateColumns="false" AllowPaging="true" PageSize="25">
				<Columns>
					<radT:GridTemplateColumn HeaderText="Subject">
						<ItemTemplate><%# GetSpaces(Container.DataItem) %><img src='<%# GetMessageImage(Container.DataItem) %>' alt="" onerror="this.style.display='none'" /> <%# GetSubject(Container.DataItem) %></ItemTemplate>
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
			</radT:GridTableView>
		</DetailTables>
	</MasterTableView>
</radT:RadGrid>
