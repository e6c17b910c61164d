<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.mailboxroot" %>
<%-- A mailbox of the navigation tree (mailboxroot): mailboxroot.aspx?path=<account guid> shows the account's archived
     folders (from the folder labels of its e-mail), filled by the view master's Load request; a folder opens its
     e-mail (mailbox.aspx?path=<guid>|<folder>...). mailboxroot.aspx?guid=<guid> is the popup form that picks a
     folder for a search. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Mailbox" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<asp:Label ID="txtDescription" runat="server" Text="The archived folders of the mailbox. Open a folder to see its e-mail." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<script type="text/javascript">
	// A folder opens its e-mail in this frame; in the popup it hands its path to the opener's search.
	function ProcessClientClick(node) { if (node.Value) window.location.href = node.Value; return false; }
	function ProcessClientClick2(node) { if (window.opener && typeof(window.opener.SetFolder) == 'function') window.opener.SetFolder(node.Value); window.close(); return false; }
	</script>
	<asp:Label ID="lblNoFolders" runat="server" Visible="false" />
	<asp:PlaceHolder ID="plhMailboxFolders" runat="server">
		<radT:RadTreeView ID="RadTreeView1" runat="server" BeforeClientClick="ProcessClientClick" OnNodeClick="NodeServerEvent" />
	</asp:PlaceHolder>
</asp:Content>
