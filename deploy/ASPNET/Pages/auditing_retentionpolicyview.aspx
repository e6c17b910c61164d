<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.auditing_retentionpolicyview" %>
<%-- The details of one retention run (auditing_retentionpolicyview), opened from a row of the retention audit
     report: ?<base64 of the row's date, archive store, policy and deleted count>; the policy's rules as they were
     at the run are read from the audit database (GetRetentionRule) and shown as the policy summary. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title><%= Title %></title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 0; }
.header { background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 4px 8px; font-weight: bold; color: #1c3f6e; }
.details { margin: 6px 8px; }
.details td { padding: 2px 4px; vertical-align: top; }
.details td.label { color: #404040; white-space: nowrap; }
.policy { margin: 6px 8px; padding: 4px; border: 1px solid #e4e8f0; min-height: <%= intContentHeight %>px; }
.printError { margin: 6px 8px; padding: 6px; border: 1px solid #c00000; background: #fff0f0; color: #c00000; }
.buttons { margin: 8px; text-align: right; }
</style>
</head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:PlaceHolder ID="phErrorMsg" runat="server" Visible="false">
		<div class="printError"><asp:Label ID="lblErrorMsg" runat="server" /></div>
	</asp:PlaceHolder>
	<div class="header"><asp:Label ID="lblDetailsHeader" runat="server" Text="Retention run" /></div>
	<table class="details" cellpadding="0" cellspacing="0">
		<tr><td class="label"><asp:Label ID="lblDate" runat="server" Text="Date:" /></td><td><asp:Label ID="lblDateValue" runat="server" /></td></tr>
		<tr><td class="label"><asp:Label ID="lblArchiveStore" runat="server" Text="Archive store:" /></td><td><asp:Label ID="lblArchiveStoreValue" runat="server" /></td></tr>
		<tr><td class="label"><asp:Label ID="lblRetentionPolicy" runat="server" Text="Retention policy:" /></td><td><asp:Label ID="lblRetentionPolicyValue" runat="server" /></td></tr>
		<tr><td class="label"><asp:Label ID="lblDeletedEmails" runat="server" Text="E-mails deleted:" /></td><td><asp:Label ID="lblDeletedEmailsValue" runat="server" /></td></tr>
	</table>
	<div class="header"><asp:Label ID="lblRetentionPolicyHeader" runat="server" Text="Retention policy at the run" /></div>
	<div class="policy"><asp:Label ID="lblRetentionPolicyDetail" runat="server" /></div>
	<div class="buttons"><input type="button" class="button" value="<%= OKButtonText %>" onclick="window.close();" /></div>
</form>
</body>
</html>
