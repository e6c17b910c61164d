<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.LabelsStreamer" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- The label look-up of the categorization wizard's label combo (LabelsStreamer): the combo of the wizard's labels
     step (ExternalCallBackPage="~/labelsstreamer.aspx") asks here with its ID (rcbID) and the typed text, and the
     combo of the same ID below answers, 60 at a time, with the labels of the categorization policies (kept in the
     session by categorization.aspx) and the retention labels of the archive stores. Not a page to show: the loader
     module passes *streamer.aspx at the root of the site through without the navigation tree. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server"><title>Labels</title></head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider1" runat="server" />
	<rad:RadComboBox ID="comboRetentionLabels" runat="server" EnableLoadOnDemand="true" OnItemsRequested="comboRetentionLabels_ItemsRequested" />
</form>
</body>
</html>
