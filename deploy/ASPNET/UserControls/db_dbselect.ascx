<%@ Control Language="C#" AutoEventWireup="true" Inherits="BradaTro.Mar6Admin.ManagementUI.Controls.Pages_db_dbselect" %>
<%-- Archive-store wizard, step "dbselect": a new or existing database on the chosen SQL Server (SQL Server stores only). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<p><asp:Label ID="lblNote" runat="server" Text="Select the database:" /></p>
<p><asp:Label ID="lblDatabase" runat="server" /></p>
<asp:RadioButtonList ID="dbList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="dbList_SelectedIndexChanged" />
