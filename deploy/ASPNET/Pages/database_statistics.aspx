<%@ Page Language="C#" AutoEventWireup="true" Inherits="Pages_database_statistics" %>
<%-- The statistics popup of an archive store (Pages_database_statistics, opened by databases.aspx's Statistics as
     database_statistics.aspx): the first request fills the hidden fields from the opener (GetConfigXml: the store,
     GetConfigIndex: its index folder) and posts back; the page then asks the Store (GetDbStats) and Search (IndexInfo). --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>Archive store statistics</title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 10px; }
.WarningBox { margin: 6px 0; padding: 6px; border: 1px solid #c00000; background: #fff0f0; color: #c00000; }
#stats span { display: block; margin: 3px 0; }
#buttons { border-top: 1px solid #7f9db9; padding-top: 8px; text-align: right; }
</style>
<script type="text/javascript">
function GetRadWindow() {
	if (window.radWindow) return window.radWindow;
	if (window.frameElement && window.frameElement.radWindow) return window.frameElement.radWindow;
	return null;
}
function ResizeRAdWin() { }
</script>
</head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="lblWarning" runat="server" Visible="false" />
	<div id="stats">
		<asp:Label ID="lbConnName" runat="server" />
		<asp:Label ID="lbDbType" runat="server" />
		<asp:Label ID="lbServer" runat="server" />
		<asp:Label ID="lbDBName" runat="server" />
		<asp:Label ID="lbCreationDate" runat="server" />
		<asp:Label ID="lbDBSize" runat="server" />
		<asp:Label ID="lbNoArcEmls" runat="server" />
		<asp:Label ID="lbFirstDate" runat="server" />
		<asp:Label ID="lbLastDate" runat="server" />
		<asp:Label ID="lbBinPath" runat="server" Visible="false" />
		<asp:Label ID="lbBinSize" runat="server" Visible="false" />
		<asp:Label ID="lbIndex" runat="server" />
		<asp:Label ID="lbIndexSize" runat="server" />
		<asp:Label ID="lbIndexedEmails" runat="server" />
		<asp:Label ID="lbVisible" runat="server" />
		<asp:Label ID="lbReadOnly" runat="server" />
	</div>
	<div id="buttons">
		<asp:Button ID="btnClose" runat="server" Text="Close" CssClass="button" OnClick="btnClose_Click" />
	</div>
</form>
</body>
</html>
