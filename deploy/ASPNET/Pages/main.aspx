<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.Main" %>
<%-- The frame page the loader opens after sign-in (Main): one frame with navigation.aspx, which gets the page
     first asked for as its query. main.aspx?logoff=true signs the user off and shows the log-off note instead. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Frameset//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-frameset.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>LANDETRO Mail Archiver</title>
<asp:PlaceHolder ID="plhFrameScript" runat="server">
<script type="text/javascript">
// The archive always runs as the top window.
if (window.top != window.self) window.top.location.replace(window.self.location.href);
</script>
</asp:PlaceHolder>
</head>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<asp:PlaceHolder ID="plhFrames" runat="server">
<frameset rows="*" border="0" frameborder="0" framespacing="0">
	<frame id="NavigationFrame" runat="server" name="NavigationFrame" frameborder="0" scrolling="no" noresize="noresize" />
</frameset>
</asp:PlaceHolder>
<asp:PlaceHolder ID="plhLogoffBody" runat="server" Visible="false">
<body style="font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt;">
<form id="Form1" runat="server">
	<div style="width: 480px; margin: 60px auto; border: 1px solid #7f9db9; padding: 12px;">
		<asp:PlaceHolder ID="plhLogoff" runat="server">
			<p><asp:Label ID="txtUserNote" runat="server" /></p>
			<p><asp:Label ID="txtLogoffNote" runat="server" Text="Close the browser window to end your session, or sign in again." /></p>
			<p><asp:HyperLink ID="hlLoginChange" runat="server" NavigateUrl="#" Text="Sign in again" /></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhChangeFailed" runat="server" Visible="false">
			<p><asp:Label ID="txtChangeFailed" runat="server" Text="Sign in as another user failed." /></p>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhChangeOk" runat="server" Visible="false">
			<p><asp:Label ID="txtChanged" runat="server" /></p>
		</asp:PlaceHolder>
	</div>
</form>
</body>
</asp:PlaceHolder>
</html>
