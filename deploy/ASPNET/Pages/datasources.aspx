<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Pages/ConfigurationViewMaster.master" Inherits="Pages_datasources" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Mail servers (Pages_datasources): the locations of the data sources configuration, and the mail-server wizard
     popup (datasourcewizard.aspx) that adds or changes one. The popup reads the hidden fields the page registers
     (GetConfigXml...) and returns through WindowCallback; the master's Save writes the data sources to the
     configuration service. --%>
<asp:Content ID="cntImage" ContentPlaceHolderID="plhImage" runat="server">
	<asp:Image ID="imgTop" runat="server" onerror="this.style.display='none'" />
</asp:Content>
<asp:Content ID="cntTitle" ContentPlaceHolderID="plhTitle" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:Label ID="txtTitle" runat="server" Text="Mail servers" />
</asp:Content>
<asp:Content ID="cntDescription" ContentPlaceHolderID="plhDescription" runat="server">
	<loc:StringsProvider ID="StringsProvider2" runat="server" />
	<asp:Label ID="txtDescription" runat="server" Text="The mail servers whose e-mails are archived." />
</asp:Content>
<asp:Content ID="cntContent" ContentPlaceHolderID="plhContent" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<script type="text/javascript">
	// The wizard popup: a RadWindow whose Argument is this window (GetConfigXml...).
	function openWindow(url) {
		var w = radopen(url, "DataSourceWindow");
		w.Argument = window;
	}
	</script>
	<rad:RadWindowManager ID="WindowManager1" runat="server">
		<Windows>
			<rad:RadWindow ID="DataSourceWindow" runat="server" Modal="true" Width="640px" Height="480px"
				Title="Mail server" ClientCallBackFunction="WindowCallback" />
		</Windows>
	</rad:RadWindowManager>
	<asp:ObjectDataSource ID="LocationsDataSource" runat="server" TypeName="DataSourcesHelper" SelectMethod="GetLocations"
		OnObjectCreating="LocationsDataSource_ObjectCreating" />
	<rad:RadGrid ID="gridLocations" runat="server" DataSourceID="LocationsDataSource" AutoGenerateColumns="false">
		<MasterTableView DataKeyNames="DataSourceName" AutoGenerateColumns="false">
			<Columns>
				<rad:GridTemplateColumn HeaderText="Name">
					<ItemTemplate><%# HttpUtility.HtmlEncode(ResolveName(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Server">
					<ItemTemplate><%# HttpUtility.HtmlEncode(ResolveServer(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Type">
					<ItemTemplate><%# HttpUtility.HtmlEncode(ResolveType(Container.DataItem)) %></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="Active">
					<ItemTemplate><asp:CheckBox ID="chkActive" runat="server" Enabled="false" Checked='<%# Eval("Active") %>' /></ItemTemplate>
				</rad:GridTemplateColumn>
				<rad:GridTemplateColumn HeaderText="">
					<ItemTemplate>
						<asp:LinkButton ID="btnConfigure" runat="server" CommandName="Configure" Text="Configure" ToolTip='<%# GetEditDataSrcTooltip() %>'
							Visible='<%# CanEdit(Container.DataItem) %>' />
						<asp:LinkButton ID="btnDelete" runat="server" CommandName="Delete" Text="Remove" ToolTip='<%# GetRemoveDataSrcTooltip() %>'
							OnClientClick="return confirm('Remove this mail server?');" />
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
