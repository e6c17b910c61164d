<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_audit_trace" %>
<%-- SQL Server auditing wizard, step "trace": whether the SQL Server traces the archive stores, and the folder on
     the SQL Server's machine where it writes the trace files. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="lblTitle" runat="server" CssClass="title" Text="SQL Server traces" />
<p><asp:CheckBox ID="cbEnableTrace" runat="server" Text="Audit the archive stores of this SQL Server" AutoPostBack="true" OnCheckedChanged="cbEnableTrace_CheckedChanged" /></p>
<p><asp:Label ID="lbTrace" runat="server" Text="Folder of the trace files on the SQL Server " /><asp:Label ID="lbServer" runat="server" Text='<%# HttpUtility.HtmlEncode(ServerName) %>' />:<br />
	<asp:TextBox ID="tbPath" runat="server" CssClass="editbox" Width="360px" />
	<asp:Image ID="IMG_PathError" runat="server" AlternateText="!" Visible="false" />
	<asp:Label ID="LBL_NameError" runat="server" CssClass="WarningLabel" /></p>
<p><asp:Label ID="lblImportant" runat="server" Text="The folder is on the SQL Server's machine and the SQL Server's service account must be able to write to it." /></p>
