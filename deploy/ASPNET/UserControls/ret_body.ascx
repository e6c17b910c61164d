<%@ Control Language="C#" AutoEventWireup="true" Inherits="ret_body" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Retention policy wizard, step "body": keywords of the message body (any of them matches). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblTitle" runat="server" Text="Body keywords" /><br />
	<asp:Label ID="lblDescription" runat="server" Text="The policy applies to e-mails whose body contains any of these keywords (leave the list empty for any body)." /></p>
<p>
	<asp:TextBox ID="txtBody" runat="server" CssClass="editbox" Width="260px" />
	<asp:Button ID="btnAdd" runat="server" Text="Add" CssClass="button" />
	<asp:CheckBox ID="cbWholeWords" runat="server" Text="Match whole words only" AutoPostBack="true" />
</p>
<asp:Panel ID="Panel2" runat="server">
<rad:RadGrid ID="lstKeywords" runat="server" AutoGenerateColumns="false" OnDeleteCommand="lstKeywords_DeleteCommand">
	<MasterTableView DataKeyNames="Value" AutoGenerateColumns="false">
		<Columns>
			<rad:GridTemplateColumn HeaderText="Body keyword">
				<ItemTemplate><%# HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(GetKeyword(Container.DataItem))) %></ItemTemplate>
			</rad:GridTemplateColumn>
			<rad:GridButtonColumn CommandName="Delete" Text="Remove" />
		</Columns>
	</MasterTableView>
</rad:RadGrid>
</asp:Panel>
<asp:Panel ID="Panel1" runat="server" CssClass="summary">
	<asp:Label ID="lblApplyRetentionPolicyIf" runat="server" Text="Apply the retention policy if:" /><br />
	<asp:Label ID="lbSubject" runat="server" Text="the subject contains " /><asp:Label ID="lbSubjectSummary" runat="server" />
	<asp:Label ID="lbAnd" runat="server" Text=" and " />
	<asp:Label ID="lbBody" runat="server" Text="the body contains " /><asp:Label ID="lbBodySummary" runat="server" />
	<asp:Label ID="lbBodyAnd" runat="server" Text=" and " />
	<asp:Label ID="lbSender" runat="server" Text="the sender is " /><asp:Label ID="lbSenderSummary" runat="server" />
	<asp:Label ID="lbSenderAnd" runat="server" Text=" and " />
	<asp:Label ID="lbRecipient" runat="server" Text="a recipient is " /><asp:Label ID="lbRecipientSummary" runat="server" />
</asp:Panel>
