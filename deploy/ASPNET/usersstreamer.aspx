<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.UsersStreamer" %>
<%@ Register Assembly="Telerik.WebControls" Namespace="Telerik.WebControls" TagPrefix="rad" %>
<%-- The directory look-ups of the combos that load as the user types (UsersStreamer): a combo of another page with
     ExternalCallBackPage="usersstreamer.aspx" asks here with its own ID (rcbID) and the typed text, and the combo of
     the same ID below answers with the matching accounts or groups. Not a page to show: the loader module passes
     *streamer.aspx at the root of the site through without the navigation tree. --%>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server"><title>Users</title></head>
<body>
<form id="form1" runat="server">
	<loc:StringsProvider ID="StringsProvider3" runat="server" />
	<rad:RadComboBox ID="cboAccounts" runat="server" EnableLoadOnDemand="true" OnItemsRequested="cboAccounts_ItemsRequested" />
	<rad:RadComboBox ID="comboManager" runat="server" EnableLoadOnDemand="true" OnItemsRequested="comboManager_ItemsRequested" />
	<rad:RadComboBox ID="OwnerBox" runat="server" EnableLoadOnDemand="true" OnItemsRequested="OwnerBox_ItemsRequested" />
	<rad:RadComboBox ID="AccountBox" runat="server" EnableLoadOnDemand="true" OnItemsRequested="AccountBox_ItemsRequested" />
	<rad:RadComboBox ID="comboGroup" runat="server" EnableLoadOnDemand="true" OnItemsRequested="comboGroup_ItemsRequested" />
	<rad:RadComboBox ID="comboFaGroup" runat="server" EnableLoadOnDemand="true" OnItemsRequested="comboFaGroup_ItemsRequested" />
	<rad:RadComboBox ID="comboRecipients" runat="server" EnableLoadOnDemand="true" OnItemsRequested="comboRecipients_ItemsRequested" />
	<rad:RadComboBox ID="comboSenders" runat="server" EnableLoadOnDemand="true" OnItemsRequested="comboSenders_ItemsRequested" />
	<rad:RadComboBox ID="comboUsers" runat="server" EnableLoadOnDemand="true" OnItemsRequested="comboUsers_ItemsRequested" />
	<rad:RadComboBox ID="comboUsersNoAlls" runat="server" EnableLoadOnDemand="true" OnItemsRequested="comboUsersNoAlls_ItemsRequested" />
	<rad:RadComboBox ID="ddlSharedMailboxGroup" runat="server" EnableLoadOnDemand="true" OnItemsRequested="ddlSharedMailboxGroup_ItemsRequested" />
	<rad:RadComboBox ID="ddlSharedMailboxAccount" runat="server" EnableLoadOnDemand="true" OnItemsRequested="ddlSharedMailboxAccount_ItemsRequested" />
</form>
</body>
</html>
