/*
 * Fills a server drop-down on demand. When the combo requests items, the handler asks a store
 * management instance for the servers that match an Eml, MsSql-to-MsSql schema description. It
 * binds them, sorts them ascending and clears the selection. Page_Load does nothing.
 */
using System;
using System.Diagnostics;
using Store.Management;
using Telerik.WebControls;
using BradaTro.Ada.Security;
using Trace = System.Diagnostics.Trace;
using System.Data.SqlClient;
using Store.Dal;
using EventLog = System.Diagnostics.EventLog;


public class Pages_ComboStreamer : System.Web.UI.Page
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected Telerik.WebControls.RadComboBox RDDL_Servers;

    protected void Page_Load(object sender, EventArgs e)
    {
    }

    protected void RDDL_Servers_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
    {
        Store.Management.SchemaDetails sd = new Store.Management.SchemaDetails(Store.Management.MessageType.Eml, Store.Management.DatabaseType.MsSql, Store.Management.DatabaseType.MsSql);
        BradaTro.Store.Management mgr = BradaTro.Store.Management.CreateInstance();
        using (AdaCallContext.Enter(false))
        {
            RDDL_Servers.DataSource = mgr.GetServers(sd);
            RDDL_Servers.DataBind();
            RDDL_Servers.SortItems(RadComboBoxSort.Ascending);
            // SelectedIndex -1 leaves no item selected, so the user must pick a server after the
            // list arrives.
            RDDL_Servers.SelectedIndex = -1;
        }
        return;
    }
}
