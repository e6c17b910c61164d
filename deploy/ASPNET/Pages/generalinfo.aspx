<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="BradaTro.Web.GeneralInfo" %>
<%-- General settings (GeneralInfo): the administrator's e-mail address and the SMTP server the product sends its
     notifications through (CSOther), and a test e-mail to the administrator with the settings on screen. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="General settings" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The administrator's e-mail address and the mail server used to send notifications." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<asp:Label ID="lblAdministratorEmailAddress" runat="server" CssClass="section" Text="Administrator e-mail address" />
	<asp:Label ID="lblAdministratorEmailAddressDesc" runat="server" CssClass="sectionDesc" Text="Notifications and reports are sent to this address." />
	<table cellpadding="3" cellspacing="0">
		<tr>
			<td style="width: 140px"><asp:Label ID="lblAdminEmail" runat="server" Text="E-mail address:" AssociatedControlID="adminEmailValue" /></td>
			<td><asp:TextBox ID="adminEmailValue" runat="server" Width="260px" /></td>
			<td><asp:Label ID="adminEmailWarning" runat="server" /></td>
		</tr>
	</table>
	<asp:Label ID="lblSMTPServerTitle" runat="server" CssClass="section" Text="Mail server (SMTP)" />
	<asp:Label ID="lblSMTPServerDesc" runat="server" CssClass="sectionDesc" Text="The SMTP server that sends the product's e-mail." />
	<table cellpadding="3" cellspacing="0">
		<tr>
			<td style="width: 140px"><asp:Label ID="lblSMTPServer" runat="server" Text="Server:" AssociatedControlID="smtpServerValue" /></td>
			<td><asp:TextBox ID="smtpServerValue" runat="server" Width="260px" /></td>
			<td><asp:Label ID="smtpServerWarning" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblPortNumber" runat="server" Text="Port:" AssociatedControlID="portValue" /></td>
			<td><asp:TextBox ID="portValue" runat="server" Width="60px" /></td>
			<td><asp:Label ID="portWarning" runat="server" /></td>
		</tr>
		<tr>
			<td></td>
			<td colspan="2"><asp:CheckBox ID="chkSsl" runat="server" Text="Use SSL" AutoPostBack="true" OnCheckedChanged="chkSsl_CheckedChanged" /></td>
		</tr>
		<tr>
			<td></td>
			<td colspan="2"><asp:CheckBox ID="chkAuthentication" runat="server" Text="The server requires authentication" AutoPostBack="true" OnCheckedChanged="chkAuthentication_CheckedChanged" /></td>
		</tr>
	</table>
	<asp:Panel ID="pnlAuthentication" runat="server" Visible="false">
		<table cellpadding="3" cellspacing="0">
			<tr>
				<td style="width: 140px"><%= getLoginText() %></td>
				<td><asp:TextBox ID="smtpUserNameValue" runat="server" Width="260px" /></td>
			</tr>
			<tr>
				<td><%= getPasswordText() %></td>
				<td><asp:TextBox ID="smtpPasswordValue" runat="server" TextMode="Password" Width="260px" /></td>
			</tr>
		</table>
	</asp:Panel>
	<p>
		<asp:Button ID="butTestSmtp" runat="server" Text="Send test e-mail" OnClick="butTestSmtp_Click" />
		<asp:Label ID="sentLabel" runat="server" Visible="false" />
	</p>
</asp:Content>
