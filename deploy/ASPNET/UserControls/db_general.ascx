<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_db_general" %>
<%-- Archive-store wizard, step "general": the store's name and whether users may browse it and archive to it. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<table>
	<tr>
		<td>Archive store name:</td>
		<td><asp:TextBox ID="TXB_ConnectionName" runat="server" CssClass="editbox" MaxLength="100" Text='<%# DatabaseConfig.DatabaseName %>' />
			<asp:Image ID="IMG_NameError" runat="server" AlternateText="!" Visible="false" /></td>
	</tr>
	<tr><td colspan="2"><asp:CheckBox ID="CHK_Visible" runat="server" Text="Users can browse and search this store" Checked='<%# DatabaseConfig.Visible %>' /></td></tr>
	<tr><td colspan="2"><asp:CheckBox ID="CHK_ReadOnly" runat="server" Text="Read-only (no further archiving)" Checked='<%# DatabaseConfig.ReadOnly %>' /></td></tr>
	<tr><td colspan="2"><asp:Label ID="lblReadOnlyNote" runat="server" Text="The active store and new stores cannot be read-only." /></td></tr>
</table>
