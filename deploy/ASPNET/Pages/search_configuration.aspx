<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="Pages_search_configuration" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Search index management (Pages_search_configuration): the indexing schedule and the language analyzer of the
     Search configuration, and the indexes of the archive stores and the store pool with their state (SearchQuery on
     the Search component): Rebuild, Pause, Resume and the statistics popup (database_statistics.aspx). The master's
     Save writes the schedule and language to the configuration service. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Search index management" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<script type="text/javascript">
	// The statistics popup: a RadWindow whose Argument is this window (GetConfigXml...).
	function openWindow(url) {
		var w = radopen(url, "StatisticsWindow");
		w.Argument = window;
	}
	</script>
	<rad:RadWindowManager ID="WindowManager1" runat="server">
		<Windows>
			<rad:RadWindow ID="StatisticsWindow" runat="server" Modal="true" Width="640px" Height="480px" Title="Statistics" />
		</Windows>
	</rad:RadWindowManager>
	<asp:Label ID="lblIndexingSchedule" runat="server" CssClass="section" Text="Indexing schedule" />
	<asp:Label ID="lblIndexingScheduleDesc" runat="server" CssClass="sectionDesc" Text="When the new archived e-mails are added to the search indexes." />
	<table cellpadding="3" cellspacing="0">
		<tr>
			<td><asp:RadioButton ID="RB_Every" runat="server" GroupName="schedule" Text="Index every" AutoPostBack="true" OnCheckedChanged="RB_Every_OnCheckedChanged" /></td>
			<td><rad:RadComboBox ID="DDL_Every" runat="server" Width="140px" AutoPostBack="true" OnSelectedIndexChanged="DDL_Every_SelectedIndexChanged" /></td>
		</tr>
		<tr>
			<td><asp:RadioButton ID="RB_Daily" runat="server" GroupName="schedule" Text="Index daily at" AutoPostBack="true" OnCheckedChanged="RB_Daily_OnCheckedChanged" /></td>
			<td>
				<rad:RadComboBox ID="DDL_Hour" runat="server" Width="50px" AutoPostBack="true" OnSelectedIndexChanged="DDL_Daily_SelectedIndexChanged">
					<rad:RadComboBoxItem Text="00" Value="00" /><rad:RadComboBoxItem Text="01" Value="01" /><rad:RadComboBoxItem Text="02" Value="02" />
					<rad:RadComboBoxItem Text="03" Value="03" /><rad:RadComboBoxItem Text="04" Value="04" /><rad:RadComboBoxItem Text="05" Value="05" />
					<rad:RadComboBoxItem Text="06" Value="06" /><rad:RadComboBoxItem Text="07" Value="07" /><rad:RadComboBoxItem Text="08" Value="08" />
					<rad:RadComboBoxItem Text="09" Value="09" /><rad:RadComboBoxItem Text="10" Value="10" /><rad:RadComboBoxItem Text="11" Value="11" />
					<rad:RadComboBoxItem Text="12" Value="12" /><rad:RadComboBoxItem Text="13" Value="13" /><rad:RadComboBoxItem Text="14" Value="14" />
					<rad:RadComboBoxItem Text="15" Value="15" /><rad:RadComboBoxItem Text="16" Value="16" /><rad:RadComboBoxItem Text="17" Value="17" />
					<rad:RadComboBoxItem Text="18" Value="18" /><rad:RadComboBoxItem Text="19" Value="19" /><rad:RadComboBoxItem Text="20" Value="20" />
					<rad:RadComboBoxItem Text="21" Value="21" /><rad:RadComboBoxItem Text="22" Value="22" /><rad:RadComboBoxItem Text="23" Value="23" />
				</rad:RadComboBox> :
				<rad:RadComboBox ID="DDL_Minute" runat="server" Width="50px" AutoPostBack="true" OnSelectedIndexChanged="DDL_Daily_SelectedIndexChanged">
					<rad:RadComboBoxItem Text="00" Value="00" /><rad:RadComboBoxItem Text="15" Value="15" />
					<rad:RadComboBoxItem Text="30" Value="30" /><rad:RadComboBoxItem Text="45" Value="45" />
				</rad:RadComboBox>
			</td>
		</tr>
	</table>
	<asp:Label ID="lblLangAnalyzer" runat="server" CssClass="section" Text="Language analyzer" />
	<asp:Label ID="lblLangAnalyzerDesc" runat="server" CssClass="sectionDesc"><%= GetLangAnalyzerDesc() %></asp:Label>
	<table cellpadding="3" cellspacing="0">
		<tr>
			<td><asp:Label ID="lblDefaultLanguage" runat="server" Text="Default language:" /></td>
			<td><rad:RadComboBox ID="cmbDefaultLanguage" runat="server" Width="220px" AutoPostBack="true" OnSelectedIndexChanged="cmbDefaultLanguage_SelectedIndexChanged" /></td>
		</tr>
		<tr><td></td><td><asp:Label ID="lblDefaultLanguageNote" runat="server" Text="The language of the archived e-mails whose language is not detected." /></td></tr>
		<tr>
			<td></td>
			<td><asp:CheckBox ID="chkAutoLangAnalyzer" runat="server" AutoPostBack="true" OnCheckedChanged="chkAutoLangAnalyzer_SelectedIndexChanged" />
				<asp:Label ID="lblAutoLangAnalyzer" runat="server" Text="Detect the language of each e-mail" AssociatedControlID="chkAutoLangAnalyzer" /></td>
		</tr>
	</table>
	<asp:Label ID="lblIndexes" runat="server" CssClass="section" Text="Search indexes" />
	<rad:RadGrid ID="RadDatabaseGrid" runat="server" AutoGenerateColumns="false" OnItemCommand="RadDatabaseGrid_ItemCommand">
		<MasterTableView DataKeyNames="DatabaseId" AutoGenerateColumns="false" NoMasterRecordsText="No search indexes.">
			<Columns>
				<rad:GridTemplateColumn HeaderText="Archive store">
					<ItemTemplate><%# HttpUtility.HtmlEncode(GetArchiveStoreName(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Index location">
					<ItemTemplate><%# HttpUtility.HtmlEncode(GetFullPath(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="State">
					<ItemTemplate><%# HttpUtility.HtmlEncode(GetIndexState(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="">
					<ItemTemplate>
						<asp:LinkButton ID="btnRebuild" runat="server" CommandName="Rebuild" Text="Rebuild" Visible='<%# RebuildVisible(Container.DataItem) %>'
							OnClientClick="return confirm('Rebuild this search index? Searching the store is incomplete until it is rebuilt.');" />
						<asp:LinkButton ID="btnPause" runat="server" CommandName="Pause" Text="Pause" ToolTip='<%# GetPauseBtnTooltip() %>' Visible='<%# HoldVisible(Container.DataItem) %>' />
						<asp:LinkButton ID="btnResume" runat="server" CommandName="Resume" Text="Resume" ToolTip='<%# GetResumeBtnTooltip() %>' Visible='<%# ResumeVisible(Container.DataItem) %>' />
						<asp:LinkButton ID="btnStats" runat="server" CommandName="Stats" Text="Statistics" ToolTip='<%# GetViewStatisticsTooltip() %>' />
					</ItemTemplate>
				</rad:GridTemplateColumn>
			</Columns>
		</MasterTableView>
	</rad:RadGrid>
</asp:Content>
