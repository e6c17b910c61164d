<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.Version" %>
<%-- Product version and build, read from the configuration service. --%>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	Version
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<asp:PlaceHolder ID="plhRoot" runat="server" Visible="false">
		<table>
			<tr><td>Version:</td><td><asp:Label ID="txtVersion" runat="server" /></td></tr>
			<tr><td>Build:</td><td><asp:Label ID="txtBuild" runat="server" /></td></tr>
		</table>
	</asp:PlaceHolder>
</asp:Content>
