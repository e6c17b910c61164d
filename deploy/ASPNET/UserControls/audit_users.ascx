<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_audit_users" %>
<%-- SQL Server auditing wizard, step "users": the SQL login the archive uses for the audit database, and whether
     the wizard creates it. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Audit database login" />
<asp:Panel ID="pnArchive" runat="server">
	<p><asp:Label ID="lblAuditingRole" runat="server" Text="The login that writes the audit data:" /></p>
	<table>
		<tr><td><asp:Label ID="lbLogin" runat="server" Text="Login:" /></td><td><asp:TextBox ID="TXB_ArchivingUser" runat="server" CssClass="editbox" Text='<%# ConfigArchive.Login %>' />
			<asp:Image ID="IMG_ArchiveError" runat="server" AlternateText="!" Visible="false" /></td></tr>
		<tr><td><asp:Label ID="lbPassword" runat="server" Text="Password:" /></td><td><asp:TextBox ID="TXB_ArchivingPassword" runat="server" CssClass="editbox" TextMode="Password" Text='<%# ConfigArchive.Password %>' /></td></tr>
	</table>
</asp:Panel>
<p><asp:CheckBox ID="chkCreateUsers" runat="server" Text="Create the login" Checked="true" /></p>
