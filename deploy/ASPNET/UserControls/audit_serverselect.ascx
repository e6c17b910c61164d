<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_audit_serverselect" %>
<%-- SQL Server auditing wizard, step "serverselect": the login the wizard uses on the SQL Server (a member of its
     sysadmin role); Next checks it there through the Store component. The welcome text shows when this is the
     first step (?analyse=true loads the trace files, ?delete=true removes the audit database). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<asp:Panel ID="pnText" runat="server" Visible="false">
	<asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Load the trace files" />
	<asp:Label ID="lbSpacer1" runat="server" />
	<p><asp:Label ID="lblDescription" runat="server" Text="The trace files the SQL Server has written are loaded into its audit database." /></p>
	<asp:Label ID="lbSpacer" runat="server" />
</asp:Panel>
<p><asp:Label ID="lblSelectAuthentication" runat="server" Text="Connect to the SQL Server " /><asp:Label ID="lbServer" runat="server" Font-Bold="true" Text='<%# HttpUtility.HtmlEncode(ServerName) %>' /> with:</p>
<p><asp:RadioButton ID="RB_Windows" runat="server" GroupName="Auth" Checked='<%# DbConfig.AuthenticationType != SqlAuthentication.SqlServer %>'
		AutoPostBack="true" OnCheckedChanged="RB_SQLServer_CheckedChanged" />
	<asp:Image ID="IMG_LoginError" runat="server" AlternateText="!" Visible="false" /><br />
	<asp:RadioButton ID="RB_SQLServer" runat="server" GroupName="Auth" Text="SQL Server authentication" Checked='<%# DbConfig.AuthenticationType == SqlAuthentication.SqlServer %>'
		AutoPostBack="true" OnCheckedChanged="RB_SQLServer_CheckedChanged" /></p>
<table>
	<tr><td><asp:Label ID="LBL_Login" runat="server" Text="Login:" /></td><td><asp:TextBox ID="TXB_Login" runat="server" CssClass="editbox" Text='<%# DbConfig.Login %>' />
		<asp:Image ID="IMG_UserError" runat="server" AlternateText="!" Visible="false" /></td></tr>
	<tr><td><asp:Label ID="LBL_Password" runat="server" Text="Password:" /></td><td><asp:TextBox ID="TXB_Password" runat="server" CssClass="editbox" TextMode="Password" Text='<%# DbConfig.Password %>' /></td></tr>
</table>
<p><asp:Label ID="lblNote" runat="server" Text="The login must be in the sysadmin role of the SQL Server: it creates the audit database and the server's traces." /></p>
