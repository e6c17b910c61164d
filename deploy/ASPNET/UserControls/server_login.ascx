<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.server_login" %>
<%-- SQL Server logins for auditing (database_auditing.aspx): the login used on one audited SQL Server, Windows
     (the signed-in user) or a SQL Server login; the page binds it from the server's audit data. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<div class="server">
	<p><asp:Label ID="lblSelectAuthentication" runat="server" Text="SQL Server: " /><asp:Label ID="lbServerName" runat="server" Font-Bold="true" Text='<%# HttpUtility.HtmlEncode(ServerName) %>' /></p>
	<p><asp:RadioButton ID="RB_Windows" runat="server" GroupName="Auth" Checked='<%# AuthenticationType != SqlAuthentication.SqlServer %>'
			AutoPostBack="true" OnCheckedChanged="RB_SQLServer_CheckedChanged" />
		<asp:Image ID="IMG_LoginError" runat="server" AlternateText="!" Visible="false" /><br />
		<asp:RadioButton ID="RB_SQLServer" runat="server" GroupName="Auth" Text="SQL Server authentication" Checked='<%# AuthenticationType == SqlAuthentication.SqlServer %>'
			AutoPostBack="true" OnCheckedChanged="RB_SQLServer_CheckedChanged" /></p>
	<table>
		<tr><td><asp:Label ID="LBL_Login" runat="server" Text="Login:" /></td><td><asp:TextBox ID="TXB_Login" runat="server" CssClass="editbox" Text='<%# Login %>' OnTextChanged="TXB_Login_TextChanged" />
			<asp:Image ID="IMG_UserError" runat="server" AlternateText="!" Visible="false" /></td></tr>
		<tr><td><asp:Label ID="LBL_Password" runat="server" Text="Password:" /></td><td><asp:TextBox ID="TXB_Password" runat="server" CssClass="editbox" TextMode="Password" Text='<%# Password %>' OnTextChanged="TXB_Login_TextChanged" /></td></tr>
	</table>
</div>
