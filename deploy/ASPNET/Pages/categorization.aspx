<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="BradaTro.Web.Category" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Categorization policies (Category): the rules that put labels on archived e-mails, and the policy wizard popup
     (categorization_configure.aspx). The popup reads the hidden fields the page registers (GetConfigXml, GetConfigId,
     GetCatPolicyNameList) and returns the rule through WindowCallback; the master's Save writes the rules to the
     configuration service. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Categorization policies" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The rules that put labels on archived e-mails." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<script type="text/javascript">
	// The policy wizard popup: a RadWindow whose Argument is this window (GetConfigXml...).
	function openWindow(url) {
		var w = radopen(url, "CategoryWindow");
		w.Argument = window;
	}
	// A button in a row acts on its row: the grid's selection is set to it before the postback.
	function SelectRule(row) {
		document.getElementById("<%= gridRules.ClientID %>_selected").value = row;
	}
	</script>
	<rad:RadWindowManager ID="WindowManager1" runat="server">
		<Windows>
			<rad:RadWindow ID="CategoryWindow" runat="server" Modal="true" Width="640px" Height="520px"
				Title="Categorization policy" ClientCallBackFunction="WindowCallback" />
		</Windows>
	</rad:RadWindowManager>
	<p><asp:Label ID="txtCategorizationDescription" runat="server" Text="Every rule that matches an e-mail adds its label to it." /></p>
	<asp:ObjectDataSource ID="RulesDataSource" runat="server" TypeName="CategoryHelper" SelectMethod="GetRules"
		OnObjectCreating="RulesDataSource_ObjectCreating" />
	<rad:RadGrid ID="gridRules" runat="server" DataSourceID="RulesDataSource" AutoGenerateColumns="false">
		<MasterTableView DataKeyNames="Guid" AutoGenerateColumns="false">
			<Columns>
				<rad:GridTemplateColumn HeaderText="Policy">
					<ItemTemplate><span title='<%# GetPolicyBtnTooltip() %>'><%# HttpUtility.HtmlEncode((string)Eval("Description")) %></span></ItemTemplate>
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
							ToolTip='<%# GetConfigBtnTooltip() %>' OnClientClick='<%# "SelectRule(" + Container.ItemIndex + ");" %>' />
						<asp:LinkButton ID="btnDelete" runat="server" CommandName="Delete" Text="Remove"
							ToolTip='<%# GetDeleteBtnTooltip() %>'
							OnClientClick='<%# "SelectRule(" + Container.ItemIndex + "); return confirm(\"Remove this categorization policy?\");" %>' />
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
