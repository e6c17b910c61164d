<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.datasourceswizard" %>
<%-- The mail-server (data source) wizard popup (datasourceswizard): every step control of ~/UserControls/ds_*.ascx
     sits in plhWizardStep and the host shows the steps of the chosen server type (Exchange: general, exchange,
     config, verify, review; IMAP: general, config, verify, review). The first request fills the hidden fields from
     the opener (radWindow.Argument.GetConfigXml...) and posts back; Finish closes the window with the location. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>Mail server</title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 10px; }
#wizardStep { min-height: 280px; }
#wizardButtons { border-top: 1px solid #7f9db9; padding-top: 8px; text-align: right; }
.button_disabled { color: #a0a0a0; }
.error { margin: 6px 0; padding: 6px; border: 1px solid #c00000; background: #fff0f0; color: #c00000; }
</style>
<script type="text/javascript">
// The RadWindow this page is shown in (null when opened on its own).
function GetRadWindow() {
	if (window.radWindow) return window.radWindow;
	if (window.frameElement && window.frameElement.radWindow) return window.frameElement.radWindow;
	return null;
}
// The verify step's callback sets finished (Next and Back may be used) or DetectedError (Back only); the server has
// enabled the same buttons in the page's state.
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
