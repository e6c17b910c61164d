<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.importingemails" %>
<%-- Importing e-mails (importingemails): how e-mail archived before the product came, or kept elsewhere, gets into
     the archive stores, with the import diagram and a link to the manual. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="lblTitle" runat="server" Text="Importing e-mails" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="lblDescription" runat="server" Text="How e-mail kept outside the archive gets into the archive stores." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<p><asp:Label ID="lblMailArchiverAutomatically" runat="server" Text="Mail Archiver archives the e-mail of the mail servers configured under Mail servers as it arrives." /></p>
	<p><asp:Label ID="lblToImportEmails" runat="server" Text="To import e-mail that was sent or received before, or that is kept elsewhere, use the import and export tool on the Mail Archiver server." /></p>
	<p><asp:Label ID="lblMailArchiverCanExtract" runat="server" Text="The tool can take e-mail from:" /></p>
	<ul>
		<li><asp:Label ID="lblExchangeMailbox" runat="server" Text="Exchange mailboxes" /></li>
		<li><asp:Label ID="lblPSTLocal" runat="server" Text="PST files on the server" /></li>
		<li><asp:Label ID="lblPSTNetwork" runat="server" Text="PST files on the network" /></li>
		<li><asp:Label ID="lblLANDETROMailArchiver2" runat="server" Text="LANDETRO Mail Archiver 2 archives" /></li>
		<li><asp:Label ID="lblLANDETROMailEssentials" runat="server" Text="LANDETRO MailEssentials archives" /></li>
	</ul>
	<p><asp:Label ID="lblImportSteps" runat="server" Text="Choose the source, the archive store and the e-mails to import; the tool hands them to the archive as the mail servers' e-mail is." /></p>
	<p><asp:Image ID="imgDiagram" runat="server" onerror="this.style.display='none'" /></p>
	<p><asp:Label ID="lblForMoreHelp" runat="server" /></p>
</asp:Content>
