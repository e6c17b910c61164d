<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="BradaTro.Web.Retention" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Retention policies (Retention): the rules of the retention policy in priority order, the legal hold, and the
     policy wizard popup (retention_configure.aspx, with ?SPAM=true for the SPAM policy). The popup reads the hidden
     fields the page registers (GetConfigXml, GetConfigId, GetRetPolicyNameList) and returns the rule through
     WindowCallback; the master's Save writes the rules to the configuration service. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Retention policies" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The rules that decide how long archived e-mails are kept. The first rule that matches an e-mail applies." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<script type="text/javascript">
	// The policy wizard popup: a RadWindow whose Argument is this window (GetConfigXml...).
	function openWindow(url) {
		var w = radopen(url, "RetentionWindow");
		w.Argument = window;
	}
	// A button in a row acts on its row: the grid's selection is set to it before the postback.
	function SelectRule(row) {
		document.getElementById("<%= gridRules.ClientID %>_selected").value = row;
	}
	</script>
	<rad:RadWindowManager ID="WindowManager1" runat="server">
		<Windows>
			<rad:RadWindow ID="RetentionWindow" runat="server" Modal="true" Width="640px" Height="520px"
				Title="Retention policy" ClientCallBackFunction="WindowCallback" />
		</Windows>
	</rad:RadWindowManager>
	<p><asp:CheckBox ID="chkHoldRetention" runat="server" Text="Hold retention (legal hold: no e-mail is deleted)" /></p>
	<asp:ObjectDataSource ID="RulesDataSource" runat="server" TypeName="RetentionBL" SelectMethod="GetRules"
		OnObjectCreating="RulesDataSource_ObjectCreating" />
	<rad:RadGrid ID="gridRules" runat="server" DataSourceID="RulesDataSource" AutoGenerateColumns="false">
		<MasterTableView DataKeyNames="Guid" AutoGenerateColumns="false">
			<Columns>
				<rad:GridTemplateColumn HeaderText="">
					<ItemTemplate>
						<asp:ImageButton ID="btnUp" runat="server" AlternateText="Up" OnClick="btnUp_Click"
							ToolTip='<%# GetUpBtnTooltip() %>' Visible='<%# ShowUpButton(Container.DataItem) %>'
							OnClientClick='<%# "SelectRule(" + Container.ItemIndex + ");" %>' />
						<asp:ImageButton ID="btnDown" runat="server" AlternateText="Down" OnClick="btnDown_Click"
							ToolTip='<%# GetDownBtnTooltip() %>' Visible='<%# ShowDownButton(Container.DataItem) %>'
							OnClientClick='<%# "SelectRule(" + Container.ItemIndex + ");" %>' />
					</ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Policy">
					<ItemTemplate><%# HttpUtility.HtmlEncode((string)Eval("Description")) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Enabled">
					<ItemTemplate><asp:CheckBox ID="chkEnabled" runat="server" Enabled="false" Checked='<%# Eval("Enabled") %>' /></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Action">
					<ItemTemplate><%# HttpUtility.HtmlEncode(GetActionsList(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="">
					<ItemTemplate>
						<asp:LinkButton ID="btnConfigure" runat="server" CommandName="Configure" Text="Configure"
							ToolTip='<%# GetEditRetentionBtnTooltip() %>' OnClientClick='<%# "SelectRule(" + Container.ItemIndex + ");" %>' />
						<asp:LinkButton ID="btnDelete" runat="server" CommandName="Delete" Text="Remove"
							ToolTip='<%# GetRemoveRetentionBtnTooltip() %>'
							OnClientClick='<%# "SelectRule(" + Container.ItemIndex + "); return confirm(\"Remove this retention policy?\");" %>' />
					</ItemTemplate>
				</rad:GridTemplateColumn>
			</Columns>
		</MasterTableView>
	</rad:RadGrid>
	<p>
		<asp:Button ID="btnAdd" runat="server" Text="Add..." CssClass="button" />
		<asp:Button ID="btnAddSPAMPolicy" runat="server" Text="Add SPAM policy..." CssClass="button" />
		<asp:Button ID="postBackButton" runat="server" style="display:none" />
	</p>
</asp:Content>
