<%@ Control Language="C#" AutoEventWireup="true" Inherits="exch_users" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Folder rule wizard, step "users": all users, or the chosen e-mail addresses or directory users. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblTitle" runat="server" Text="The users whose mailboxes the rule applies to." /></p>
<p><asp:CheckBox ID="cbUsers" runat="server" Text="Only these users (otherwise all users)" AutoPostBack="true" /></p>
<p>
	<rad:RadComboBox ID="ddlUser" runat="server" AutoPostBack="true" Width="120px" OnSelectedIndexChanged="ddlUser_SelectedIndexChanged" />
	<asp:TextBox ID="txtUser" runat="server" CssClass="editbox" Width="260px" />
	<rad:RadComboBox ID="comboSenders" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="260px" ExternalCallBackPage="~/usersstreamer.aspx" />
	<asp:Button ID="btnAdd" runat="server" Text="Add" CssClass="button" />
</p>
<asp:Panel ID="Panel2" runat="server">
<rad:RadGrid ID="lstUsers" runat="server" AutoGenerateColumns="false" OnDeleteCommand="lstUsers_DeleteCommand">
	<MasterTableView DataKeyNames="Data" AutoGenerateColumns="false" NoMasterRecordsText="No users.">
		<Columns>
			<rad:GridTemplateColumn HeaderText="">
				<ItemTemplate><img src='<%# ResolveUrl(GetImage(Container.DataItem)) %>' alt="" onerror="this.style.display='none'" />
					<asp:Label ID="txtType" runat="server" Visible="false" Text='<%# ResolveType(Container.DataItem) %>' /></ItemTemplate>
			</rad:GridTemplateColumn>
			<rad:GridTemplateColumn HeaderText="User">
				<ItemTemplate><%# HttpUtility.HtmlEncode(ResolveRecipient(Container.DataItem)) %></ItemTemplate>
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
