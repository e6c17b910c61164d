<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.SimpleSearch" %>
<%-- The simple search (SimpleSearch): words looked up in the whole e-mail, a sent-date range and, for users who see
     others' mail, "only my e-mails"; Save as... names the search and keeps it as a search folder (butSaveOnly
     updates the folder being edited). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<table cellpadding="2" cellspacing="0">
	<tr>
		<td><asp:Label ID="txtSimpleInputLabel" runat="server" Text="Search for:" /></td>
		<td><asp:TextBox ID="txtSimpleInput" runat="server" Width="320px" /></td>
		<td><asp:Label ID="txtDateLimitLabel" runat="server" Text="Sent:" /></td>
		<td><select id="lbDateLimit" runat="server"></select></td>
		<td><asp:Button ID="butSearchSimple" runat="server" Text="Search" OnClick="butSearchSimple_Click" /></td>
		<td>
			<asp:Button ID="butSaveOnly" runat="server" Text="Save" Visible="false" OnClick="butSaveOnly_Click" />
			<input id="butShowSaveSearch" runat="server" type="button" value="Save as..."
				onclick="var p = document.getElementById('simpleSaveSearch'); p.style.display = p.style.display == 'none' ? '' : 'none';" />
		</td>
	</tr>
	<asp:PlaceHolder ID="plhMyEmails" runat="server" Visible="false">
	<tr>
		<td></td>
		<td colspan="5"><asp:CheckBox ID="chkMyEmails" runat="server" Text="Only my e-mails" /></td>
	</tr>
	</asp:PlaceHolder>
	<tr id="simpleSaveSearch" style="display: none">
		<td><asp:Label ID="txtSearchNameLabel" runat="server" Text="Folder name:" /></td>
		<td colspan="5">
			<input id="txtSearchName" runat="server" type="text" style="width: 240px" />
			<asp:Button ID="butSaveSearch" runat="server" Text="Save search folder" OnClick="butSaveSearch_Click" />
		</td>
	</tr>
</table>
<asp:LinkButton ID="lnkSwitchMode" runat="server" Text="Advanced search" OnClick="lnkSwitchMode_Click" />
