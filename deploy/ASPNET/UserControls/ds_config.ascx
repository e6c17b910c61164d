<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_ds_config" %>
<%-- Mail-server wizard, step "config": how the server is read, through Exchange (ExOLEDB, Exchange journal mailboxes
     only) or IMAP with its server, port, SSL, login, password and folder. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblNote" runat="server" Text="How the e-mails are read from the mail server:" /></p>
<p><asp:RadioButton ID="rbExOleDb" runat="server" GroupName="Provider" Text="Exchange (ExOLEDB)" /><br />
	<asp:RadioButton ID="rbImap" runat="server" GroupName="Provider" Text="IMAP" /></p>
<asp:Panel ID="pnlImapControls" runat="server">
	<table>
		<tr><td><asp:Label ID="lblServer" runat="server" Text="Server:" /></td>
			<td><asp:TextBox ID="txtImapServer" runat="server" Text='<%# ImapConfig.Server %>' />
				<asp:Image ID="imgServerError" runat="server" AlternateText="!" /></td></tr>
		<tr><td><asp:Label ID="lblPort" runat="server" Text="Port:" /></td>
			<td><asp:TextBox ID="txtImapPort" runat="server" Columns="6" Text='<%# ImapConfig.Port %>' />
				<asp:Image ID="imgPortError" runat="server" AlternateText="!" />
				<asp:CheckBox ID="chkSsl" runat="server" Text="SSL" Checked='<%# ImapConfig.UseSSL %>'
					AutoPostBack="true" OnCheckedChanged="chkSsl_CheckedChanged" /></td></tr>
		<tr><td><asp:Label ID="lblLogin" runat="server" Text="Login:" /></td>
			<td><asp:TextBox ID="txtImapLogin" runat="server" Text='<%# ImapConfig.User %>' />
				<asp:Image ID="imgLoginError" runat="server" AlternateText="!" /></td></tr>
		<tr><td><asp:Label ID="lblPassword" runat="server" Text="Password:" /></td>
			<td><asp:TextBox ID="txtImapPassword" runat="server" TextMode="Password" />
				<asp:Image ID="imgPasswordError" runat="server" AlternateText="!" /></td></tr>
		<tr><td><asp:Label ID="lblMailbox" runat="server" Text="Folder:" /></td>
			<td><asp:TextBox ID="txtImapFolder" runat="server" Text='<%# ImapConfig.Mailbox %>' />
				<asp:Image ID="imgFolderError" runat="server" AlternateText="!" /></td></tr>
	</table>
</asp:Panel>
