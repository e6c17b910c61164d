<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.auditing_bulkimport_printview" %>
<%@ Register Src="~/UserControls/audit_bulkimports_searchresults.ascx" TagPrefix="uc" TagName="BulkImportResults" %>
<%-- The print view of the bulk import audit report (auditing_bulkimport_printview): the whole list for the filter
     and sort in the query string (set by the report's print link), without menus or paging; printed on load. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>Bulk imports</title>
<style type="text/css">
body { font-family: Tahoma, Verdana, Arial, sans-serif; font-size: 9pt; margin: 10px; }
.printTitle { font-size: 12pt; font-weight: bold; color: #1c3f6e; margin-bottom: 8px; }
.printError { margin: 6px 0; padding: 6px; border: 1px solid #c00000; background: #fff0f0; color: #c00000; }
</style>
</head>
<body onload="<%= strWindowPrint %>">
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<div class="printTitle"><asp:Label ID="lblBulkImport" runat="server" Text="Bulk imports" /></div>
	<asp:PlaceHolder ID="phErrorMsg" runat="server" Visible="false">
		<div class="printError"><asp:Label ID="lblErrorMsg" runat="server" /></div>
	</asp:PlaceHolder>
	<uc:BulkImportResults ID="audit_bulkimports_searchresults" runat="server" />
</form>
</body>
</html>
