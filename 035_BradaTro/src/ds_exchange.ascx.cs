#define TRACE
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;

using BradaTro.Ada.Services;

using Telerik.WebControls;

using BradaTro.CS;

public partial class Pages_ds_exchange : System.Web.UI.UserControl, IDataSourcesWizardPage
{
    #region cons

    private const string _cat = "auditDI";
    private const string _subcat = "ASCX";


    #endregion
    #region init

    protected override void OnInit(EventArgs e)
    {
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        base.OnInit(e);
    }

    protected void Page_Load(object sender, System.EventArgs e)
    {

    }
    
    public void InitPage(IDataSourcesHostPage host)
    {
        this.hostPage = host;
    }
    #endregion

    #region code

    public void DisplayPage()
    {
        // display page and init all variables      
        BuildLocationsList();
        RadDatabaseGrid.DataSource = locationsList;

        // Disable the radio button if it is in editing mode
        // The locationID must be an int >= 0 in order to be in editing mode
        if (Convert.ToInt32(Request.QueryString["locid"]) > -1)
        {
            this.RadDatabaseGrid.Enabled = false;
        }

        // Keep from loosing the ViewState of the radio buttons.
        // If these actions are not used, the radio button that I would check
        // through the radio.Checked = true will be lost...
        this.DataBind();
        hostPage.FinishEnabled = false;
    }    
    public bool ValidatePage()
    {
        bool valid = true;
        
        // The list has to be rebuilt on postback, because grid row indexes are used as positions
        // in it and it is not kept between requests.
        BuildLocationsList();

        Dictionary<string, string> selectedLocations;
        selectedLocations = (Dictionary<string, string>)Session["locations"];

        InternalLocation newLocation = null;

        RadioButton rb;
        foreach (GridItem item in RadDatabaseGrid.Items)
        {
            rb = item.FindControl("defaultRd") as RadioButton;
            // Only the first visible, checked radio counts. This loop reads rb without a null
            // check, unlike the one in PersistData.
            if (rb.Checked && rb.Visible)
            {
                newLocation = locationsList[item.ItemIndex];
                break;
            }
        }

        if (newLocation != null)
        {
            //check if archive already used -> skip this check in editing mode        
            //if this datasource has already been selected throw an error
            if (Convert.ToInt32(Request.QueryString["locid"]) == -1 && selectedLocations != null)
            {
                foreach (KeyValuePair<string, string> kvp in selectedLocations)
                {
                    if (kvp.Value.Equals(newLocation.ADSPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        valid = false;
                        break;
                    }
                }

                if (!valid)
                {
                    hostPage.ShowErrorMessage(StringsProvider1.GetString("/ds_exchange_ascx..ErrorJournalingMailboxInUse"));
                }
            }
        }
        else
        {
            valid = false;
            hostPage.ShowErrorMessage(StringsProvider1.GetString("/ds_exchange_ascx..ErrorOneJournalingMailbox"));
        }

        return valid;
    }
    public void PersistData()
    {
        BuildLocationsList();

        InternalLocation selectedLocation = null;

        // Easier to get the items collection from the item
        GridItemCollection sitems = this.RadDatabaseGrid.Items;

        // Find the location that is checked
        RadioButton rb;
        foreach (GridItem item in sitems)
        {
            rb = item.FindControl("defaultRd") as RadioButton;
            if (rb != null && rb.Checked && rb.Visible && item.ItemIndex < locationsList.Count)
            {
                selectedLocation = locationsList[item.ItemIndex];
                break;
            }
        }

        if (selectedLocation != null)
        {
            // if this location is not the same as the current then update it            
            Location newLocation = new Location();
            newLocation.DatasourceName = selectedLocation.ADSPath;
            newLocation.Active = hostPage.LocationConfig.Active;
            newLocation.SourceType = (selectedLocation.Type == ExLocationType.PublicFolder ? LocationSourceType.PF : LocationSourceType.Mailbox);

            // check if we need to replace the ldap settings (if the type has changed then replace it)
            if (Convert.ToInt32(Request.QueryString["locid"]) == -1)
            {
                // The Location should not be overwritten (e.g. clear all containers) if the same mailbox has been chosen.
                // If the user didn't change the mailbox then the conditions will be kept.
                if (hostPage.ExtraInfo["Mailbox"] == null ||
                    !hostPage.ExtraInfo["Mailbox"].ToString().Equals(selectedLocation.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (selectedLocation.IsLocal)
                    {
                        // Local stores use OLE DB with the mailbox and server recorded; other
                        // stores use LDAP.
                        newLocation.Type = LocationType.ExOleDb;
                        ExOleDbLocation oleDB = new ExOleDbLocation();
                        oleDB.Mailbox = selectedLocation.Name;
                        oleDB.ServerName = selectedLocation.Server;
                        hostPage.ExOleDbConfig = oleDB;
                    }
                    else
                    {
                        newLocation.Type = LocationType.EWS;
                    }

                    // Default type should be IMAP.
                    ImapLocation imap = new ImapLocation();
                    // The defaults reset the IMAP settings to port 143 with IMAP turned off for
                    // each newly chosen mailbox.
                    imap.Port = 143;
                    hostPage.ImapConfig = imap;
                    hostPage.ExtraInfo["Imap"] = false;
                    
                    hostPage.LocationConfig = newLocation;
                }

                hostPage.IsExchangeTypeLocal = selectedLocation.IsLocal;
            }

            // save the location info
            hostPage.ExtraInfo["Server"] = selectedLocation.Server;

            // Save the name of the mailbox (in case the user goes back) to be able to find out if the user decide to chose another mailbox in the /ds_exchange.ascx
            hostPage.ExtraInfo["Mailbox"] = selectedLocation.Name;

            //save stores in a string
            string szStoreList = string.Empty;
            // Every store sharing the selected ADS path is joined into a comma-separated list,
            // e.g. "Store A, Store B". The ADS path comparison is case-sensitive.
            foreach(BradaTro.Ada.Services.AdaExchangeLocation store in this.storesList)            
            {
                if (string.Compare(store.ADSPath, selectedLocation.ADSPath, false) == 0) 
                    szStoreList = string.Format("{0}{1}",szStoreList.Equals(string.Empty) ? "" : szStoreList + ", ", store.StoreName);
            
            }            
            hostPage.ExtraInfo["StoreName"] = szStoreList;
        }
        else
        {
            hostPage.LocationConfig.DatasourceName = string.Empty;
        }
    }

    private void BuildLocationsList()
    {
        // The list is built once per request; locationsList stays null until this runs, and every
        // helper that indexes it relies on that.
        if (locationsList == null)
        {            
            DataSourcesHelper dsh = new DataSourcesHelper();
            this.storesList = dsh.GetExchangeLocations();
            
            // create a list which we like
            locationsList = new List<InternalLocation>();
            bool bNoJournaling = true;
            bool bJuornalingMissingBackend = false;

            InternalLocation realSource;
            foreach (BradaTro.Ada.Services.AdaExchangeLocation store in storesList)
            {
                realSource = new InternalLocation();

                realSource.ADSPath = store.ADSPath;
                realSource.Name = store.Email;
                realSource.Type = store.Type;
                realSource.IsLocal = store.IsLocal;
                realSource.Server = store.Server;
                realSource.StoreName = store.StoreName;

                // Contains uses InternalLocation's own equality; entries it finds equal to one
                // already in the list are dropped.
                if (!locationsList.Contains(realSource))
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("Mailbox Details: {0}, {1}, {2}", store.ADSPath, store.Email, store.StoreName), _cat);

                    // record if this server has not explicitly been disabled for journaling, but has not
                    // been journaled to on this server yet, so that we can warn if this is the case
                    if (string.IsNullOrEmpty(realSource.ADSPath)) bJuornalingMissingBackend = true;
                    else bNoJournaling = false;

                    locationsList.Add(realSource);
                }
            }

            try
            {
                locationsList.Sort(new NameComparer());
                // No stores, or no store with an ADS path, shows the not-enabled warning; if some
                // are missing a path, the restart warning is shown.
                if (bNoJournaling || locationsList.Count == 0)
                {
                    this.lblJournalingWarning.Text = StringsProvider1.GetString("/ds_exchange_ascx..JournalingNotEnabled");
                }
                else if (bJuornalingMissingBackend && locationsList.Count > 0)
                {
                    this.lblJournalingWarning.Text = StringsProvider1.GetString("/ds_exchange_ascx..JournalingNotEnabledRestart");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Warning: An exception occured while sorting servers [ASCX]: " + ex.Message + ", Details: " + ex.StackTrace, _cat);
            }
        }
    }

    protected int SelectedSource
    {
        get
        {
            for (int i = 0; i < locationsList.Count; i++)
            {
                if (!string.IsNullOrEmpty(locationsList[i].ADSPath) && string.Compare(locationsList[i].ADSPath, hostPage.LocationConfig.DatasourceName, false) == 0)
                {
                    return i;
                }
            }

            // Falls back to the first row when no location matches the saved data source name,
            // including when names differ only in case.
            return 0;
        }
    }

    public string GetDatasourceNameColumn(int id)
    {
        if (id < locationsList.Count)
        {
            return locationsList[id].Name;
        }

        return "";
    }

    public string GetDatasourceJournalingColumn(int id)
    {
        string szStoreList = string.Empty;
        if (id < locationsList.Count)
        {   
            string szADSPath = locationsList[id].ADSPath;
            foreach (BradaTro.Ada.Services.AdaExchangeLocation store in this.storesList)
            {
                if (string.Compare(store.ADSPath, szADSPath, false) == 0)
                    szStoreList = string.Format("{0}{1}", szStoreList.Equals(string.Empty) ? "" : szStoreList + "<br>", store.StoreName);
            }
        }

        return szStoreList;
    }
    
    protected string ResolveServer(int id)
    {
        string type = StringsProvider1.GetString("/ds_exchange_ascx..ServerNotSupported");

        if (id >= locationsList.Count) return "";

        InternalLocation source = locationsList[id];

        // Check that it is a valid Exchange store
        if (string.IsNullOrEmpty(source.Name) || string.IsNullOrEmpty(source.ADSPath))
        {
            type = StringsProvider1.GetString("/ds_exchange_ascx..ServerJournalingNotEnabled");
        }

        switch (source.Type)
        {
            case ExLocationType.Mailbox:
                type = source.IsLocal ? StringsProvider1.GetString("/ds_exchange_ascx..ServerLocalServer") : StringsProvider1.GetString("/ds_exchange_ascx..ServerRemoteServer");
                break;
            case ExLocationType.PublicFolder:
                type = StringsProvider1.GetString("/ds_exchange_ascx..ServerPublicFolder");
                break;
        }

        return type;
    }

    public bool GetRadioEnabled(int id)
    {
        bool enabled = false;
        if (id < locationsList.Count)
        {
            InternalLocation source = locationsList[id];
            // A row is selectable only when name, ADS path and server are all present.
            if (!string.IsNullOrEmpty(source.Name) && !string.IsNullOrEmpty(source.ADSPath) && !string.IsNullOrEmpty(source.Server))
            {
                enabled = true;
            }
        }

        return enabled;
    }
    #endregion code
    private IDataSourcesHostPage hostPage;
    List<InternalLocation> locationsList;
    BradaTro.Ada.Services.AdaExchangeLocation[] storesList;

}
