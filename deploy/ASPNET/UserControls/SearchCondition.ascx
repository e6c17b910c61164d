<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UserControls.SearchCondition" %>
<%-- One condition of the advanced search (SearchCondition): the field, then the input its kind needs (text, folder
     path, date with before/after/exactly, size in KB with smaller/greater/exactly); Remove drops the row (the
     grid's "Remove" command). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<table cellpadding="1" cellspacing="0"><tr>
	<td><asp:DropDownList ID="comboFields" runat="server" AutoPostBack="true" Width="150px" OnSelectedIndexChanged="comboFields_SelectedIndexChanged" /></td>
	<td>
		<asp:PlaceHolder ID="plhTextCondition" runat="server">
			<input id="txtText" runat="server" type="text" style="width: 260px" />
			<span id="imgHelp" runat="server" style="cursor: help">?</span>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhFolderCondition" runat="server" Visible="false">
			<input id="txtFolder" runat="server" type="text" style="width: 260px" />
			<span id="imgTree" runat="server" style="cursor: pointer">...</span>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhDateCondition" runat="server" Visible="false">
			<select id="comboDateCondition" runat="server"></select>
			<radT:RadDatePicker ID="txtDate" runat="server" />
			<span id="imgCalendar" runat="server"></span>
		</asp:PlaceHolder>
		<asp:PlaceHolder ID="plhNumericCondition" runat="server" Visible="false">
			<asp:DropDownList ID="comboNumericCondition" runat="server" />
			<input id="txtNumeric" runat="server" type="text" style="width: 80px" /> KB
		</asp:PlaceHolder>
	</td>
	<td><asp:LinkButton ID="hlRemove" runat="server" CommandName="Remove" CausesValidation="false"><span id="imgRemove" runat="server">Remove</span></asp:LinkButton></td>
</tr></table>
