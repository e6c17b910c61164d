/*
 * Configuration page that lists data source locations in a grid and lets the user add, edit and
 * delete them, then save them into the master page's settings. The working set is a
 * DataSourcesHelper built from the master's settings on the first request. It is stored as XML in
 * ViewState under "helper", restored on every postback, and handed to the grid's ObjectDataSource
 * as its instance. Add and Edit register hidden fields and scripts that open a wizard window. When
 * the wizard returns, its callback writes the location XML as base64 into the pbControl hidden
 * field and posts back, and Page_Load applies it. Save copies the working set into the settings
 * and audits the change; Cancel does nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BradaTro.Web;
using BradaTro.CS;
using BradaTro.Ada.Security;

using Telerik.WebControls;
using BradaTro.Ada.Services;

public class Pages_datasources : System.Web.UI.Page
{
	/// <summary>
	/// Name of the hidden field that carries the wizard result; it is read directly from
	/// Request.Form, so it must match the rendered client name.
	/// </summary>
	private const string pbControl = "ctl00_plhContent_newdbs";
	private const string _cat = "MailServers";

	private DataSourcesHelper dataSources;

	protected System.Web.UI.WebControls.Image imgTop;
	protected System.Web.UI.WebControls.Label txtTitle;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
	protected System.Web.UI.WebControls.Label txtDescription;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
	protected RadGrid gridLocations;
	protected System.Web.UI.WebControls.Button btnAdd;
	protected System.Web.UI.WebControls.ObjectDataSource LocationsDataSource;
	protected System.Web.UI.WebControls.Button postBackButton;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

	/// <summary>
	/// Defines getters for the hidden fields named by placeholders {0} and {1} and for the fixed
	/// configExchange field; the doubled braces survive String.Format as literal braces.
	/// </summary>
	const string configScript =
		@"
				<script language=JavaScript>
					function GetConfigXml()
					{{  
						if(document.getElementsByName('{0}')!=null)
							return document.getElementsByName('{0}')[0].value
						else
							return '';
					}}
					function GetConfigId()
					{{
						if(document.getElementsByName('{1}')!=null)
							return document.getElementsByName('{1}')[0].value
						else
							return -1;
					}}		
                    function GetConfigExchange()
					{{
						if(document.getElementsByName('configExchange')!=null)
							return document.getElementsByName('configExchange')[0].value
						else
							return '';
					}}		
				</script>";

	/// <summary>
	/// WindowCallback stores the window's return value in hidden field {0} and then runs the
	/// postback reference {1}; pbNow only posts back.
	/// </summary>
	const string resultScript =
		@"
				<script language=JavaScript>
                    function WindowCallback(radWindow, returnValue)
                    {{
						if(document.getElementsByName('{0}')!=null)
							document.getElementsByName('{0}')[0].value = returnValue;
						{1};
					}}
                    function pbNow()
                    {{                        
                        {1};
                    }}
				</script>";

	/// <summary>
	/// Opens the wizard with locid set to the grid row index when editing, or -1 when adding.
	/// </summary>
	const string configWindowScript =
		@"<script language=JavaScript>
                    //alert('{0}');
					openWindow('{0}?locid={1}');
				</script>";

	protected string GetRemoveDataSrcTooltip()
	{
		return StringsProvider1.GetString(gridLocations, "RemoveDataSrcTT");
	}
	
	protected string GetEditDataSrcTooltip()
	{
		return StringsProvider1.GetString(gridLocations, "EditDataSrcTT");
	}

	/// <summary>
	/// Hooks save, cancel, grid and add events. Failures are only traced, so the page still
	/// renders.
	/// </summary>
	protected override void OnInit(EventArgs e)
	{
		try
		{
			//	
			// Start -> StringsProvider Support to use resource file for localized version
			//
			((ISupportInitialize)this.StringsProvider1).BeginInit();
			((ISupportInitialize)this.StringsProvider1).EndInit();
			((ISupportInitialize)this.StringsProvider2).BeginInit();
			((ISupportInitialize)this.StringsProvider2).EndInit();
			((ISupportInitialize)this.StringsProvider3).BeginInit();
			((ISupportInitialize)this.StringsProvider3).EndInit();

			ConfigurationViewMaster viewMaster = this.Master as ConfigurationViewMaster;
			if (viewMaster != null)
			{
				viewMaster.SavePressed += new BradaTro.Web.SaveButtonPressedEventHandler(Pages_DataSources_SavePressed);
				viewMaster.CancelPressed += new BradaTro.Web.CancelButtonPressedEventHandler(Pages_DataSources_CancelPressed);
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat);
			}
			
			gridLocations.ItemCommand+=new GridCommandEventHandler(gridLocations_ItemCommand);
			btnAdd.Click+=new EventHandler(btnAdd_Click);

			//
			// Dont forget to call the base class OnInit
			//
			base.OnInit(e);
		}
		catch(Exception ex)
		{
			System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
		}
	}	
	
	protected void Pages_DataSources_CancelPressed(object sender, EventArgs e)
	{
	}

	/// <summary>
	/// Inside a call context entered with true, replaces the settings' data sources with the
	/// working copy and logs the old and new values to the audit. Success or any exception is
	/// reported by the master page.
	/// </summary>
	protected void Pages_DataSources_SavePressed(object sender, EventArgs e)
	{
		//save the configuration settings
		using (AdaCallContext.Enter(true))
		{
			ConfigurationViewMaster viewMaster = this.Master as ConfigurationViewMaster;
			if (viewMaster != null)
			{
				try
				{
					//audit, get old data 

					using (AuditWrapper audit = new AuditWrapper(Context, ViewState))
					{
						CSDataSources oldSetting = viewMaster.settings.DataSources;

						//save the new configuration settings
						viewMaster.settings.DataSources = dataSources.DataSources;

						//log the action to audit 
						audit.LogConfigurationAction(dataSources.DataSources, oldSetting, CSType.DataSources);
					} //end using

					viewMaster.DisplaySaveSuccess();
				}
				catch (Exception exc)
				{
					viewMaster.DisplayException(exc);
				}
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: VM is missing. Save", _cat);
			}
		}
	}
	
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!this.Page.IsPostBack)
		{
			//load the configuration settings
			ConfigurationViewMaster viewMaster = this.Master as ConfigurationViewMaster;
			if (viewMaster != null)
			{
				using (AdaCallContext.Enter(false))
				{
					// return a copy, not a reference
					dataSources = new DataSourcesHelper(viewMaster.settings.DataSources);
				}
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: VM is missing. Load", _cat);
			}
			
			// Every request must leave the current working set in ViewState, because the helper
			// field does not survive between requests; StoreAndRebind does this after each change.
			this.ViewState["helper"] = DataSourcesHelper.SaveXml(dataSources);
		}
		else
		{
			if (this.ViewState["helper"] != null)
			{
				dataSources = DataSourcesHelper.LoadXml(this.ViewState["helper"].ToString());
			}
			// A non-empty hidden field means the wizard returned a result. It is applied in
			// Page_Load, before the control events of the same postback run.
			if (Request.Form[pbControl] != null && Request.Form[pbControl].Length > 0)
			{
				pbXml_TextChanged(null, null);
			}
		}

	}
		
	protected void LocationsDataSource_ObjectCreating(object sender, System.Web.UI.WebControls.ObjectDataSourceEventArgs e)
	{
		// Makes the data source bind to this page's working copy instead of creating its own
		// object.
		e.ObjectInstance = (object) dataSources;
	}

	#region EventHandlers
	protected void gridLocations_ItemCommand(object source, GridCommandEventArgs e)
	{
		string locationId;
		//switch on the type of button 
		switch(e.CommandName)
		{
			case "Delete":
				// The DataSourceName data key of the clicked row identifies the location to
				// remove; the change is then persisted and the grid rebound.
				locationId = gridLocations.MasterTableView.DataKeyValues[e.Item.ItemIndex]["DataSourceName"].ToString();
				dataSources.DeleteLocation(locationId);
				StoreAndRebind();
				break;
			case "Configure":
				gridLocations_EditCommand(source, e);
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Publishes the session map, then serializes the chosen location into the configXml hidden
	/// field and puts its name in configId. configExchange is set to "local", "remote" or empty,
	/// and the scripts that open the wizard and post its result back are registered.
	/// </summary>
	protected void gridLocations_EditCommand(object source, GridCommandEventArgs e)
	{
		SetSessionDetails();

		string locationId = gridLocations.MasterTableView.DataKeyValues[e.Item.ItemIndex]["DataSourceName"].ToString();
		int arrayIndex = dataSources.FindByDataSourceName(locationId);
		// Throws when the grid key is not in the working set.
		if (arrayIndex < 0) { throw new ArgumentOutOfRangeException(); }
		Location location = dataSources.GetLocations()[arrayIndex];
		
		string url = String.Format(configWindowScript, "datasourcewizard.aspx", e.Item.ItemIndex.ToString());

		// The UTF-16 encoding here must match the decoding in pbXml_TextChanged.
		byte[] tb = System.Text.Encoding.Unicode.GetBytes(LocationHolder.SaveXml(location));
		string inxml = System.Convert.ToBase64String(tb); 
		ClientScript.RegisterHiddenField("configXml", inxml);
		ClientScript.RegisterHiddenField("configId", locationId);
		
		// The row index is also used as the position in the Locations array, so grid order must
		// match array order.
		if (IsExchangeLocation(e.Item.ItemIndex))
		{
			if (IsExchangeLocationLocal(e.Item.ItemIndex))
			{
				ClientScript.RegisterHiddenField("configExchange", "local");
			}
			else
			{
				ClientScript.RegisterHiddenField("configExchange", "remote");
			}

		}
		else
		{
			ClientScript.RegisterHiddenField("configExchange", "");
		}

		string getConfig = String.Format(configScript, "configXml", "configId", "configExchange");
		ClientScript.RegisterClientScriptBlock(typeof(String), "configGet", getConfig);
		ClientScript.RegisterStartupScript(typeof(String), "configWindow", url);

		ClientScript.RegisterHiddenField(pbControl, "");
		string postback = ClientScript.GetPostBackEventReference(this, "");
		string results = String.Format(resultScript, pbControl, postback);
		ClientScript.RegisterClientScriptBlock(typeof(String), "configResults", results);
	}
	
	/// <summary>
	/// A new location starts with empty config fields, configExchange "true" and locid -1.
	/// </summary>
	protected void btnAdd_Click(object sender, EventArgs e)
	{
		SetSessionDetails();

		string url = String.Format(configWindowScript, "datasourcewizard.aspx", "-1");

		ClientScript.RegisterHiddenField("configXml", "");
		ClientScript.RegisterHiddenField("configId", "");
		
		ClientScript.RegisterHiddenField("configExchange", "true");
		string getConfig = String.Format(configScript, "configXml", "configId", "configExchange");
		ClientScript.RegisterClientScriptBlock(typeof(String), "configGet", getConfig);
		ClientScript.RegisterStartupScript(typeof(String), "configWindow", url);

		ClientScript.RegisterHiddenField(pbControl, "");
		string postback = ClientScript.GetPostBackEventReference(this, "");
		string results = String.Format(resultScript, pbControl, postback);
		ClientScript.RegisterClientScriptBlock(typeof(String), "configResults", results);
	}
	#endregion
	
	#region Helper Functions
	/// <summary>
	/// Builds Session["locations"]. Each key is a handler path: "user-mailbox-server" for IMAP (u,
	/// m, s gives "u-m-s"), otherwise the data source name. Each value is the ADS path of the
	/// matching exchange location, or the key itself. Dictionary.Add throws if two locations
	/// produce the same key.
	/// </summary>
	private void SetSessionDetails()
	{
		List<Location> locations = dataSources.GetLocations();
		Dictionary<string, string> locationsName = new Dictionary<string, string>();

		string adsPath = string.Empty;
		string handlerPath = string.Empty;
		ImapLocation imap;
		AdaExchangeLocation exch = null;
		foreach (Location location in locations)
		{
			if (location.Type.CompareTo(LocationType.Imap) == 0)
			{
				imap = ImapLocation.LoadXml(location.Config.OuterXml);
				if (imap != null)
				{
					handlerPath = String.Format("{0}-{1}-{2}", imap.User, imap.Mailbox, imap.Server);
				}
			}			
			else 
			{
				handlerPath = location.DatasourceName;
			}

			exch = FindExchangeLocationByPath(location.DatasourceName);
			if (exch != null)
			{
				adsPath = exch.ADSPath;
			}
			else
			{
				adsPath = handlerPath;
			}

			locationsName.Add(handlerPath, adsPath);
		}
		
		Session["locations"] = locationsName;
	}

	/// <summary>
	/// Persists the working set to ViewState, rebinds the grid and has the master page show that
	/// there are unsaved items.
	/// </summary>
	private void StoreAndRebind()
	{
		this.ViewState["helper"] = DataSourcesHelper.SaveXml(dataSources);
		gridLocations.Rebind();
		
		ConfigurationViewMaster viewMaster = this.Master as ConfigurationViewMaster;
		if (viewMaster != null)
		{
			using (AdaCallContext.Enter(false))
			{
				viewMaster.DisplayUnsavedItems();
			}
		}
		else
		{
			System.Diagnostics.Trace.WriteLine("Error: VM is missing. Store and bind", _cat);
		}
	}

	/// <summary>
	/// Any failure to decode or parse the posted value is swallowed and leaves location null, so
	/// only the rebind happens. The update is matched by the posted configId, which is empty for an
	/// added location.
	/// </summary>
	private void pbXml_TextChanged(object sender, EventArgs e)
	{
		Location location = null;

		try
		{
			byte[] tb = System.Convert.FromBase64String(Request.Form[pbControl]);
			string tStr = System.Text.Encoding.Unicode.GetString(tb);
			
			location	= LocationHolder.LoadXml(tStr);
		}
		catch
		{
		}

		if(location !=null)
		{
			dataSources.UpdateLocation(location, Request.Form["configId"]);
		}

		StoreAndRebind();
	}
	
	/// <summary>
	/// Returns the first exchange location whose ADSPath equals the given name in a case-sensitive
	/// comparison, or null if none does.
	/// </summary>
	private AdaExchangeLocation FindExchangeLocationByPath(string adsPath)
	{
		AdaExchangeLocation[] exchangeServers = dataSources.GetExchangeLocations();
		foreach (AdaExchangeLocation adaExchangeLocation in exchangeServers)
		{
			if (String.Compare(adaExchangeLocation.ADSPath, adsPath) == 0)
			{
				return adaExchangeLocation;
			}
		}
		return null;
	}

	private bool IsExchangeLocation(int id)
	{
		// Throws when the row index is past the end of Locations.
		if (dataSources.DataSources.Locations.Length <= id) { throw new ArgumentOutOfRangeException(); }
		dataSources.GetExchangeLocations();
		if (FindExchangeLocationByPath(dataSources.DataSources.Locations[id].DatasourceName) == null)
		{
			return false;
		}
		else
		{
			return true;
		}
	}

	private bool IsExchangeLocationLocal(int id)
	{
		if (dataSources.DataSources.Locations.Length <= id) { throw new ArgumentOutOfRangeException(); }
		dataSources.GetExchangeLocations();
		AdaExchangeLocation ael = FindExchangeLocationByPath(dataSources.DataSources.Locations[id].DatasourceName);
		if (ael != null && ael.IsLocal)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	#endregion

	#region Resolvers
	/// <summary>
	/// Server column: the IMAP server from its config, the matching exchange server, or "localhost"
	/// when neither resolves.
	/// </summary>
	protected string ResolveServer(object s)
	{
		Location location = (Location) s;
		if (location != null)
		{
			if (location.Type.CompareTo(LocationType.Imap) == 0)
			{
				ImapLocation imap = ImapLocation.LoadXml(location.Config.OuterXml);
				if (imap != null)
				{
					return imap.Server;
				}
			}
			else
			{
				AdaExchangeLocation ael = FindExchangeLocationByPath(location.DatasourceName);
				if (ael != null)
				{
					return ael.Server;
				}
			}
		}
		return "localhost";
	}

	/// <summary>
	/// Type column: a fixed label for exchange-backed locations, otherwise the localized custom
	/// label.
	/// </summary>
	protected string ResolveType(object s)
	{
		Location location = (Location) s;
		if (location != null)
		{
			if (FindExchangeLocationByPath(location.DatasourceName) != null)
			{
				return "Microsoft Exchange";
			}
		}
		return StringsProvider1.GetString(LocationsDataSource, "CustomResolveType");
	}
	
	/// <summary>
	/// Name column: the exchange email, else the data source name cut at its last '-', so "u-m-s"
	/// shows as "u-m". With no '-' at all, Remove(-1) throws and the whole name is returned.
	/// </summary>
	protected string ResolveName(object s)
	{
		Location location = (Location) s;
		if (location != null)
		{
			AdaExchangeLocation ael = FindExchangeLocationByPath(location.DatasourceName);
			if (ael != null)
			{
				return ael.Email;
			}
			try
			{
				return location.DatasourceName.Remove(location.DatasourceName.LastIndexOf('-'));
			}
			catch (Exception)
			{
				return location.DatasourceName;			
			}
		}
		return "";
	}

	/// <summary>
	/// Returns false only for a non-exchange location whose name has no '-', because Remove throws
	/// there; exchange locations and null are editable.
	/// </summary>
	protected bool CanEdit(object s)
	{
		Location location = (Location) s;
		if (location != null)
		{
			AdaExchangeLocation ael = FindExchangeLocationByPath(location.DatasourceName);
			if (ael == null)
			{
				try
				{
					location.DatasourceName.Remove(location.DatasourceName.LastIndexOf('-'));
				}
				catch (Exception)
				{
					return false;			
				}
			}
		}
		return true;
	}
	# endregion
}
