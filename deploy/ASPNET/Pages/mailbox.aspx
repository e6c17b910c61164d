<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.Mailbox" %>
<%@ Register Src="~/UserControls/mailbox_folder_results.ascx" TagPrefix="uc" TagName="MailboxFolderResults" %>
<%-- A folder of a mailbox of the navigation tree (Mailbox): mailbox.aspx?path=<account guid>|<folder code>[|<code>...]
     lists the e-mails archived in the folder, filled by the view master's Load request, for the mailbox's owner, users
     with full access and the owner's managers. The loader maps it through the mailbox's hidden node (under store.aspx)
     that the Mailboxes page adds beside the mailbox's tree node. The list must stay six parents below the page
     (plhResults, plhContent, the master's panel and form, the master): the list tells the page to refresh the tree. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Mailbox" />
	<asp:Label ID="txtMailbox" runat="server" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The e-mails archived in this folder. Open an e-mail to read it." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<asp:PlaceHolder ID="plhResults" runat="server"><uc:MailboxFolderResults ID="ResultsList" runat="server" /></asp:PlaceHolder>
	<div style="margin-top: 6px"><asp:Button ID="ClearCache" runat="server" Text="Reload the folders" OnClick="AddButton_Click" /></div>
</asp:Content>
