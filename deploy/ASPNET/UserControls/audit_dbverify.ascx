<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_audit_dbverify" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- SQL Server auditing wizard, step "dbverify": a chain of callbacks to the Store (create the database, connection,
     schema type, create or verify the schema, the trace, the login); each answer names the next step and brings
     the progress text. The host's UpdateProg enables the wizard's buttons when the chain ends. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<rad:RadCallback ID="RadCallback" runat="server" OnCallback="RadCallback_Callback"
	ControlsToUpdate="LBL_Progress" />
<p><asp:Label ID="LBL_Progress" runat="server" /></p>
