<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_ret_review" %>
<%-- Retention policy wizard, step "review": the policy's conditions and action; Finish returns it to the page. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblTitle" runat="server" Text="Review the retention policy and press Finish." /></p>
<p><asp:Label ID="lblConditions" runat="server" Font-Bold="true" /></p>
<p><asp:Label ID="lblAll" runat="server" Text="The policy applies to all archived e-mails." /></p>
<asp:Panel ID="Panel1" runat="server" CssClass="summary">
	<asp:Label ID="lblApplyRetentionPolicyIf" runat="server" Text="Conditions:" /><br />
	<asp:Label ID="lbSubject" runat="server" Text="the subject contains " /><asp:Label ID="lbSubjectSummary" runat="server" />
	<asp:Label ID="lbAnd" runat="server" Text=" and " />
	<asp:Label ID="lbBody" runat="server" Text="the body contains " /><asp:Label ID="lbBodySummary" runat="server" />
	<asp:Label ID="lbBodyAnd" runat="server" Text=" and " />
	<asp:Label ID="lbSender" runat="server" Text="the sender is " /><asp:Label ID="lbSenderSummary" runat="server" />
	<asp:Label ID="lbSenderAnd" runat="server" Text=" and " />
	<asp:Label ID="lbRecipient" runat="server" Text="a recipient is " /><asp:Label ID="lbRecipientSummary" runat="server" />
</asp:Panel>
<p><asp:Label ID="lblSPAMNote" runat="server" Visible="false" Text="The SPAM policy applies to the e-mails marked as SPAM." /></p>
<p><asp:Label ID="lblNote" runat="server" Text="The policy is kept when the list of policies is saved." /></p>
