<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_ds_exchange" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Mail-server wizard, step "exchange": the journal mailboxes (and public folders) of the directory's Exchange
     servers; one is picked. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p>Select the journal mailbox to archive from:</p>
<rad:RadGrid ID="RadDatabaseGrid" runat="server" AutoGenerateColumns="false">
	<MasterTableView AutoGenerateColumns="false">
		<Columns>
			<rad:GridTemplateColumn HeaderText="">
				<ItemTemplate><asp:RadioButton ID="defaultRd" runat="server" GroupName="JournalMailbox"
					Checked='<%# SelectedSource == Container.ItemIndex %>' Enabled='<%# GetRadioEnabled(Container.ItemIndex) %>' /></ItemTemplate>
			</rad:GridTemplateColumn>
			<rad:GridTemplateColumn HeaderText="Mailbox">
				<ItemTemplate><%# HttpUtility.HtmlEncode(GetDatasourceNameColumn(Container.ItemIndex)) %></ItemTemplate>
			</rad:GridTemplateColumn>
			<rad:GridTemplateColumn HeaderText="Server">
				<ItemTemplate><%# HttpUtility.HtmlEncode(ResolveServer(Container.ItemIndex)) %></ItemTemplate>
			</rad:GridTemplateColumn>
			<rad:GridTemplateColumn HeaderText="Journaling">
				<ItemTemplate><%# HttpUtility.HtmlEncode(GetDatasourceJournalingColumn(Container.ItemIndex)) %></ItemTemplate>
			</rad:GridTemplateColumn>
		</Columns>
	</MasterTableView>
</rad:RadGrid>
<p><asp:Label ID="lblJournalingWarning" runat="server" CssClass="WarningLabel" /></p>
