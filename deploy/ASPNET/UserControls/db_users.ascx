<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_db_users" %>
<%-- Archive-store wizard, step "users": the SQL logins for archiving and for browsing (SQL Server stores only). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lbText" runat="server" /></p>
<asp:Panel ID="pnArchive" runat="server">
	<p><asp:Label ID="lblArchivingRole" runat="server" Text="Archiving login" /></p>
	<table>
		<tr><td><asp:Label ID="lbLogin" runat="server" /></td><td><asp:TextBox ID="TXB_ArchivingUser" runat="server" CssClass="editbox" />
			<asp:Image ID="IMG_ArchiveError" runat="server" AlternateText="!" Visible="false" /></td></tr>
		<tr><td><asp:Label ID="lbPassword" runat="server" /></td><td><asp:TextBox ID="TXB_ArchivingPassword" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
	</table>
</asp:Panel>
<p><asp:Label ID="lblSearchBrowsing" runat="server" Text="Browsing and search login" /><br />
	<asp:CheckBox ID="chkSameCredentials" runat="server" Text="Same as the archiving login" Checked="true" AutoPostBack="true" OnCheckedChanged="CHK_UseArchiveForBrowse_CheckedChanged" /></p>
<table>
	<tr><td><asp:Label ID="lbBrowseUser" runat="server" /></td><td><asp:TextBox ID="TXB_BrowsingUser" runat="server" CssClass="editbox" />
		<asp:Image ID="IMG_BrowseError" runat="server" AlternateText="!" Visible="false" /></td></tr>
	<tr><td><asp:Label ID="lbBrowsePassword" runat="server" /></td><td><asp:TextBox ID="TXB_BrowsingPassword" runat="server" CssClass="editbox" TextMode="Password" /></td></tr>
</table>
<p><asp:CheckBox ID="chkCreateUsers" runat="server" Text="Create the logins" /></p>
