<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.auditing_configmanagementview" %>
<%-- The details of one configuration change (auditing_configmanagementview), opened from a row of the configuration
     changes report: the query string (Base64, built by the list) carries the date, the user, the section and the
     change's id; the section's settings before and after the change come from auditing_getConfigXml.aspx. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title><%= Title %></title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 10px; }
.viewHeader { font-size: 11pt; font-weight: bold; color: #1c3f6e; margin: 8px 0 4px 0; }
.viewError { margin: 6px 0; padding: 6px; border: 1px solid #c00000; background: #fff0f0; color: #c00000; }
.viewTable td { padding: 2px 6px 2px 0; vertical-align: top; }
.xmlFrame { width: 100%; height: 180px; border: 1px solid #7f9db9; }
</style>
</head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:PlaceHolder ID="phErrorMsg" runat="server" Visible="false">
		<div class="viewError"><asp:Label ID="lblErrorMsg" runat="server" /></div>
	</asp:PlaceHolder>
	<div class="viewHeader"><asp:Label ID="lblDetailsHeader" runat="server" Text="Details" /></div>
	<table class="viewTable" cellpadding="0" cellspacing="0">
		<tr><td><asp:Label ID="lblDateTime" runat="server" Text="Date/Time:" /></td><td><asp:Label ID="lblDateTimeValue" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblChangesMadeByUser" runat="server" Text="Changes made by:" /></td><td><asp:Label ID="lblChangesMadeByUserValue" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblConfigurationSection" runat="server" Text="Configuration section:" /></td><td><asp:Label ID="lblConfigurationSectionValue" runat="server" /></td></tr>
	</table>
	<div class="viewHeader"><asp:Label ID="lblOldSettingsHeader" runat="server" Text="Settings before the change" /></div>
	<iframe id="frmPrevXml" class="xmlFrame" src="<%= strPrevXmlUrl %>" frameborder="0"></iframe>
	<div class="viewHeader"><asp:Label ID="lblNewSettingsHeader" runat="server" Text="Settings after the change" /></div>
	<iframe id="frmNewXml" class="xmlFrame" src="<%= strNewXmlUrl %>" frameborder="0"></iframe>
	<p style="text-align: right"><input type="button" class="button" value="<%= OKButtonText %>" onclick="window.close();" /></p>
</form>
</body>
</html>
