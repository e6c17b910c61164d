<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_db_userstest" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- Archive-store wizard, step "userstest": callbacks that create and test the SQL logins (SQL Server stores only). --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<rad:RadCallback ID="RadCallback1" runat="server" OnCallback="RadCallback_Callback"
	ControlsToUpdate="LBL_Progress2" />
<p><asp:Label ID="LBL_Progress2" runat="server" /></p>
