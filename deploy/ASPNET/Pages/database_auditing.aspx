<%@ Page Language="C#" AutoEventWireup="true" Inherits="Pages_database_auditing" %>
<%-- The SQL Server logins for auditing popup (Pages_database_auditing), opened by the archive stores and database
     pool pages when a save changes stores on audited SQL Servers: one server_login control per SQL Server (the
     opener's audit data). The first request fills the hidden fields from the opener (radWindow.Argument.GetConfigXml,
     GetConfigId, GetConfigIndex, GetConfigAudit) and posts back; OK checks each login on its SQL Server (sysadmin
     role) through the Store component, sets up the server's traces and closes the window with the auditing
     settings and the audit data. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>SQL Server logins for auditing</title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 10px; }
#servers { min-height: 240px; }
#buttons { border-top: 1px solid #7f9db9; padding-top: 8px; text-align: right; }
.server { border-bottom: 1px solid #e4e8f0; padding: 6px 0; }
.editbox_disabled { background: #f0f0f0; }
.error { margin: 6px 0; padding: 6px; border: 1px solid #c00000; background: #fff0f0; color: #c00000; }
</style>
<script type="text/javascript">
// The RadWindow this page is shown in (null when opened on its own).
function GetRadWindow() {
	if (window.radWindow) return window.radWindow;
	if (window.frameElement && window.frameElement.radWindow) return window.frameElement.radWindow;
	return null;
}
</script>
</head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<p><asp:Label ID="txtDescription" runat="server" Text="The archive stores changed on these audited SQL Servers: their traces are set up again with a login in the server's sysadmin role." /></p>
	<div id="servers">
		<asp:PlaceHolder ID="PlaceHolder1" runat="server" />
	</div>
	<asp:Panel ID="ErrorPanel" runat="server" CssClass="error" Visible="false">
		<asp:Image ID="imgError" runat="server" AlternateText="!" />
		<asp:Label ID="lbError" runat="server" />
	</asp:Panel>
	<div id="buttons">
		<asp:Button ID="btnOK" runat="server" Text="OK" CssClass="button" OnClick="btnOK_Click" />
		<asp:Button ID="btnCancel" runat="server" Text="Cancel" CssClass="button" OnClick="btnClose_Click" />
	</div>
</form>
</body>
</html>
