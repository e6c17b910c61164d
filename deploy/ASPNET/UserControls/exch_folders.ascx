<%@ Control Language="C#" AutoEventWireup="true" Inherits="exch_folders" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Folder rule wizard, step "folders": the names of the mailbox folders left out (at least one). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblTitle" runat="server" Text="The mailbox folders that are not synchronized (* for all folders)." /></p>
<p>
	<asp:TextBox ID="txtFolder" runat="server" CssClass="editbox" Width="260px" />
	<asp:Button ID="btnAdd" runat="server" Text="Add" CssClass="button" />
</p>
<asp:Panel ID="Panel2" runat="server">
<rad:RadGrid ID="lstFolders" runat="server" AutoGenerateColumns="false" OnDeleteCommand="lstFolders_DeleteCommand">
	<MasterTableView AutoGenerateColumns="false" NoMasterRecordsText="No folders.">
		<Columns>
			<rad:GridTemplateColumn HeaderText="Folder">
				<ItemTemplate><asp:Label ID="txtKeyword" runat="server" Text='<%# GetKeyword(Container.DataItem) %>' /></ItemTemplate>
			</rad:GridTemplateColumn>
			<rad:GridButtonColumn CommandName="Delete" Text="Remove" />
		</Columns>
	</MasterTableView>
</rad:RadGrid>
</asp:Panel>
<asp:Panel ID="Panel1" runat="server" CssClass="summary">
	<asp:Label ID="lblPolicyConditions" runat="server" Text="The rule:" /><br />
	<asp:Label ID="lblFolders" runat="server" Text="leaves out the folders " /><asp:Label ID="lblFolderSummary" runat="server" /><br />
	<asp:Label ID="lblUsers" runat="server" Text="of the users " /><asp:Label ID="lblUsersSummary" runat="server" />
</asp:Panel>
