<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_ret_general" %>
<%-- Retention policy wizard, step "general": the policy's name (unique among the policies) and whether it is enabled. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblWelcome" runat="server" Text="This wizard creates or changes a retention policy: which archived e-mails it applies to and when they are deleted." /></p>
<table>
	<tr>
		<td><asp:Label ID="lblRetentionPolicyName" runat="server" Text="Retention policy name:" /></td>
		<td><asp:TextBox ID="txtName" runat="server" CssClass="editbox" MaxLength="100" Width="260px" Text='<%# Description %>' />
			<asp:Image ID="imgNameError" runat="server" AlternateText="!" Visible="false" /></td>
	</tr>
	<tr><td></td><td><asp:Label ID="lblExample" runat="server" Text="For example: Delete newsletters after 90 days" /></td></tr>
	<tr><td colspan="2"><asp:CheckBox ID="cbEnabled" runat="server" Text="Enable this retention policy" Checked='<%# Enabled %>' /></td></tr>
</table>
<p><asp:Label ID="lblNote" runat="server" Text="Policies apply in the order of the list; the first policy that matches an e-mail decides." /></p>
