<%@ Control Language="C#" AutoEventWireup="true" Inherits="Pages_audit_load" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- SQL Server auditing wizard (?analyse=true), step "load": callbacks that stop the traces, load the trace files
     into the audit database, update the audit data and start the traces again. --%>
<loc:StringsProvider ID="StringsProvider1" runat="server" />
<rad:RadCallback ID="RadCallback" runat="server" OnCallback="RadCallback_Callback"
	ControlsToUpdate="LBL_Progress" />
<p><asp:Label ID="LBL_Progress" runat="server" /></p>
