<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.Search" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%@ Register Src="~/UserControls/SimpleSearch.ascx" TagPrefix="uc" TagName="SimpleSearch" %>
<%@ Register Src="~/UserControls/AdvancedSearch.ascx" TagPrefix="uc" TagName="AdvancedSearch" %>
<%@ Register Src="~/UserControls/SearchResults.ascx" TagPrefix="uc" TagName="SearchResults" %>
<%-- Search (Search): the simple search (words and a date range) or the advanced search (conditions, stores, user,
     label); the search runs through the Search component (SearchQuery) and its hits show in the results list, each
     opening the message view. Either search can be saved as a search folder (searchfolder.aspx, under folders.aspx);
     ?fid= opens a saved folder's search for editing. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Search" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="Find archived e-mails by their words, dates, people and labels; save a search as a search folder." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<script type="text/javascript">
	// A hit of the results list opens in the message view popup; the help and mailbox tree popups are RadWindows.
	function openSearchWindow(url) {
		var w = window.open(url, "MailArchiverMessage", "width=820,height=640,resizable=yes,scrollbars=yes,status=yes");
		if (w) w.focus();
	}
	function openHelp(url) { radopen(url, "help_Independent"); }
	function openMailboxTree(url) { return radopen(url, "mailboxtree_Independent"); }
	function HideMessage() { var m = document.getElementById("message"); if (m) m.style.display = "none"; }
	function SetTitle(text) { document.title = text; }
	function toggleOptions(show) {
		document.getElementById("searchOptions").style.display = show ? "" : "none";
		document.getElementById("optionsShown").style.display = show ? "" : "none";
		document.getElementById("optionsHidden").style.display = show ? "none" : "";
	}
	</script>
	<rad:RadWindowManager ID="WindowManager_Independent" runat="server">
		<Windows>
			<rad:RadWindow ID="mailview_Independent" runat="server" Width="820px" Height="640px" Title="E-mail" />
			<rad:RadWindow ID="help_Independent" runat="server" Width="600px" Height="480px" Title="Help" />
			<rad:RadWindow ID="mailboxtree_Independent" runat="server" Modal="true" Width="400px" Height="420px" Title="Folders" />
		</Windows>
	</rad:RadWindowManager>
	<div id="optionsShown">
		<asp:Label ID="txtSearchLabel1" runat="server" Text="Search" />
		<a href="javascript:toggleOptions(false)"><asp:Label ID="txtSearchLabelHide" runat="server" Text="(hide)" /></a>
	</div>
	<div id="optionsHidden" style="display: none">
		<asp:Label ID="txtSearchLabel2" runat="server" Text="Search" />
		<a href="javascript:toggleOptions(true)"><asp:Label ID="txtSearchLabelShow" runat="server" Text="(show)" /></a>
	</div>
	<div id="searchOptions" style="margin: 6px 0 10px 0">
		<uc:SimpleSearch ID="SimpleOptions" runat="server" />
		<uc:AdvancedSearch ID="AdvancedOptions" runat="server" Visible="false" />
		<asp:Label ID="txtFolderConditionError" runat="server" Visible="false" ForeColor="#c00000" Text="Choose a folder for each folder condition." />
	</div>
	<div style="display: none">
		<asp:Label ID="txtHelpTitle" runat="server" Text="Search" />
		<asp:Label ID="txtHelpText" runat="server" Text="Words in the simple search are looked up in the whole e-mail; raw: passes the rest to the search engine as it is." />
	</div>
	<asp:PlaceHolder ID="plhResults" runat="server" Visible="false">
		<div style="margin: 4px 0"><asp:Label ID="txtResultsLabel" runat="server" Text="Results" Font-Bold="true" /></div>
		<uc:SearchResults ID="ResultsList" runat="server" />
	</asp:PlaceHolder>
</asp:Content>
