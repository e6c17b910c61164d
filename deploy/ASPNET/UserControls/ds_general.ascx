<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_ds_general" %>
<%-- Mail-server wizard, step "general": archive from a Microsoft Exchange journal mailbox or from a mailbox of any
     IMAP server; a new mail server is always active. The server tag shows only with InstallationID=true. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblWelcome" runat="server" Font-Bold="true" Text="Mail server wizard" /></p>
<p><asp:Label ID="lblDescription" runat="server" Text="This wizard adds a mail server whose e-mails are archived." /></p>
<p><asp:CheckBox ID="cbActive" runat="server" Checked='<%# LocationConfig.Active %>' />
	<asp:Label ID="lblSelectArchiveEmails" runat="server" Text="Archive e-mails from this mail server" /></p>
<p><asp:Label ID="lblMailServerType" runat="server" Text="Mail server type:" /></p>
<p><asp:RadioButton ID="rbExchange" runat="server" GroupName="ServerType" Checked='<%# IsExchangeType %>'
		AutoPostBack="true" OnCheckedChanged="rbExchange_CheckedChanged" />
	<asp:Label ID="lblExchange" runat="server" Text="Microsoft Exchange (journal mailbox)" /><br />
	<asp:RadioButton ID="rbCustom" runat="server" GroupName="ServerType" Checked='<%# !IsExchangeType %>'
		AutoPostBack="true" OnCheckedChanged="rbExchange_CheckedChanged" />
	<asp:Label ID="lblCustom" runat="server" Text="Other mail server (IMAP)" /></p>
<p><asp:Label ID="lblServer" runat="server" Text="Server tag:" Visible='<%# IsVisible %>' />
	<asp:TextBox ID="txbServerTag" runat="server" Text='<%# ServerTag %>' Visible='<%# IsVisible %>' /></p>
