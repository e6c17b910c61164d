<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_exch_review" %>
<%-- Folder rule wizard, step "review": the rule's folders and users; Finish returns it to the page. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblTitle" runat="server" Text="Review the folder rule and press Finish." /></p>
<p><asp:Label ID="lblAll" runat="server" Text="No folder of these users is synchronized." /></p>
<asp:Panel ID="Panel2" runat="server" CssClass="summary">
	<asp:Label ID="lblPolicyConditions" runat="server" Text="The rule:" /><br />
	<asp:Label ID="lblFolders" runat="server" Text="leaves out the folders " /><asp:Label ID="lblFolderSummary" runat="server" /><br />
	<asp:Label ID="lblUsers" runat="server" Text="of the users " /><asp:Label ID="lblUsersSummary" runat="server" />
</asp:Panel>
<p><asp:Label ID="lblNote" runat="server" Text="The rule is kept when the synchronization settings are saved." /></p>
