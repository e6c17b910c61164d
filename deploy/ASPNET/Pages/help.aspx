<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.Help" %>
<%-- Help (Help): the help contents in a frame, the administrator's or the user's, in the language of the user's
     profile where the site has it, else in English. The loader passes help.aspx from any folder straight here. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>LANDETRO Mail Archiver Help</title>
<style type="text/css">
html, body { height: 100%; margin: 0; font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; }
#pageHeader { height: 30px; background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 0 10px; }
#pageHeader .title { float: left; font-size: 12pt; font-weight: bold; color: #1c3f6e; padding-top: 6px; }
#pageHeader .link { float: right; padding-top: 9px; }
#helpContent { position: absolute; top: 31px; left: 0; right: 0; bottom: 0; }
#helpContent iframe { width: 100%; height: 100%; border: 0; }
</style>
<script type="text/javascript">
function OpenHelpInNewWindow() {
	var w = window.open(document.getElementById("HelpContentFrame").getAttribute("src"), "MailArchiverHelpWindow", "width=800,height=600,resizable=yes,scrollbars=yes");
	if (w) w.focus();
	return false;
}
</script>
</head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<div id="pageHeader">
		<div class="title">Help</div>
		<div class="link"><a href="#" onclick="return OpenHelpInNewWindow();">Open the help in a new window</a></div>
	</div>
	<div id="helpContent">
		<iframe id="HelpContentFrame" runat="server" frameborder="0"></iframe>
	</div>
</form>
</body>
</html>
