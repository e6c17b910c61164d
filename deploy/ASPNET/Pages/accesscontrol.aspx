<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="BradaTro.Web.AccessControl" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Access control (AccessControl): the group with full access to the archive, the managers who see the e-mail of
     a group's members, the owners who see other accounts' e-mail, and the groups that share a mailbox (CSSecurity).
     The combos look accounts and groups up in the directory as the administrator types (usersstreamer.aspx).
     Entries are added and removed on the page; Save stores them all. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Access control" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="Who may see whose archived e-mail." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<asp:Label ID="txtFullAccessGroupLabel" runat="server" CssClass="section" Text="Full access" />
	<asp:Label ID="txtFullAccessGroupDescription" runat="server" CssClass="sectionDesc" Text="The members of this group see all archived e-mail." />
	<asp:Label ID="txtFaLabel" runat="server" Text="Group:" />
	<rad:RadComboBox ID="comboFaGroup" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="300px" ExternalCallBackPage="~/usersstreamer.aspx" OnSelectedIndexChanged="comboFaGroup_SelectedIndexChanged" />

	<asp:Label ID="txtGroupManagersLabel" runat="server" CssClass="section" Text="Group managers" />
	<asp:Label ID="txtGroupManagersDescription" runat="server" CssClass="sectionDesc" Text="A manager sees the archived e-mail of the members of the group." />
	<table cellpadding="3" cellspacing="0">
		<tr>
			<td><asp:Label ID="txtNewManagerLabel" runat="server" Text="Manager:" /></td>
			<td><rad:RadComboBox ID="comboManager" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="240px" ExternalCallBackPage="~/usersstreamer.aspx" /></td>
			<td><asp:Label ID="txtNewGroupLabel" runat="server" Text="Group:" /></td>
			<td><rad:RadComboBox ID="comboGroup" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="240px" ExternalCallBackPage="~/usersstreamer.aspx" /></td>
			<td><asp:Button ID="AddButton" runat="server" Text="Add" /></td>
		</tr>
	</table>
	<rad:RadGrid ID="lstAccessGroups" runat="server" AutoGenerateColumns="false" OnDeleteCommand="lstAccessGroups_DeleteCommand">
		<MasterTableView AutoGenerateColumns="false">
			<Columns>
				<rad:GridTemplateColumn HeaderText="Manager">
					<ItemTemplate><%# Server.HtmlEncode(ResolveUserEntry(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Group">
					<ItemTemplate><%# Server.HtmlEncode(ResolveGroupEntry(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridButtonColumn CommandName="Delete" Text="Delete" />
			</Columns>
		</MasterTableView>
	</rad:RadGrid>

	<asp:Label ID="txtUserAccessControlLabel" runat="server" CssClass="section" Text="Account owners" />
	<asp:Label ID="txtUserAccessControlDescription" runat="server" CssClass="sectionDesc" Text="An owner sees the archived e-mail of the account." />
	<table cellpadding="3" cellspacing="0">
		<tr>
			<td><asp:Label ID="txtLabelNewOwner" runat="server" Text="Owner:" /></td>
			<td><rad:RadComboBox ID="OwnerBox" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="240px" ExternalCallBackPage="~/usersstreamer.aspx" /></td>
			<td><asp:Label ID="txtLabelNewAccount" runat="server" Text="Account:" /></td>
			<td><rad:RadComboBox ID="AccountBox" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="240px" ExternalCallBackPage="~/usersstreamer.aspx" /></td>
			<td><asp:Button ID="AddOwnerButton" runat="server" Text="Add" OnClick="AddUserMapButton_Click" /></td>
		</tr>
	</table>
	<rad:RadGrid ID="lstOwnerRelations" runat="server" AutoGenerateColumns="false" OnDeleteCommand="lstOwnerRelations_DeleteCommand">
		<MasterTableView AutoGenerateColumns="false">
			<Columns>
				<rad:GridTemplateColumn HeaderText="Account">
					<ItemTemplate><%# Server.HtmlEncode(ResolveOriginalUser(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Owner">
					<ItemTemplate><%# Server.HtmlEncode(ResolveNewUser(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridButtonColumn CommandName="Delete" Text="Delete" />
			</Columns>
		</MasterTableView>
	</rad:RadGrid>

	<asp:Label ID="lblSharedMailbox" runat="server" CssClass="section" Text="Shared mailboxes" />
	<asp:Label ID="lblSharedMailboxDescription" runat="server" CssClass="sectionDesc" Text="The members of the group see the archived e-mail of the mailbox." />
	<table cellpadding="3" cellspacing="0">
		<tr>
			<td><asp:Label ID="lblSharedMailboxGroup" runat="server" Text="Group:" /></td>
			<td><rad:RadComboBox ID="ddlSharedMailboxGroup" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="240px" ExternalCallBackPage="~/usersstreamer.aspx" /></td>
			<td><asp:Label ID="lblSharedMailboxAccount" runat="server" Text="Mailbox:" /></td>
			<td><rad:RadComboBox ID="ddlSharedMailboxAccount" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="240px" ExternalCallBackPage="~/usersstreamer.aspx" /></td>
			<td><asp:Button ID="btnAddGroup" runat="server" Text="Add" OnClick="btnAddGroup_Click" /></td>
		</tr>
	</table>
	<rad:RadGrid ID="lstSharedMailbox" runat="server" AutoGenerateColumns="false" OnDeleteCommand="lstSharedMailbox_DeleteCommand">
		<MasterTableView AutoGenerateColumns="false">
			<Columns>
				<rad:GridTemplateColumn HeaderText="Mailbox">
					<ItemTemplate><%# Server.HtmlEncode(ResolveOriginalUser(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Group">
					<ItemTemplate><%# Server.HtmlEncode(ResolveGroupEntry(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridButtonColumn CommandName="Delete" Text="Delete" />
			</Columns>
		</MasterTableView>
	</rad:RadGrid>
</asp:Content>
