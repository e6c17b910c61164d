<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="Pages_auditing" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- SQL Server auditing (Pages_auditing): whether auditing is on, the SQL Servers of the archive stores with their
     audit database and the archive stores audited there (detail rows), the primary audit database, and the date
     format of the auditing reports (profile AuditingReportDateTimeFormat). Configure, Upload and Delete open the
     audit wizard popup (auditing_configure.aspx), which reads the hidden fields the page registers (GetConfigXml...)
     and returns through WindowCallback; the master's Save writes the auditing settings to the configuration
     service. --%>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	SQL Server auditing
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	The audit databases that record who reads and changes the archive stores on each SQL Server.
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<script type="text/javascript">
	// The audit wizard popup: a RadWindow whose Argument is this window (GetConfigXml...).
	function openWindow(url) {
		var w = radopen(url, "AuditWindow");
		w.Argument = window;
	}
	</script>
	<rad:RadWindowManager ID="WindowManager1" runat="server">
		<Windows>
			<rad:RadWindow ID="AuditWindow" runat="server" Modal="true" Width="640px" Height="480px"
				Title="SQL Server auditing" ClientCallBackFunction="WindowCallback" />
		</Windows>
	</rad:RadWindowManager>
	<p><asp:Label ID="lblDescription" runat="server" /></p>
	<p><asp:CheckBox ID="cbAuditingEnable" runat="server" Text="Enable auditing" AutoPostBack="true" OnCheckedChanged="Enabled_Changed" /></p>
	<p>
		<asp:Label ID="LBL_ActiveDb" runat="server" Text="Primary audit database: " />
		<asp:DropDownList ID="ServerList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ServerList_SelectedIndexChanged" />
	</p>
	<rad:RadGrid ID="RadServerGrid" runat="server" AutoGenerateColumns="false" OnDetailTableDataBind="RadServerGrid_DetailTableDataBind">
		<MasterTableView DataKeyNames="Guid" AutoGenerateColumns="false">
			<Columns>
				<rad:GridTemplateColumn HeaderText="SQL Server">
					<ItemTemplate><asp:Label ID="lbServerName" runat="server" Text='<%# HttpUtility.HtmlEncode((string)Eval("ServerName")) %>' />
						<asp:Label ID="lbServer" runat="server" Visible="false" Text='<%# HttpUtility.HtmlEncode((string)Eval("Server")) %>' /></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Audit database">
					<ItemTemplate><%# HttpUtility.HtmlEncode((string)Eval("Database")) %><%# GetPrimaryServer(Container.DataItem) ? " (primary)" : "" %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Trace files">
					<ItemTemplate><%# HttpUtility.HtmlEncode(GetTracePath(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="">
					<ItemTemplate>
						<asp:LinkButton ID="btnConfigure" runat="server" CommandName="Configure" Text="Configure" ToolTip='<%# GetConfigureBtnTooltip() %>' />
						<asp:LinkButton ID="btnUpload" runat="server" CommandName="Upload" Text="Upload" ToolTip='<%# GetUploadBtnTooltip() %>'
							Visible='<%# ShowUploadBtn(Container.DataItem) %>' />
						<asp:LinkButton ID="btnDelete" runat="server" CommandName="DeleteDb" Text="Delete" ToolTip='<%# GetDeleteBtnTooltip() %>'
							Visible='<%# GetDeleteVisible(Container.DataItem) %>' />
					</ItemTemplate>
				</rad:GridTemplateColumn>
			</Columns>
			<DetailTables>
				<rad:GridTableView AutoGenerateColumns="false">
					<Columns>
						<rad:GridBoundColumn DataField="StoreName" HeaderText="Archive store" />
						<rad:GridBoundColumn DataField="DbName" HeaderText="Database" />
						<rad:GridBoundColumn DataField="Status" HeaderText="Status" />
					</Columns>
				</rad:GridTableView>
			</DetailTables>
		</MasterTableView>
	</rad:RadGrid>
	<p><asp:Label ID="lblEndNote" runat="server" /></p>
	<asp:Label ID="lblReportFormat" runat="server" CssClass="section" Text="Auditing reports" />
	<p>
		<asp:Label ID="lblDateFormat" runat="server" Text="Date format: " />
		<rad:RadComboBox ID="ddlDateFormat" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlDateFormat_SelectedIndexChanged" />
	</p>
	<p>
		<asp:Label ID="lblReportShowDate" runat="server" /><br />
		<asp:Label ID="lblReportShowDateTime" runat="server" /><br />
		<asp:Label ID="lblLanguageCulture" runat="server" />
	</p>
</asp:Content>
