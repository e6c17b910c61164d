<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_ds_review" %>
<%-- Mail-server wizard, step "review": the settings of the new or changed mail server; Finish returns it to the
     page. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblWizardCompleted" runat="server" Font-Bold="true" Text="The mail server settings are complete." /></p>
<p><asp:Label ID="lblReviewSettings" runat="server" Text="Review the settings:" /></p>
<p><asp:Label ID="lblArchivingFrom" runat="server" Text="Archiving from:" /></p>
<ul>
	<li><asp:Label ID="lbJournalMailboxText" runat="server" /></li>
	<li><asp:Label ID="lbJournalMailboxStoreText" runat="server" /></li>
	<li><asp:Label ID="lbServerText" runat="server" /></li>
	<li><asp:Label ID="lbProviderText" runat="server" /></li>
	<li><asp:Label ID="lbMailboxText" runat="server" /></li>
	<li><asp:Label ID="lbLoginText" runat="server" /></li>
	<li><asp:Label ID="lbPortText" runat="server" /></li>
	<li><asp:Label ID="lbSSLText" runat="server" /></li>
</ul>
<p><asp:Label ID="lblNote" runat="server" Text="Press Finish to add the mail server, then Save on the page." /></p>
