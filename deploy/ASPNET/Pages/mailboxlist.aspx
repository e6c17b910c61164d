<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="BradaTro.Web.mailboxlist" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Mailboxes (mailboxlist): the accounts whose mailbox folders the user's navigation tree shows under Mailboxes,
     kept in the user's profile tree, and whether the tree names them in full or in part. Accounts are added and
     removed on the page; Save stores them. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Mailboxes" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The mailboxes shown in the navigation tree." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<asp:Label ID="txtMailboxViewLabel" runat="server" CssClass="section" Text="Mailbox names" />
	<asp:CheckBox ID="chkMailboxUserNameStyle" runat="server" Text="Show the full name of each mailbox" />

	<asp:Label ID="txtMailboxesList" runat="server" CssClass="section" Text="Mailboxes" />
	<asp:Label ID="txtMailboxDesc" runat="server" CssClass="sectionDesc" Text="Each mailbox shows its archived folders in the navigation tree." />
	<table cellpadding="3" cellspacing="0">
		<tr>
			<td><asp:Label ID="txtUserAcctsLabel" runat="server" Text="Account:" /></td>
			<td><rad:RadComboBox ID="comboUsersNoAlls" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="300px" ExternalCallBackPage="~/usersstreamer.aspx" /></td>
			<td><asp:Button ID="AddButton" runat="server" Text="Add" OnClick="AddButton_Click" /></td>
		</tr>
	</table>
	<rad:RadGrid ID="lstAccessGroups" runat="server" AutoGenerateColumns="false" OnDeleteCommand="lstAccessGroups_DeleteCommand">
		<MasterTableView AutoGenerateColumns="false">
			<Columns>
				<rad:GridTemplateColumn HeaderText="Mailbox">
					<ItemTemplate><%# Server.HtmlEncode(EvaluateMailboxUser(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridButtonColumn CommandName="Delete" Text="Delete" />
			</Columns>
		</MasterTableView>
	</rad:RadGrid>
</asp:Content>
