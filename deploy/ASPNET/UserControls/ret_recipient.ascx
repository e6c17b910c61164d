<%@ Control Language="C#" AutoEventWireup="true" Inherits="ret_recipient" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Retention policy wizard, step "recipient": the recipients (e-mail addresses or directory users, any of them
     matches). Next needs at least one condition in the policy. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblTitle" runat="server" Text="Recipients" /><br />
	<asp:Label ID="lblDescription" runat="server" Text="The policy applies to e-mails to any of these recipients (leave the list empty for any recipient)." /></p>
<p>
	<rad:RadComboBox ID="ddlRecipient" runat="server" AutoPostBack="true" Width="120px" OnSelectedIndexChanged="ddlRecipient_SelectedIndexChanged" />
	<asp:TextBox ID="txtRecipient" runat="server" CssClass="editbox" Width="260px" />
	<rad:RadComboBox ID="comboRecipients" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="260px" ExternalCallBackPage="~/usersstreamer.aspx" />
	<asp:Button ID="btnAdd" runat="server" Text="Add" CssClass="button" />
</p>
<asp:Panel ID="Panel2" runat="server">
<rad:RadGrid ID="lstAddresses" runat="server" AutoGenerateColumns="false" OnDeleteCommand="lstAddresses_DeleteCommand">
	<MasterTableView DataKeyNames="Value" AutoGenerateColumns="false">
		<Columns>
			<rad:GridTemplateColumn HeaderText="">
				<ItemTemplate><img src='<%# ResolveUrl(GetImage(Container.DataItem)) %>' alt="" onerror="this.style.display='none'" /></ItemTemplate>
			</rad:GridTemplateColumn>
			<rad:GridTemplateColumn HeaderText="Recipient">
				<ItemTemplate><%# HttpUtility.HtmlEncode(ResolveRecipient(Container.DataItem)) %></ItemTemplate>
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
