<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="BradaTro.Web.UserOptions" %>
<%-- Options (UserOptions): the signed-in user's language and the number of results per page, kept in the user's
     profile (Language, ResultsPP). --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Options" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="Your language and how many results a page shows." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<asp:Label ID="txtLanguageLabel" runat="server" CssClass="section" Text="Language" />
	<asp:Label ID="txtLanguageDesc" runat="server" CssClass="sectionDesc" Text="The language of the web interface." />
	<select id="comboLanguages" runat="server" style="width: 220px"></select>
	<asp:Label ID="txtSearchLabel" runat="server" CssClass="section" Text="Results per page" />
	<asp:Label ID="txtSearchDesc" runat="server" CssClass="sectionDesc" Text="How many e-mails a page of search results and lists shows." />
	<select id="comboResultsPP" runat="server" style="width: 80px">
		<option value="10">10</option>
		<option value="25">25</option>
		<option value="50">50</option>
		<option value="100">100</option>
	</select>
	<script type="text/javascript">
	document.getElementById("<%= comboLanguages.ClientID %>").onchange = function () { <%= GetDisplayUnsavedMessageWithExtraNote %> };
	</script>
</asp:Content>
