<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.AdvancedSearch" %>
<%@ Register Src="~/UserControls/SearchCondition.ascx" TagPrefix="uc" TagName="SearchCondition" %>
<%-- The advanced search (AdvancedSearch): the archive stores to search, whose e-mails (users with full access or
     subordinates; the combo asks usersstreamer.aspx), a label, and a list of conditions (one SearchCondition per
     row: subject, sender, recipient, dates, size, message id, whole e-mail, folder); Save as... keeps the search
     as a search folder. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<table cellpadding="2" cellspacing="0">
	<tr>
		<td valign="top"><asp:Label ID="txtDBList" runat="server" Text="Archive stores:" /></td>
		<td><select id="lbDB" runat="server" multiple="true" size="3" style="width: 260px"></select></td>
	</tr>
	<asp:PlaceHolder ID="plhUsers" runat="server" Visible="false">
	<tr>
		<td><asp:Label ID="txtUserList" runat="server" Text="E-mails of:" /></td>
		<td><radT:RadComboBox ID="comboUsers" runat="server" EnableLoadOnDemand="true" AllowCustomText="true" Width="260px" ExternalCallBackPage="~/usersstreamer.aspx" /></td>
	</tr>
	</asp:PlaceHolder>
	<tr>
		<td><asp:CheckBox ID="chkLabels" runat="server" AutoPostBack="true" OnCheckedChanged="chkLabels_CheckedChanged" />
			<asp:Label ID="txtLabelsLabel" runat="server" Text="With the label:" /></td>
		<td><radT:RadComboBox ID="comboLabels" runat="server" Enabled="false" Width="260px" /></td>
	</tr>
	<tr>
		<td colspan="2"><asp:CheckBox ID="chkConditions" runat="server" Checked="true" />
			<asp:Label ID="txtConditionsLable" runat="server" Text="Matching all of these conditions:" /></td>
	</tr>
</table>
<radT:RadGrid ID="radFields" runat="server" AutoGenerateColumns="false" ShowHeader="false"
	OnItemDataBound="radFields_ItemDataBound" OnItemCommand="radFields_ItemCommand">
	<MasterTableView AutoGenerateColumns="false" ShowHeader="false">
		<Columns>
			<radT:GridTemplateColumn>
				<ItemTemplate>
					<uc:SearchCondition ID="Condition" runat="server" FieldOption='<%# GetFieldOption(Container.DataItem) %>'
						RangeOption='<%# GetRangeOption(Container.DataItem) %>' FolderPath='<%# GetFolderOption(Container.DataItem) %>' />
				</ItemTemplate>
			</radT:GridTemplateColumn>
		</Columns>
	</MasterTableView>
</radT:RadGrid>
<div style="margin: 6px 0">
	<asp:Button ID="butAddCondition" runat="server" Text="Add condition" OnClick="butAddCondition_Click" />
	<asp:Button ID="butRemoveAll" runat="server" Text="Remove all" OnClick="butRemoveAll_Click" />
	<asp:Button ID="butSearch" runat="server" Text="Search" OnClick="butSearch_Click" />
	<asp:Button ID="butSaveOnly" runat="server" Text="Save" Visible="false" OnClick="butSaveOnly_Click" />
	<input id="butShowSaveSearch" runat="server" type="button" value="Save as..."
		onclick="var p = document.getElementById('advancedSaveSearch'); p.style.display = p.style.display == 'none' ? '' : 'none';" />
</div>
<div id="advancedSaveSearch" style="display: none; margin: 6px 0">
	<asp:Label ID="txtSearchNameLabel" runat="server" Text="Folder name:" />
	<input id="txtSearchName" runat="server" type="text" style="width: 240px" />
	<asp:Button ID="butSaveSearch" runat="server" Text="Save search folder" OnClick="butSaveSearch_Click" />
</div>
<asp:LinkButton ID="lnkSwitchMode" runat="server" Text="Simple search" OnClick="lnkSwitchMode_Click" />
