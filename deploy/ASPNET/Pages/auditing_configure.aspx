<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.auditing_configure" %>
<%-- The SQL Server auditing wizard popup (auditing_configure): every step control of ~/UserControls/audit_*.ascx
     sits in plhWizardStep and the host shows the steps of the mode the opener chose (set up: general, serverselect,
     dbselect, users, dbverify, trace, traceverify, review; ?analyse=true: serverselect, load; ?delete=true:
     serverselect, traceverify). The first request fills the hidden fields from the opener
     (radWindow.Argument.GetConfigXml...) and posts back; Finish closes the window with the audit database. The
     steps after serverselect talk to Microsoft SQL Server through the Store component. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>SQL Server auditing</title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 10px; }
#wizardStep { min-height: 280px; }
#wizardButtons { border-top: 1px solid #7f9db9; padding-top: 8px; text-align: right; }
.title { font-size: 11pt; font-weight: bold; color: #1c3f6e; display: block; margin-bottom: 6px; }
.button_disabled { color: #a0a0a0; }
.editbox_disabled { background: #f0f0f0; }
.error { margin: 6px 0; padding: 6px; border: 1px solid #c00000; background: #fff0f0; color: #c00000; }
.RadGrid table { border-collapse: collapse; min-width: 360px; margin: 6px 0; }
.RadGrid th { text-align: left; background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 3px 5px; font-weight: normal; }
.RadGrid td { padding: 3px 5px; border-bottom: 1px solid #e4e8f0; }
</style>
<script type="text/javascript">
// The RadWindow this page is shown in (null when opened on its own).
function GetRadWindow() {
	if (window.radWindow) return window.radWindow;
	if (window.frameElement && window.frameElement.radWindow) return window.frameElement.radWindow;
	return null;
}
// The database list of the dbselect step highlights the radio button under the mouse.
var ElementInFocus = null;
// Callback chains of the verification steps (dbverify, traceverify, load): their last answer sets finished (Next
// and Back may be used) or DetectedError (Back only); the server has enabled the same buttons in the page's state.
var finished = false, DetectedError = false;
function EnableButton(id) { var b = document.getElementById(id); if (b) { b.disabled = false; b.className = "button"; } }
function UpdateProg() {
	if (finished) { EnableButton("btnNext"); EnableButton("btnPrev"); return; }
	if (DetectedError) { EnableButton("btnPrev"); return; }
	setTimeout(UpdateProg, 300);
}
</script>
</head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<div id="wizardStep">
		<asp:PlaceHolder ID="plhWizardStep" runat="server" />
	</div>
	<asp:Panel ID="ErrorPanel" runat="server" CssClass="error" Visible="false">
		<asp:Image ID="imgError" runat="server" AlternateText="!" />
		<asp:Label ID="lbError" runat="server" />
	</asp:Panel>
	<div id="wizardButtons">
		<asp:Button ID="btnPrev" runat="server" Text="&lt; Back" CssClass="button" OnClick="btnPrev_Click" />
		<asp:Button ID="btnNext" runat="server" Text="Next &gt;" CssClass="button" OnClick="btnNext_Click" />
		<asp:Button ID="btnFinish" runat="server" Text="Finish" CssClass="button" OnClick="btnFinish_Click" />
	</div>
</form>
</body>
</html>
