<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="BradaTro.Web.outlookconnector" %>
<%-- Outlook Connector (outlookconnector): the Outlook add-in's installer (appSetting OutlookConnectorPath, else
     ~/Outlook/MAR6OutlookConnector.exe) with its version and build, to download. Administrators also choose whether
     other users see the page (CSOther.DisplayOCNode) and save it with the master's Save; other users get the page
     with the view master. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="lblTitle" runat="server" Text="Outlook Connector" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="lblDescription" runat="server" Text="The Outlook add-in that shows the archived e-mail in Outlook." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<table cellpadding="3" cellspacing="0">
		<tr><td style="width: 140px"><asp:Label ID="lblProductLabel" runat="server" Text="Product:" /></td><td><asp:Label ID="lblProductName" runat="server" Text="LANDETRO Mail Archiver Outlook Connector" /></td></tr>
		<tr><td><asp:Label ID="lblVersionLabel" runat="server" Text="Version:" /></td><td><asp:Label ID="lblVersion" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblBuildLabel" runat="server" Text="Build:" /></td><td><asp:Label ID="lblBuild" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblDownloadLabel" runat="server" Text="Download:" /></td><td><asp:HyperLink ID="lnkDownload" runat="server" Text="Outlook Connector installer" /></td></tr>
	</table>
	<p><asp:Label ID="lblForMoreInfo" runat="server" /></p>
	<asp:PlaceHolder ID="plhPageOptions" runat="server">
		<asp:Label ID="lblPageOptions" runat="server" CssClass="section" Text="Page options" />
		<asp:Label ID="lblPageAvailableTo" runat="server" CssClass="sectionDesc" Text="This page is shown to:" />
		<asp:RadioButton ID="optAdminOnly" runat="server" GroupName="PageAvailableTo" Text="Administrators only" Checked="true" /><br />
		<asp:RadioButton ID="optAllUsers" runat="server" GroupName="PageAvailableTo" Text="All users" />
	</asp:PlaceHolder>
</asp:Content>
