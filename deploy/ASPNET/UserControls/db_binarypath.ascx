<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_db_binarypath" %>
<%@ Import Namespace="BradaTro.CS" %>
<%-- Archive-store wizard, step "binarypath": the folder that keeps the e-mails of a file-system store, and the
     credentials for a network (UNC) folder. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblNoteSpecifyFullPath" runat="server" Text="Folder for the archived e-mails:" /></p>
<p><asp:TextBox ID="tbBinaryPath" runat="server" CssClass="editbox" Width="420px" Text='<%# BinPath %>' />
	<asp:Image ID="imgPathError" runat="server" AlternateText="!" Visible="false" /></p>
<p><asp:Label ID="lblNoteFullPath" runat="server" Text="Give the full path of a folder on the Store's computer." /></p>
<p><asp:Label ID="lblNoteSpecifyUNCPath" runat="server" Text="For a network folder:" /><br />
	<asp:CheckBox ID="cbUncCredentials" runat="server" Text="Use these credentials" AutoPostBack="true"
		OnCheckedChanged="cbUncCredentials_CheckedChanged" Checked='<%# FSConfig.AuthenticationType == FSAuthentication.WindowsCredentials %>' /></p>
<table>
	<tr><td><asp:Label ID="lbLogin" runat="server" Text="Login:" /></td>
		<td><asp:TextBox ID="tbLogin" runat="server" CssClass="editbox" Text='<%# FSConfig.Login %>' />
			<asp:Image ID="imgCredError" runat="server" AlternateText="!" Visible="false" /></td></tr>
	<tr><td><asp:Label ID="lbPassword" runat="server" Text="Password:" /></td>
		<td><asp:TextBox ID="tbPassword" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
</table>
<p><asp:Label ID="lblNote" runat="server" Text="The Store service must be able to write to the folder." /></p>
