<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.auditing_dataintegrityview" %>
<%-- The details of one SQL Server trace event (auditing_dataintegrityview), opened from the data integrity report: the
     query string (Base64, built by the list) carries the event, the server and the trace row; the SQL text of the
     event comes from the audit database (GetDIData), one row per database for a batch. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>Properties</title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 10px; }
.viewHeader { font-size: 11pt; font-weight: bold; color: #1c3f6e; margin: 8px 0 4px 0; }
.viewError { margin: 6px 0; padding: 6px; border: 1px solid #c00000; background: #fff0f0; color: #c00000; }
.viewTable td { padding: 2px 6px 2px 0; vertical-align: top; }
.RadGrid table { width: 100%; border-collapse: collapse; }
.RadGrid th { text-align: left; background: #eef3fa; border-bottom: 1px solid #7f9db9; padding: 3px 5px; font-weight: normal; }
.RadGrid td { padding: 3px 5px; border-bottom: 1px solid #e4e8f0; vertical-align: top; }
</style>
</head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<asp:PlaceHolder ID="phErrorMsg" runat="server" Visible="false">
		<div class="viewError"><asp:Label ID="lblErrorMsg" runat="server" /></div>
	</asp:PlaceHolder>
	<div class="viewHeader"><asp:Label ID="lblDetailsHeader" runat="server" Text="Details" /></div>
	<table class="viewTable" cellpadding="0" cellspacing="0">
		<tr><td><asp:Label ID="lblDateTime" runat="server" Text="Date/Time:" /></td><td><asp:Label ID="lblDateTimeValue" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblEventType" runat="server" Text="Event:" /></td><td><asp:Label ID="lblEventTypeValue" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblServer" runat="server" Text="SQL Server:" /></td><td><asp:Label ID="lblServerValue" runat="server" /></td></tr>
		<asp:PlaceHolder ID="phDatabase" runat="server"><tr><td><asp:Label ID="lblDatabase" runat="server" Text="Database:" /></td><td><asp:Label ID="lblDatabaseValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phDatabaseUser" runat="server"><tr><td><asp:Label ID="lblDatabaseUser" runat="server" Text="Database user:" /></td><td><asp:Label ID="lblDatabaseUserValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phAction" runat="server"><tr><td><asp:Label ID="lblAction" runat="server" Text="Action:" /></td><td><asp:Label ID="lblActionValue" runat="server" /></td></tr></asp:PlaceHolder>
		<asp:PlaceHolder ID="phOriginatingFrom" runat="server"><tr><td><asp:Label ID="lblOriginatingFrom" runat="server" Text="Originating from:" /></td><td><asp:Label ID="lblOriginatingFromValue" runat="server" /></td></tr></asp:PlaceHolder>
	</table>
	<div class="viewHeader"><asp:Label ID="lblTrace" runat="server" Text="SQL text" /></div>
	<asp:Label ID="lblTraceDetail" runat="server" Visible="false" />
	<radT:RadGrid ID="RadDataIntegrityDataGrid" runat="server" AutoGenerateColumns="false" Visible="false">
		<MasterTableView AutoGenerateColumns="false">
			<Columns>
				<radT:GridTemplateColumn HeaderText="Database">
					<ItemTemplate><%# GetDatabaseValue(Container.DataItem) %></ItemTemplate>
				</radT:GridTemplateColumn>
				<radT:GridTemplateColumn HeaderText="SQL text">
					<ItemTemplate><%# GetSQLTextValue(Container.DataItem) %></ItemTemplate>
				</radT:GridTemplateColumn>
			</Columns>
		</MasterTableView>
	</radT:RadGrid>
	<p style="text-align: right"><input type="button" class="button" value="OK" onclick="window.close();" /></p>
</form>
</body>
</html>
