<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.auditing_printpreview_warning" %>
<%-- The warning before an unfiltered print view of an audit report (auditing_printpreview_warning):
     ?prntPg=<report number>&<the report's filter and sort>; Continue opens the report's print view with the same
     query string (printingUrl) and closes the warning, Back closes it. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title><%= getPageTitle() %></title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 0; }
.warningText { margin: 14px; padding: 8px; border: 1px solid #c09000; background: #fffbe6; }
.buttons { margin: 0 14px; text-align: right; }
</style>
<script type="text/javascript">
function ContinuePrint() {
	<%= printingUrl %>;
	window.close();
}
</script>
</head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<div class="warningText"><asp:Label ID="lblDescription" runat="server" Text="No filter narrows this report: the print view lists all its rows. Continue?" /></div>
	<div class="buttons">
		<input type="button" class="button" value="<%= getBackText() %>" onclick="window.close();" />
		<input type="button" class="button" value="<%= getContinueText() %>" onclick="ContinuePrint();" />
	</div>
</form>
</body>
</html>
