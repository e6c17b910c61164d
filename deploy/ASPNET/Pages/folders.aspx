<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.Folders" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Saved search folders (Folders): the user's search folders (the SFHolder nodes of the navigation tree); a
     folder's name opens it (searchfolder.aspx), Edit opens its search in search.aspx (?fid=), Delete removes it. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Search folders" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="Your saved searches. Save a search from the search page." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<rad:RadGrid ID="FoldersList" runat="server" AutoGenerateColumns="false"
		OnItemDataBound="FoldersList_ItemDataBound" OnItemCommand="FoldersList_ItemCommand">
		<MasterTableView AutoGenerateColumns="false" NoMasterRecordsText="No search folders.">
			<Columns>
				<rad:GridTemplateColumn HeaderText="">
					<ItemTemplate><asp:LinkButton ID="butEdit" runat="server" CommandName="Edit" CommandArgument='<%# Eval("FolderId") %>' Text="Edit" /></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="">
					<ItemTemplate><asp:LinkButton ID="butDelete" runat="server" CommandName="Delete" CommandArgument='<%# Eval("FolderId") %>' Text="Delete" OnClientClick="return confirm('Delete this search folder?');" /></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Search folder">
					<ItemTemplate><asp:Label ID="txtFolderName" runat="server" style="cursor: pointer" /></ItemTemplate>
				</rad:GridTemplateColumn>
			</Columns>
		</MasterTableView>
	</rad:RadGrid>
</asp:Content>
