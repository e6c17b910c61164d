<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_cat_general" %>
<%-- Categorization policy wizard, step "general": the policy's name (unique among the policies) and whether it is enabled. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblTitle" runat="server" Text="This wizard creates or changes a categorization policy: which archived e-mails it applies to and the label it puts on them." /></p>
<table>
	<tr>
		<td><asp:Label ID="lblCategorizationPolicyName" runat="server" Text="Categorization policy name:" /></td>
		<td><asp:TextBox ID="txtName" runat="server" CssClass="editbox" MaxLength="100" Width="260px" Text='<%# Description %>' />
			<asp:Image ID="imgNameError" runat="server" AlternateText="!" Visible="false" /></td>
	</tr>
	<tr><td></td><td><asp:Label ID="lblExample" runat="server" Text="For example: Label invoices" /></td></tr>
	<tr><td colspan="2"><asp:CheckBox ID="cbEnabled" runat="server" Text="Enable this categorization policy" Checked='<%# Enabled %>' /></td></tr>
</table>
<p><asp:Label ID="lblNote" runat="server" Text="Every enabled policy that matches an e-mail adds its label." /></p>
