<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.auditing_useraudittrailview" %>
<%-- The details of one user action (auditing_useraudittrailview), opened from the user audit trail report: the query
     string (Base64, built by the list) carries the user, the action and its id; the action's data (GetUserActionData)
     fill the rows that apply to it, and a search's query comes from auditing_getConfigXml.aspx (flag=action). --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title><%= Title %></title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 10px; }
.viewHeader { font-size: 11pt; font-weight: bold; color: #1c3f6e; margin: 8px 0 4px 0; }
.viewError { margin: 6px 0; padding: 6px; border: 1px solid #c00000; background: #fff0f0; color: #c00000; }
.viewNote { margin: 6px 0; padding: 6px; border: 1px solid #3a6ea5; background: #f0f6ff; }
.viewTable td { padding: 2px 6px 2px 0; vertical-align: top; }
.xmlFrame { width: 100%; height: 200px; border: 1px solid #7f9db9; }
</style>
</head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:PlaceHolder ID="phErrorMsg" runat="server" Visible="false">
		<div class="viewError"><asp:Label ID="lblErrorMsg" runat="server" /></div>
	</asp:PlaceHolder>
	<asp:PlaceHolder ID="phNotificationMsg" runat="server" Visible="false">
		<div class="viewNote"><asp:Label ID="lblNotificationMsg" runat="server" /></div>
	</asp:PlaceHolder>
	<div class="viewHeader"><asp:Label ID="lblDetailsHeader" runat="server" Text="Details" /></div>
	<div style="width: <%= intDetailsTableWidth %>%; border: <%= intDetailDivBorderPx %>px solid #7f9db9; min-height: <%= intDetailsHeight %>px; overflow: auto">
	<table class="viewTable" cellpadding="0" cellspacing="0">
		<tr><td><asp:Label ID="lblDateTime" runat="server" Text="Date/Time:" /></td><td><asp:Label ID="lblDateTimeValue" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblUser" runat="server" Text="User:" /></td><td><asp:Label ID="lbluserValue" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblAction" runat="server" Text="Action:" /></td><td><asp:Label ID="lblActionValue" runat="server" /></td></tr>
		<asp:PlaceHolder ID="phForwardedTo" runat="server" Visible="false"><tr><td><asp:Label ID="lblForwardedTo" runat="server" Text="Forwarded to:" /></td><td><asp:Label ID="lblForwardedToValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phMessageId" runat="server" Visible="false"><tr><td><asp:Label ID="lblMessageId" runat="server" Text="Message ID:" /></td><td><asp:Label ID="lblMessageIdValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phLinkToEmail" runat="server" Visible="false"><tr><td><asp:Label ID="lbllinkToEmail" runat="server" Text="E-mail:" /></td><td><asp:Label ID="lblLinkToEmailValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phPageNo" runat="server" Visible="false"><tr><td><asp:Label ID="lblPageNumber" runat="server" Text="Page number:" /></td><td><asp:Label ID="lblPageNumberValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phUserSearchedFor" runat="server" Visible="false"><tr><td><asp:Label ID="lblUserSearchedFor" runat="server" Text="User searched for:" /></td><td><asp:Label ID="lblUserSearchedForValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phNoOfAccRet" runat="server" Visible="false"><tr><td><asp:Label ID="lblNoOfAccRet" runat="server" Text="Accounts returned:" /></td><td><asp:Label ID="lblNoOfAccRetValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phAttachementName" runat="server" Visible="false"><tr><td><asp:Label ID="lblAttachmentName" runat="server" Text="Attachment:" /></td><td><asp:Label ID="lblAttachementNameValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phLabel" runat="server" Visible="false"><tr><td><asp:Label ID="lblLabel" runat="server" Text="Label:" /></td><td><asp:Label ID="lblLabelValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phArchiveStore" runat="server" Visible="false"><tr><td><asp:Label ID="lblArchiveStore" runat="server" Text="Archive store:" /></td><td><asp:Label ID="lblArchiveStoreValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phReturenedEmails" runat="server" Visible="false"><tr><td><asp:Label ID="lblReturnedEmails" runat="server" Text="E-mails returned:" /></td><td><asp:Label ID="lblReturnedEmailsValue" runat="server" /></td></tr></asp:PlaceHolder>
	</table>
	</div>
	<asp:PlaceHolder ID="phFilterQry" runat="server">
		<div class="viewHeader"><asp:Label ID="lblFilter_Query_AttachmentsHeader" runat="server" Text="Search query" /></div>
		<iframe id="frmXml" class="xmlFrame" src="<%= strXmlUrl %>" frameborder="0"></iframe>
	</asp:PlaceHolder>
	<p style="text-align: right"><input type="button" class="button" value="<%= OKButtonText %>" onclick="window.close();" /></p>
</form>
</body>
</html>
