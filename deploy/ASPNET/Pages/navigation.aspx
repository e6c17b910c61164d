<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.Navigation" %>
<%-- The navigation frame (Navigation): the signed-in user, the navigation tree of the user's profile (or of
     XMLPath) and the content frame, which opens the page given as query, or the home page of the user's role. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>LANDETRO Mail Archiver</title>
<style type="text/css">
html, body { height: 100%; margin: 0; font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; }
#top { height: 32px; background: #3a6ea5; color: #ffffff; }
#top .product { font-size: 11pt; font-weight: bold; padding: 7px 10px; float: left; }
#top .user { float: right; padding: 9px 10px; }
#top a { color: #ffffff; }
#tree { position: absolute; top: 32px; left: 0; bottom: 0; width: 230px; overflow: auto; border-right: 1px solid #7f9db9; background: #f7f9fc; padding-top: 6px; }
#tree a { color: #000000; text-decoration: none; }
#tree a:hover { text-decoration: underline; }
#content { position: absolute; top: 32px; left: 231px; right: 0; bottom: 0; }
#content iframe { width: 100%; height: 100%; border: 0; }
</style>
<script type="text/javascript">
function readCookie(name) {
	var parts = document.cookie.split(";");
	for (var i = 0; i < parts.length; i++) {
		var c = parts[i].replace(/^\s+/, "");
		if (c.indexOf(name + "=") == 0) return decodeURIComponent(c.substring(name.length + 1));
	}
	return null;
}
function createCookie(name, value, days) {
	var expires = new Date(new Date().getTime() + days * 24 * 60 * 60 * 1000);
	document.cookie = name + "=" + encodeURIComponent(value) + "; expires=" + expires.toUTCString() + "; path=/";
}
// The licence reminder.
function openNGWin() {
	window.open("nagware.aspx", "MailArchiverLicence", "width=520,height=420,resizable=yes,scrollbars=yes");
}
// Opens the page given as query (by main.aspx) in the content frame; otherwise the home page stays.
function Load() {
	var query = location.search.length > 1 ? decodeURIComponent(location.search.substring(1)) : "";
	if (query.length == 0) return;
	var appPath = "<%= Request.ApplicationPath.TrimEnd('/') %>/";
	if (query.toLowerCase().indexOf(appPath.toLowerCase()) == 0) query = query.substring(appPath.length);
	if (query.length > 0 && !/^(javascript|data|vbscript):/i.test(query) && query.indexOf("//") < 0)
		window.frames["ContentFrame"].location.replace(query);
}
// The content pages' requests to the tree. AjaxAction('Refresh') builds the tree again (the code-behind's Refresh):
// the page is fetched anew and its tree and form state are taken over, while the content frame stays where it is.
function AjaxAction(arg) {
	if (arg != "Refresh" || !window.XMLHttpRequest || !window.DOMParser) return;
	var x = new XMLHttpRequest();
	x.open("GET", location.pathname, true);
	x.onreadystatechange = function () {
		if (x.readyState != 4 || x.status != 200) return;
		var doc = new DOMParser().parseFromString(x.responseText, "text/html");
		var tree = doc.getElementById("tree"), f = document.forms[0], g = doc.forms[0];
		if (!tree || !f || !g) return;
		document.getElementById("tree").innerHTML = tree.innerHTML;
		for (var i = 0; i < g.elements.length; i++) {
			var e = g.elements[i];
			if (e.type == "hidden" && e.name && f.elements[e.name]) f.elements[e.name].value = e.value;
		}
	};
	x.send(null);
}
// The tree built again and the page given (a tree URL, e.g. a new search folder) opened in the content frame.
function RefreshAndOpenDirect(url) {
	AjaxAction("Refresh");
	if (url && !/^(javascript|data|vbscript):/i.test(url) && url.indexOf("//") < 0)
		window.frames["ContentFrame"].location.href = url;
}
// A mailbox folder that is no longer archived: the tree built again and its mailbox opened instead.
function SelectParentMailboxNode() {
	var m = /[?&]path=([^|&%]*)/.exec(window.frames["ContentFrame"].location.search);
	AjaxAction("Refresh");
	if (m) window.frames["ContentFrame"].location.href = "mailboxroot.aspx?path=" + m[1];
}
</script>
</head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<div id="top">
		<div class="product">LANDETRO Mail Archiver</div>
		<div class="user"><asp:Label ID="txtWelcomeUser" runat="server" /> | <a href="main.aspx?logoff=true" target="_top">Log off</a></div>
	</div>
	<div id="tree">
		<radT:RadTreeView ID="RadTreeView1" runat="server" OnNodeExpand="RadTreeView1_NodeExpand" />
		<div style="display: none"><asp:Label ID="txtWelcomeUser2" runat="server" /></div>
	</div>
	<div id="content">
		<iframe id="ContentFrame" name="ContentFrame" src="<%= GetDefaultNode() %>" frameborder="0"></iframe>
	</div>
</form>
</body>
</html>
