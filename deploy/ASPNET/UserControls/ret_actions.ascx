<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_ret_actions" %>
<%-- Retention policy wizard, step "actions": when the matching archived e-mails are deleted. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p>Delete the e-mails this policy applies to:</p>
<p>
	<asp:RadioButton ID="rbAfter" runat="server" GroupName="Delete" Text="after " />
	<asp:TextBox ID="txtDays" runat="server" CssClass="editbox" Width="60px" MaxLength="5" />
	<asp:Label ID="lbDays" runat="server" Text="days in the archive" />
	<asp:Image ID="imgError" runat="server" AlternateText="!" Visible="false" /><br />
	<asp:RadioButton ID="rbImmediate" runat="server" GroupName="Delete" Text="immediately" />
</p>
