<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_audit_dbselect" %>
<%-- SQL Server auditing wizard, step "dbselect": a new audit database on the SQL Server, or one of its databases
     (Session DatabaseDetails, read by the serverselect step). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="lblTitle" runat="server" CssClass="title" Text="Audit database" />
<p><asp:RadioButton ID="RB_New" runat="server" GroupName="Db" Text="Create a new database" AutoPostBack="true" OnCheckedChanged="RB_New_CheckedChanged" /></p>
<p style="margin-left: 20px"><asp:Label ID="lbDbName" runat="server" Text="Name: " /><asp:TextBox ID="tbDbName" runat="server" CssClass="editbox" MaxLength="100" />
	<asp:Image ID="IMG_DbNameError" runat="server" AlternateText="!" Visible="false" /></p>
<p><asp:RadioButton ID="RB_Existing" runat="server" GroupName="Db" Text="Use an existing database" AutoPostBack="true" OnCheckedChanged="RB_New_CheckedChanged" /></p>
<div style="margin-left: 20px">
	<asp:RadioButtonList ID="dbList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="dbList_SelectedIndexChanged" />
	<asp:Label ID="lbNoDbs" runat="server" Visible="false" Text="The SQL Server has no databases to choose from." />
</div>
