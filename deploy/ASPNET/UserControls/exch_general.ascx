<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_exch_general" %>
<%-- Folder rule wizard, step "general": the rule's name and whether it is enabled. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblTitle" runat="server" Text="This wizard creates or changes a rule of mailbox folders that are not synchronized with the archive." /></p>
<table>
	<tr>
		<td><asp:Label ID="lblName" runat="server" Text="Rule name:" /></td>
		<td><asp:TextBox ID="txtName" runat="server" CssClass="editbox" MaxLength="100" Width="260px" Text='<%# Description %>' />
			<asp:Image ID="imgNameError" runat="server" AlternateText="!" Visible="false" /></td>
	</tr>
	<tr><td></td><td><asp:Label ID="lblExample" runat="server" Text="For example: Private folders" /></td></tr>
	<tr><td colspan="2"><asp:CheckBox ID="cbEnabled" runat="server" Text="Enable this rule" Checked='<%# Enabled %>' /></td></tr>
</table>
<p><asp:Label ID="lblNote" runat="server" Text="The folders of the rule are left out of the synchronization of the users it applies to." /></p>
