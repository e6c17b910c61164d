<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="Pages_Exchange" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- User mailbox synchronization (Pages_Exchange): the UMPolling settings (the account the pollers open the users'
     mailboxes with, MAPI or Exchange Web Services), the connection test (UMRemote.TestUMPolling on the Core), and
     the rules of folders left out of the synchronization, made in the wizard popup (exchange_configure.aspx). The
     master's Save writes the settings to the configuration service. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="User mailbox synchronization" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="lblExchangeServerSyncDesc" runat="server" />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<script type="text/javascript">
	// The folder rule wizard popup: a RadWindow whose Argument is this window (GetConfigXml...).
	function openWindow(url) {
		var w = radopen(url, "ExchangeWindow");
		w.Argument = window;
	}
	</script>
	<rad:RadWindowManager ID="WindowManager1" runat="server">
		<Windows>
			<rad:RadWindow ID="ExchangeWindow" runat="server" Modal="true" Width="640px" Height="520px"
				Title="Folder rule" ClientCallBackFunction="WindowCallback" />
		</Windows>
	</rad:RadWindowManager>
	<p><asp:Label ID="lblNoteConfigure" runat="server" CssClass="WarningLabel" Visible="false"
		Text="Add a mail server first: the mailboxes of its users are synchronized." /></p>
	<p><asp:CheckBox ID="cbPollingEnable" runat="server" Text="Synchronize the users' mailboxes with the archive" AutoPostBack="true" OnCheckedChanged="Enabled_Changed" /></p>
	<asp:Label ID="lblConnectionSettings" runat="server" CssClass="section" Text="Connection" />
	<table cellpadding="3" cellspacing="0">
		<tr><td colspan="2"><asp:Label ID="lblConnectingUsing" runat="server" Text="Connect to the Exchange server using:" /></td></tr>
		<tr>
			<td><asp:RadioButton ID="rbMAPI" runat="server" GroupName="connection" Text="MAPI" /></td>
			<td><asp:Label ID="lblSupportsMAPI" runat="server" Text="Exchange 2003 and later." />
				<asp:Label ID="lblRequiresDownload" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:RadioButton ID="rbEWS" runat="server" GroupName="connection" Text="Exchange Web Services" /></td>
			<td><asp:Label ID="lblSupportsEWS" runat="server" Text="Exchange 2007 SP1 and later." /></td>
		</tr>
		<tr><td colspan="2"><asp:Label ID="lblLoginHere" runat="server" Text="An account with access to all the users' mailboxes:" /></td></tr>
		<tr>
			<td><asp:Label ID="lbLogin" runat="server" Text="Login:" AssociatedControlID="tbLogin" /></td>
			<td><asp:TextBox ID="tbLogin" runat="server" Width="260px" />
				<asp:Image ID="IMG_UserError" runat="server" AlternateText="!" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lbPassword" runat="server" Text="Password:" AssociatedControlID="tbPassword" /></td>
			<td><asp:TextBox ID="tbPassword" runat="server" TextMode="Password" Width="260px" /></td>
		</tr>
		<tr><td></td><td><asp:Button ID="btnTest" runat="server" Text="Test connection" CssClass="button" OnClick="btnTest_Click" /></td></tr>
	</table>
	<asp:Label ID="lblFolderRules" runat="server" CssClass="section" Text="Folders left out of the synchronization" />
	<rad:RadGrid ID="RadFolderRuleGrid" runat="server" AutoGenerateColumns="false">
		<MasterTableView DataKeyNames="Guid" AutoGenerateColumns="false" NoMasterRecordsText="No folder rules.">
			<Columns>
				<rad:GridTemplateColumn HeaderText="Rule">
					<ItemTemplate><%# HttpUtility.HtmlEncode((string)Eval("Name")) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Enabled">
					<ItemTemplate><asp:CheckBox ID="chkEnabled" runat="server" Enabled="false" Checked='<%# Eval("Enabled") %>' /></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Folders">
					<ItemTemplate><%# GetFolders(Container.DataItem) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Users">
					<ItemTemplate><%# HttpUtility.HtmlEncode(GetUsers(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="">
					<ItemTemplate>
						<asp:LinkButton ID="btnConfigure" runat="server" CommandName="Configure" Text="Configure" ToolTip='<%# GetConfigureBtnTooltip() %>' />
						<asp:LinkButton ID="btnDelete" runat="server" CommandName="Delete" Text="Remove" ToolTip='<%# GetDeleteBtnTooltip() %>'
							OnClientClick="return confirm('Remove this folder rule?');" />
					</ItemTemplate>
				</rad:GridTemplateColumn>
			</Columns>
		</MasterTableView>
	</rad:RadGrid>
	<p>
		<asp:Button ID="btnAdd" runat="server" Text="Add..." CssClass="button" />
		<asp:Button ID="postBackButton" runat="server" style="display:none" />
	</p>
</asp:Content>
