<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/view.master" Inherits="BradaTro.Web.AccountList" %>
<%@ Register Src="~/UserControls/Accounts.ascx" TagPrefix="uc" TagName="Accounts" %>
<%-- Account list (AccountList): the archived accounts of the chosen archive store with their e-mail counts; all
     accounts for users with full access, else the user's own and the subordinates'. The store combo shows when
     more than one store is visible. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Account list" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The archived accounts and the number of e-mails archived for each." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<asp:PlaceHolder ID="plhLists" runat="server">
		<table cellpadding="2" cellspacing="0" style="margin-bottom: 8px">
			<tr>
				<td><asp:Label ID="txtDBList" runat="server" Text="Archive store:" /></td>
				<td><div id="divDb" runat="server"><radT:RadComboBox ID="comboDB" runat="server" AutoPostBack="true" Width="220px" OnSelectedIndexChanged="comboDB_SelectedIndexChanged" /></div></td>
			</tr>
		</table>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="plhComboFix" runat="server" Visible="false">
		<script type="text/javascript">
		// After the delayed load the combo container comes back hidden: show it again.
		(function () { var d = document.getElementById("<%= divDb.ClientID %>"); if (d) d.style.display = ""; })();
		</script>
	</asp:PlaceHolder>
	<uc:Accounts ID="AccountsGrid" runat="server" />
</asp:Content>
