<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_db_serverselect" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Archive-store wizard, step "serverselect": the SQL Server and the login the wizard uses there (SQL Server
     stores only). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblSelectServer" runat="server" Text="SQL Server:" />
	<rad:RadComboBox ID="RDDL_Servers" runat="server" AllowCustomText="true" />
	<asp:Image ID="IMG_ServerError" runat="server" AlternateText="!" Visible="false" /></p>
<p><asp:RadioButton ID="RB_Windows" runat="server" GroupName="Auth" Text="Windows authentication" AutoPostBack="true" OnCheckedChanged="RB_SQLServer_CheckedChanged" /><br />
	<asp:RadioButton ID="RB_SQLServer" runat="server" GroupName="Auth" Text="SQL Server authentication" AutoPostBack="true" OnCheckedChanged="RB_SQLServer_CheckedChanged" />
	<asp:Image ID="IMG_LoginError" runat="server" AlternateText="!" Visible="false" /></p>
<table>
	<tr><td><asp:Label ID="LBL_Login" runat="server" Text="Login:" /></td><td><asp:TextBox ID="TXB_Login" runat="server" CssClass="editbox" />
		<asp:Image ID="IMG_UserError" runat="server" AlternateText="!" Visible="false" /></td></tr>
	<tr><td><asp:Label ID="LBL_Password" runat="server" Text="Password:" /></td><td><asp:TextBox ID="TXB_Password" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
</table>
<p><asp:Label ID="lbNote" runat="server" /></p>
