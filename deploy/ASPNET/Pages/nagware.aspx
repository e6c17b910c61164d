<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.nagware" %>
<%-- The licence reminder (nagware), the popup the navigation frame opens when the licence check asks for it: the
     evaluation's days left, its end, or the grace period of a licence above its user limit, each for the
     administrator (with the extend-evaluation and buy-now buttons) or for other users. What shows follows the
     licence (the code-behind's CheckLicense); nothing here decides it. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml" dir="<%= dir %>">
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title><%= title %></title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 0; }
#pageHeader { background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 8px 10px; font-size: 12pt; font-weight: bold; color: #1c3f6e; }
#notice { padding: 10px; }
#notice p { margin: 0 0 8px 0; }
.expires { font-weight: bold; }
#buttons { padding: 6px 10px; }
</style>
<script type="text/javascript">
function CloseWindow() { window.close(); }
</script>
</head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<div id="pageHeader"><%= title %></div>
	<div id="notice">
		<asp:PlaceHolder ID="plhEvalPer" runat="server">
			<p><%= thanks %></p><p class="expires"><%= expires %></p><p><%= lickeynote %></p><p><%= butexplain %></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhEvalPerNFR" runat="server">
			<p><%= thanks %></p><p class="expires"><%= expires %></p><p><%= contactreseller %></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plh5EvalPer" runat="server">
			<p><%= evalexpiresshortly %></p><p class="expires"><%= expires %></p><p><%= whenmastops %></p><p><%= butexplain %></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plh5EvalPerNFR" runat="server">
			<p><%= evalexpiresshortly %></p><p class="expires"><%= expires %></p><p><%= whenmastops %></p><p><%= contactreseller %></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhNonAdmin" runat="server">
			<p class="expires"><%= expires %></p><p><%= whenmastops %></p><p><%= plscontactsa %></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhExpired" runat="server">
			<p><%= maexpiredexplain %></p><p><%= butexplain %></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhExpiredNFR" runat="server">
			<p><%= maexpiredexplain %></p><p><%= contactreseller %></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhGracePPer" runat="server" Visible="false">
			<p class="expires"><%= expires %></p><p><%= whenmagpstops %></p><p><%= butexplain %></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhGracePerNFR" runat="server" Visible="false">
			<p class="expires"><%= expires %></p><p><%= whenmagpstops %></p><p><%= contactreseller %></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhExpiredGP" runat="server" Visible="false">
			<p><%= magpexpiredexplain %></p><p><%= butexplain %></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhExpiredGPNFR" runat="server" Visible="false">
			<p><%= magpexpiredexplain %></p><p><%= contactreseller %></p>
		</asp:PlaceHolder>
	</div>
	<asp:PlaceHolder ID="plhButtons" runat="server">
		<div id="buttons" style="text-align: <%= align %>"><asp:PlaceHolder ID="plhButtonSpacer" runat="server" /></div>
	</asp:PlaceHolder>
</form>
</body>
</html>
