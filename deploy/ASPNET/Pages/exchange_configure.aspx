<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.exchange_configure" %>
<%-- The folder rule wizard popup of the user mailbox synchronization (exchange_configure): every step control of
     ~/UserControls/exch_*.ascx sits in plhWizardStep and the host shows one step at a time (general, folders,
     users, review). The first request fills the hidden fields from the opener (radWindow.Argument.GetConfigXml...)
     and posts back; Finish closes the window with the rule (Base64 XML). --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title><%= GetPageTitle() %></title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 10px; }
#wizardStep { min-height: 300px; }
#wizardButtons { border-top: 1px solid #7f9db9; padding-top: 8px; text-align: right; }
.button_disabled { color: #a0a0a0; }
.editbox_disabled { background: #f0f0f0; }
.summary { margin-top: 10px; padding: 6px; border: 1px solid #7f9db9; background: #f8f8f8; }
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
	<div id="wizardStep">
		<asp:PlaceHolder ID="plhWizardStep" runat="server" />
	</div>
	<asp:Panel ID="ErrorPanel" runat="server" CssClass="error" Visible="false">
		<asp:Image ID="imgError" runat="server" AlternateText="!" />
		<asp:Label ID="lbError" runat="server" />
	</asp:Panel>
	<div id="wizardButtons">
		<asp:Button ID="btnPrev" runat="server" Text="&lt; Back" CssClass="button" />
		<asp:Button ID="btnNext" runat="server" Text="Next &gt;" CssClass="button" />
		<asp:Button ID="btnFinish" runat="server" Text="Finish" CssClass="button" />
	</div>
</form>
</body>
</html>
