<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.Browse" %>
<%@ Register Src="~/UserControls/Conversations.ascx" TagPrefix="uc" TagName="Conversations" %>
<%-- Browse (Browse): the archived conversations of the chosen archive store and user. The store combo shows when
     more than one store is visible, the user combo for users with full access or subordinates. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Browse" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The archived e-mail by conversation. Open a conversation to see its e-mails; open an e-mail to read it." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<asp:PlaceHolder ID="plhLists" runat="server">
		<table cellpadding="2" cellspacing="0" style="margin-bottom: 8px">
			<tr>
				<td><asp:Label ID="txtDBList" runat="server" Text="Archive store:" /></td>
				<td><div id="divDb" runat="server"><radT:RadComboBox ID="comboDB" runat="server" AutoPostBack="true" Width="220px" OnSelectedIndexChanged="comboDB_SelectedIndexChanged" /></div></td>
				<td style="padding-left: 12px"><asp:Label ID="txtUserList" runat="server" Text="User:" /></td>
				<td><div id="divUsers" runat="server"><radT:RadComboBox ID="comboUsers" runat="server" AutoPostBack="true" EnableLoadOnDemand="true" AllowCustomText="true" Width="260px" OnSelectedIndexChanged="comboUsers_SelectedIndexChanged" /></div></td>
			</tr>
		</table>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="plhComboFix" runat="server" Visible="false">
		<script type="text/javascript">
		// After the delayed load the combo containers come back hidden: show them again.
		(function () {
			var ids = ["<%= divDb.ClientID %>", "<%= divUsers.ClientID %>"];
			for (var i = 0; i < ids.length; i++) { var d = document.getElementById(ids[i]); if (d) d.style.display = ""; }
		})();
		</script>
	</asp:PlaceHolder>
	<uc:Conversations ID="ConversationsList" runat="server" />
</asp:Content>
