<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.SearchFolder" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%@ Register Src="~/UserControls/SearchResults.ascx" TagPrefix="uc" TagName="SearchResults" %>
<%-- A saved search folder (SearchFolder, ?folderid=): runs the search kept in the folder's node of the user's
     navigation tree (under folders.aspx) and shows its hits in the results list. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Search folder" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The archived e-mails the saved search finds now." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<script type="text/javascript">
	function openSearchWindow(url) {
		var w = window.open(url, "MailArchiverMessage", "width=820,height=640,resizable=yes,scrollbars=yes,status=yes");
		if (w) w.focus();
	}
	function SetTitle(text) { document.title = text; }
	</script>
	<rad:RadWindowManager ID="WindowManager_Independent" runat="server">
		<Windows>
			<rad:RadWindow ID="mailview_Independent" runat="server" Width="820px" Height="640px" Title="E-mail" />
		</Windows>
	</rad:RadWindowManager>
	<asp:PlaceHolder ID="plhResults" runat="server" Visible="false">
		<div style="margin: 4px 0"><asp:Label ID="txtResultsLabel" runat="server" Text="Results" Font-Bold="true" /></div>
		<uc:SearchResults ID="ResultsList" runat="server" />
	</asp:PlaceHolder>
</asp:Content>
