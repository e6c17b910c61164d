<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.MailView" %>
<%@ Register Src="~/UserControls/Conversations.ascx" TagPrefix="uc" TagName="Conversations" %>
<%-- The message view popup (MailView): mailview.aspx?id=<message id>&connectionId=<store guid>[&print=...].
     Header fields and attachments are filled by the page; the body is loaded from body.aspx into the iframe
     (print mode: inline) and labels and folders are written by the startup scripts. The toolbar opens one panel
     at a time (headers, conversation, forward, labels, delete, not spam) through the Ajax panel. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>Message</title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 0; }
body.mailviewBodyPrint { margin: 10px; }
#toolbar { background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 4px 6px; }
#toolbar td { padding: 0 3px; }
#toolbar img { cursor: pointer; min-width: 16px; min-height: 16px; border: 1px solid transparent; padding: 2px 4px; color: #1c3f6e; }
#toolbar img:hover { border-color: #7f9db9; background: #ffffff; }
.warning { display: block; margin: 6px 10px; padding: 6px; border: 1px solid #c00000; background: #fff0f0; color: #c00000; }
#headerTable { margin: 6px 10px; }
#headerTable td { padding: 2px 4px; vertical-align: top; }
#headerTable td.label { color: #404040; white-space: nowrap; }
.subject { font-size: 11pt; font-weight: bold; }
#panel { margin: 4px 10px; border: 1px solid #7f9db9; background: #f7f9fc; display: none; }
#panel .panelTitle { background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 3px 6px; font-weight: bold; }
#panel .panelTitle a { float: right; font-weight: normal; }
#panel .panelBody { padding: 6px; max-height: 220px; overflow: auto; }
.attachments { margin: 4px 10px; }
.attachments a { margin-right: 12px; }
#bodyArea { margin: 6px 10px; border-top: 1px solid #7f9db9; }
#bodyArea iframe { width: 100%; height: 420px; border: 0; }
</style>
<script type="text/javascript">
// The controls are not in a naming container: their client ids are their ids.
var ajaxPanelId = "AjaxPanel1";
// Opens the panel of a toolbar button; its contents come from the server (AjaxPanel1_AjaxRequest).
function TogglePanel(name) {
	var panel = document.getElementById("panel");
	if (!name) { panel.style.display = "none"; return; }
	panel.style.display = "block";
	var loading = document.getElementById("LoadingPanel1");
	if (loading) loading.style.display = "block";
	window[ajaxPanelId].AjaxRequest(name);
}
function DisplayLabels(text) {
	var row = document.getElementById("plhLabels");
	document.getElementById("repLabels").innerHTML = text;
	if (row) row.style.display = text.length > 0 ? "" : "none";
}
function DisplayFolders(text) {
	var row = document.getElementById("plhFolders");
	document.getElementById("repFolders").innerHTML = text;
	if (row) row.style.display = text.length > 0 ? "" : "none";
}
// Inline images of the body (cid: references) point at their attachments.
function ReplaceInlineImages(doc) {
	if (typeof (inlineImagesKeys) == "undefined" || !doc) return;
	var images = doc.getElementsByTagName("img");
	for (var i = 0; i < images.length; i++) {
		var src = images[i].getAttribute("src");
		for (var k = 0; k < inlineImagesKeys.length; k++)
			if (src == inlineImagesKeys[k]) images[i].src = inlineImagesUrls[k];
	}
}
function DisplayBodyIFrame(url) {
	var frame = document.getElementById("ContentDiv");
	if (!frame) return;
	frame.onload = function () { try { ReplaceInlineImages(frame.contentWindow.document); } catch (e) { } };
	frame.src = url;
}
function DisplayBody(target, url) {
	var element = typeof (target) == "string" ? document.getElementById(target) : target;
	var request = new XMLHttpRequest();
	request.onreadystatechange = function () {
		if (request.readyState == 4 && element) { element.innerHTML = request.responseText; ReplaceInlineImages(document); if (location.search.indexOf("print=force") >= 0) window.print(); }
	};
	request.open("GET", url, true);
	request.send(null);
}
</script>
</head>
<body id="Body" runat="server">
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:PlaceHolder ID="plhToolbar" runat="server">
		<div id="toolbar">
			<table cellpadding="0" cellspacing="0"><tr>
				<td><asp:Image ID="imgViewHeaders" runat="server" AlternateText="Headers" ToolTip="Internet headers" onclick="TogglePanel('HeadersPanel')" /></td>
				<td><asp:Image ID="imgConversation" runat="server" AlternateText="Conversation" ToolTip="The e-mails of this conversation" onclick="TogglePanel('ConversationsPanel')" /></td>
				<td><asp:Image ID="imgLabels_black" runat="server" AlternateText="My labels" ToolTip="Labels" onclick="TogglePanel('BlackLabelsPanel')" /></td>
				<td><asp:Image ID="imgLabels_red" runat="server" AlternateText="Shared labels" ToolTip="Shared labels" onclick="TogglePanel('RedLabelsPanel')" /></td>
				<td><asp:Image ID="imgRestore" runat="server" AlternateText="Forward" ToolTip="Send a copy" onclick="TogglePanel('RestorePanel')" /></td>
				<td><asp:Image ID="imgDownload" runat="server" AlternateText="Download" ToolTip="Download the e-mail (.eml)" /></td>
				<td><asp:Image ID="imgDownloadMsg" runat="server" AlternateText="Download .msg" ToolTip="Download the e-mail (.msg)" /></td>
				<td><asp:Image ID="imgPrint" runat="server" AlternateText="Print" ToolTip="Print" /></td>
				<td><asp:Image ID="imgShowImages" runat="server" AlternateText="Show images" ToolTip="Show the images of the body" /></td>
				<asp:PlaceHolder ID="plhNotSPAMButton" runat="server" Visible="false">
					<td id="tdNotSPAM"><asp:Image ID="imgNotSPAM" runat="server" AlternateText="Not spam" ToolTip="Mark as not spam" onclick="TogglePanel('MarkNotSPAMPanel')" /></td>
				</asp:PlaceHolder>
				<asp:PlaceHolder ID="plhDeleteButton" runat="server" Visible="false">
					<td><asp:Image ID="imgDeleteEmail" runat="server" AlternateText="Delete" ToolTip="Delete" onclick="TogglePanel('DeletePanel')" /></td>
				</asp:PlaceHolder>
			</tr></table>
		</div>
	</asp:PlaceHolder>

	<asp:Label ID="txtWarning" runat="server" CssClass="warning" Visible="false" />

	<table id="headerTable" cellpadding="0" cellspacing="0">
		<tr><td colspan="2"><asp:Label ID="txtSubject" runat="server" CssClass="subject" /></td></tr>
		<tr>
			<td class="label">From:</td>
			<td><asp:Label ID="txtSender" runat="server" />
				<asp:Label ID="txtOnBehalf" runat="server" Text=" on behalf of " Visible="false" />
				<asp:Label ID="txtSender2" runat="server" Visible="false" /></td>
		</tr>
		<tr>
			<td class="label"><asp:Label ID="txtToLabel" runat="server" Text="To:" /></td>
			<td><asp:Repeater ID="repTo" runat="server"><ItemTemplate><span title='<%# HttpUtility.HtmlAttributeEncode((string)Eval("Email")) %>'><%# HttpUtility.HtmlEncode((string)Eval("DisplayName")) %></span></ItemTemplate><SeparatorTemplate>; </SeparatorTemplate></asp:Repeater></td>
		</tr>
		<asp:PlaceHolder ID="plhCC" runat="server" Visible="false">
		<tr>
			<td class="label"><asp:Label ID="txtCCLabel" runat="server" Text="Cc:" /></td>
			<td><asp:Repeater ID="repCC" runat="server"><ItemTemplate><span title='<%# HttpUtility.HtmlAttributeEncode((string)Eval("Email")) %>'><%# HttpUtility.HtmlEncode((string)Eval("DisplayName")) %></span></ItemTemplate><SeparatorTemplate>; </SeparatorTemplate></asp:Repeater></td>
		</tr>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhBcc" runat="server" Visible="false">
		<tr>
			<td class="label"><asp:Label ID="txtBccLabel" runat="server" Text="Bcc:" /></td>
			<td><asp:Repeater ID="repBcc" runat="server"><ItemTemplate><span title='<%# HttpUtility.HtmlAttributeEncode((string)Eval("Email")) %>'><%# HttpUtility.HtmlEncode((string)Eval("DisplayName")) %></span></ItemTemplate><SeparatorTemplate>; </SeparatorTemplate></asp:Repeater></td>
		</tr>
		</asp:PlaceHolder>
		<tr>
			<td class="label"><asp:Label ID="txtSentOnLabel" runat="server" Text="Sent:" /></td>
			<td><asp:Label ID="txtSentOn" runat="server" /></td>
		</tr>
		<tr>
			<td class="label"><asp:Label ID="txtArchivedOnLabel" runat="server" Text="Archived:" /></td>
			<td><asp:Label ID="txtArchivedOn" runat="server" /></td>
		</tr>
		<tr>
			<td class="label"><asp:Label ID="lblUniqueIDHeader" runat="server" Text="Unique ID:" /></td>
			<td><asp:Label ID="lblUniqueID" runat="server" /></td>
		</tr>
		<tr id="plhLabels" runat="server" style="display: none">
			<td class="label" runat="server"><asp:Label ID="txtLablesLabel" runat="server" Text="Labels:" /></td>
			<td runat="server"><span id="repLabels" runat="server"></span></td>
		</tr>
		<tr id="plhFolders" runat="server" style="display: none">
			<td class="label" runat="server"><asp:Label ID="txtFoldersLabel" runat="server" Text="Folder:" /></td>
			<td runat="server"><span id="repFolders" runat="server"></span></td>
		</tr>
	</table>

	<asp:PlaceHolder ID="plhAttachments" runat="server" Visible="false">
		<div class="attachments">
			<asp:Label ID="txtAttachemntsLabel" runat="server" Text="Attachments:" />
			<asp:Repeater ID="repAttachments" runat="server"><ItemTemplate><a href='<%# HttpUtility.HtmlAttributeEncode((string)Eval("Url")) %>' target="_blank"><%# Eval("FileName") %></a></ItemTemplate></asp:Repeater>
		</div>
	</asp:PlaceHolder>

	<asp:PlaceHolder ID="plhPanels" runat="server">
		<div id="panel"<%= IsPostBack ? " style=\"display: block\"" : "" %>>
			<radT:RadAjaxPanel ID="AjaxPanel1" runat="server" OnAjaxRequest="AjaxPanel1_AjaxRequest" LoadingPanelID="LoadingPanel1">
				<div class="panelTitle"><a href="javascript:TogglePanel('')">Close</a><asp:Label ID="txtPanel" runat="server" /></div>
				<radT:AjaxLoadingPanel ID="LoadingPanel1" runat="server"><asp:Image ID="imgLoading" runat="server" /></radT:AjaxLoadingPanel>
				<asp:Panel ID="InnerPanel" runat="server" CssClass="panelBody">
					<asp:PlaceHolder ID="plhConversations" runat="server" Visible="false">
						<asp:Label ID="txtWarningConversations" runat="server" CssClass="warning" Visible="false" />
					</asp:PlaceHolder>
					<asp:PlaceHolder ID="plhHeaders" runat="server" Visible="false">
						<asp:Label ID="txtWarningHeaders" runat="server" CssClass="warning" Visible="false" />
						<div style="font-family: monospace; white-space: pre-wrap"><asp:Label ID="txtHeaders" runat="server" /></div>
					</asp:PlaceHolder>
					<asp:PlaceHolder ID="plhSend" runat="server" Visible="false">
						<asp:Label ID="txtWarningSend" runat="server" CssClass="warning" Visible="false" />
						<asp:Label ID="txtSendLabel" runat="server" Text="Send a copy of this e-mail to:" />
						<asp:TextBox ID="txtEmail" runat="server" Width="240px" />
						<asp:CustomValidator ID="emailValidator" runat="server" ControlToValidate="txtEmail" Display="Dynamic" OnServerValidate="emailValidator_ServerValidate"><asp:Label ID="txtInvalidEmail" runat="server" Text="The e-mail address is not valid." ForeColor="#c00000" /></asp:CustomValidator>
						<asp:RequiredFieldValidator ID="emailReqValidator" runat="server" ControlToValidate="txtEmail" Display="Dynamic"><asp:Label ID="txtEmailMissing" runat="server" Text="Enter an e-mail address." ForeColor="#c00000" /></asp:RequiredFieldValidator>
						<asp:Button ID="butSend" runat="server" Text="Send" OnClick="butSend_Click" />
						<asp:Label ID="txtSentOk" runat="server" Visible="false" />
					</asp:PlaceHolder>
					<asp:PlaceHolder ID="plhRedLabelsManage" runat="server" Visible="false">
						<asp:Label ID="lblWarningRedLabel" runat="server" CssClass="warning" Visible="false" />
						<table><tr>
							<td><asp:Label ID="lblAvailableRedLabels" runat="server" Text="Shared labels:" /><br />
								<select id="lstAllRedLabels" runat="server" size="5" style="width: 180px"></select><br />
								<asp:TextBox ID="txtNewRedLabel" runat="server" Width="176px" /></td>
							<td style="vertical-align: middle"><asp:Button ID="btnAddRedLabel" runat="server" Text="Add &gt;" OnClick="btnAddRedLabel_Click" CausesValidation="false" /><br />
								<asp:Button ID="btnRemoveRedLabel" runat="server" Text="&lt; Remove" OnClick="btnRemoveRedLabel_Click" CausesValidation="false" /></td>
							<td><asp:Label ID="lblAssignedRedLabels" runat="server" Text="Assigned:" /><br />
								<select id="lstAssignedRedLabels" runat="server" size="5" style="width: 180px"></select></td>
						</tr></table>
					</asp:PlaceHolder>
					<asp:PlaceHolder ID="plhBlackLabelsManage" runat="server" Visible="false">
						<asp:Label ID="lblWarningBlackLabel" runat="server" CssClass="warning" Visible="false" />
						<table><tr>
							<td><asp:Label ID="lblAvailableBlackLabels" runat="server" Text="My labels:" /><br />
								<select id="lstAllBlackLabels" runat="server" size="5" style="width: 180px"></select><br />
								<asp:TextBox ID="txtNewBlackLabel" runat="server" Width="176px" /></td>
							<td style="vertical-align: middle"><asp:Button ID="btnAddBlackLabel" runat="server" Text="Add &gt;" OnClick="btnAddBlackLabel_Click" CausesValidation="false" /><br />
								<asp:Button ID="btnRemoveBlackLabel" runat="server" Text="&lt; Remove" OnClick="btnRemoveBlackLabel_Click" CausesValidation="false" /></td>
							<td><asp:Label ID="lblAssignedBlackLabels" runat="server" Text="Assigned:" /><br />
								<select id="lstAssignedBlackLabels" runat="server" size="5" style="width: 180px"></select></td>
						</tr></table>
					</asp:PlaceHolder>
					<asp:PlaceHolder ID="plhDelete" runat="server" Visible="false">
						<asp:Label ID="txtWarningDelete" runat="server" CssClass="warning" Visible="false" />
						<asp:Label ID="txtDeleteLabel" runat="server" Text="Delete this e-mail from the archive?" />
						<asp:Button ID="butDelete" runat="server" Text="Delete" OnClick="butDelete_Click" CausesValidation="false" />
						<asp:Button ID="butCancel" runat="server" Text="Cancel" OnClientClick="TogglePanel(''); return false;" CausesValidation="false" />
					</asp:PlaceHolder>
					<asp:PlaceHolder ID="plhNotSPAM" runat="server" Visible="false">
						<asp:Label ID="lblWarningMarkNotSPAM" runat="server" CssClass="warning" Visible="false" />
						<asp:Label ID="lblMarkNotSPAM" runat="server" Text="Mark this e-mail as not spam?" />
						<asp:Button ID="btnMarkNotSPAM" runat="server" Text="Not spam" OnClick="btnMarkNotSPAM_Click" CausesValidation="false" />
						<asp:Button ID="btnSPAMCancel" runat="server" Text="Cancel" OnClientClick="TogglePanel(''); return false;" CausesValidation="false" />
					</asp:PlaceHolder>
					<uc:Conversations ID="ConversationsList" runat="server" Visible="false" />
				</asp:Panel>
			</radT:RadAjaxPanel>
		</div>
	</asp:PlaceHolder>

	<asp:Label ID="lblSPAMAttention" runat="server" CssClass="warning" Visible="false" Text="This e-mail is marked as spam." />
	<div id="bodyArea">
		<asp:PlaceHolder ID="plhIframeBody" runat="server">
			<iframe id="ContentDiv" runat="server" frameborder="0"></iframe>
			<% if (IsPostBack) { %>
			<script type="text/javascript">
			// A panel request is a postback of the whole page here: the body is loaded again.
			window.setTimeout(function () { DisplayBodyIFrame("body.aspx" + location.search); }, 10);
			</script>
			<% } %>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhInlineBody" runat="server" Visible="false">
			<asp:Panel ID="pnlBody" runat="server" />
		</asp:PlaceHolder>
	</div>
</form>
</body>
</html>
