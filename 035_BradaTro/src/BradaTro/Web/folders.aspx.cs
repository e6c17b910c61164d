/*
 * Shows the user's saved search folders in a grid and lets the user open, edit or delete them.
 * Folder ids and names come from the SFHolder elements of the host's XML tree. FoldersListBind
 * turns these elements into SFHolder objects, and FoldersList_ItemDataBound gives each row its
 * hover and click scripts and a localized name. When the master page is a ViewMaster, OnInit sets
 * delayedLoad, Page_Load then does nothing, and the grid fills only on the master's Load or
 * Refresh actions; otherwise Page_Load binds on the first request. Grid commands change the stored
 * tree and answer by emitting a script into the grid.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BradaTro.Web.Code;
using Telerik.WebControls;
using Search.Query;

namespace BradaTro.Web
{
	public class Folders : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Image imgTop;
		protected System.Web.UI.WebControls.Label txtTitle;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label txtDescription;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
		protected Telerik.WebControls.RadGrid FoldersList;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

		#region Constants

		/// <summary>
		/// Trace category used for every message this page writes.
		/// </summary>
		private const string _cat = "folders";

		#endregion

		/// <summary>
		/// Set in OnInit only when a ViewMaster master exists; while true, Page_Load returns early
		/// and binding waits for vm_Action.
		/// </summary>
		private bool delayedLoad = false;

		#region ViewMaster

		protected void DisplayException(Exception se)
		{
			ViewMaster master = Master as ViewMaster;
			if(master != null)
			{
				master.DisplayException(se);
			}
		}

		/// <summary>
		/// These wrappers pass on the master's script text, or an empty string when the master is
		/// not a ViewMaster, so callers can always assign the result.
		/// </summary>
		protected string GetHideWarningScript()
		{
			ViewMaster master = Master as ViewMaster;
			if(master != null)
			{
				return master.GetHideWarningScript();
			}
			return "";
		}

		protected string GetRequestStartScript()
		{
			ViewMaster master = Master as ViewMaster;
			if(master != null)
			{
				return master.GetRequestStartScript();
			}
			return "";
		}

		protected string GetRequestEndScript()
		{
			ViewMaster master = Master as ViewMaster;
			if(master != null)
			{
				return master.GetRequestEndScript();
			}
			return "";
		}
		#endregion

		#region page control - form events

		protected override	void OnInit(EventArgs e)
		{
			StringsProvider1.BeginInit();
			StringsProvider1.EndInit();

			StringsProvider2.BeginInit();
			StringsProvider2.EndInit();

			StringsProvider3.BeginInit();
			StringsProvider3.EndInit();

			base.OnInit (e);
			ViewMaster master = Master as ViewMaster;
			if(master != null)
			{
				// From here on Page_Load skips binding, so the grid stays empty unless the master
				// raises a Load or Refresh action.
				delayedLoad = true;
				master.Action +=new ViewMaster.ActionHandler(vm_Action);

				// attach client script methods to grid
				FoldersList.ClientSettings.ClientEvents.OnRequestStart	= this.GetRequestStartScript();
				FoldersList.ClientSettings.ClientEvents.OnRequestEnd	= this.GetRequestEndScript();
			}
		}

		/// <summary>
		/// Refresh and Load both rebind the whole grid; any other action is ignored.
		/// </summary>
		private void vm_Action(object sender, ViewMaster.PageAction action)
		{
			switch(action)
			{
				case ViewMaster.PageAction.Refresh:
					System.Diagnostics.Trace.WriteLine("Full refresh", _cat);
					Refresh();
					break;
				case ViewMaster.PageAction.Load:
					System.Diagnostics.Trace.WriteLine("Delayed loading search page", _cat);
					Refresh();
					break;
			}
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Loading folders page", _cat);

			if(delayedLoad)
			{
				return;
			}

			// only refresh on a first request that is not a combo box callback
			if(!this.Page.IsPostBack && !this.Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase))
			{
				Refresh();
			}
		}

		protected void Refresh()
		{
			// Binding runs inside an AdaCallContext entered with false, and the using block
			// disposes it when binding ends.
			using(BradaTro.Ada.Security.AdaCallContext Context = BradaTro.Ada.Security.AdaCallContext.Enter(false))
			{
				System.Diagnostics.Trace.WriteLine("Refresh", _cat);
				FoldersListBind();
			}
		}
		#endregion

		#region FoldersList methods
		/// <summary>
		/// Rebuilds the grid's data source from scratch on every call. Any failure is traced and
		/// shown through the master, and the grid keeps whatever it last bound; for example, an
		/// SFHolder element missing its FolderId or FolderName attribute causes such a failure.
		/// </summary>
		protected void FoldersListBind()
		{
			GeneralHelper gh = null;
			System.Xml.XmlDocument xmlTree = null;
			System.Xml.XmlNodeList nodeList = null;
			System.Collections.Generic.List<SFHolder> foldersList = null;
			ViewMaster master = null;

			try
			{
				System.Diagnostics.Trace.WriteLine("Getting folders list", _cat);
				gh = new GeneralHelper(this.Context);
				xmlTree = gh.Host.GetTree();
				// The // path matches SFHolder elements at any depth, not only direct children; no
				// matches binds an empty grid.
				nodeList = xmlTree.DocumentElement.SelectNodes("//SFHolder");
				foldersList = new System.Collections.Generic.List<SFHolder>();

				foreach(System.Xml.XmlNode nod in nodeList)
				{
					foldersList.Add(new SFHolder(nod.Attributes["FolderId"].Value, nod.Attributes["FolderName"].Value, null));
				}

				this.FoldersList.DataSource = foldersList;
				this.FoldersList.DataBind();
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: " + ex.Message, _cat);
				master = Master as ViewMaster;
				if(master != null)
				{
					master.DisplayException(ex);
				}
			}
		}

		/// <summary>
		/// Runs for every grid item; header, footer and other items carry no SFHolder and are left
		/// unchanged.
		/// </summary>
		protected void FoldersList_ItemDataBound(object sender, Telerik.WebControls.GridItemEventArgs e)
		{
			const string STR_OnmouseOverScript = "document.getElementById('{0}').style.color='#0000ff';";
			const string STR_OnmouseOutScript = "document.getElementById('{0}').style.color='#000000';";
			const string STR_Script = "javascript:location.replace('searchfolder.aspx?folderid={0}')";

			SFHolder sfholder = e.Item.DataItem as SFHolder;
			if(sfholder != null)
			{
				System.Web.UI.WebControls.Label lblFolder = e.Item.FindControl("txtFolderName") as System.Web.UI.WebControls.Label;

				if(lblFolder != null)
				{
					e.Item.Attributes["onmouseover"] = string.Format(STR_OnmouseOverScript, lblFolder.ClientID);
					e.Item.Attributes["onmouseout"] = string.Format(STR_OnmouseOutScript, lblFolder.ClientID);
					// The click handler goes on the third cell only when the row has at least
					// three. location.replace navigates without adding a browser history entry.
					if(e.Item.Controls.Count >= 3)
					{
						((Telerik.WebControls.GridTableCell)e.Item.Controls[2]).Attributes["onclick"] = string.Format(STR_Script, EncodeScriptString(sfholder.FolderId.ToLower()));
					}

					lblFolder.Text = GetFolderDisplayName(sfholder.FolderName);
				}
			}
		}

		/// <summary>
		/// Looks up the folder name as a key in StringsProvider3. A null or empty result falls back
		/// to the raw name, so a user-defined name with no entry is shown as typed.
		/// </summary>
		private string GetFolderDisplayName(string folder)
		{
			string localized = StringsProvider3.GetString(this, folder);

			if(string.IsNullOrEmpty(localized) == false)
			{
				return localized;
			}

			return folder;
		}

		private static string EncodeScriptString(string value)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
			foreach(char c in value)
			{
				if((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.')
				{
					sb.Append(c);
				}
				else
				{
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Adds the script as a literal child of the grid, so it is sent with the grid's markup and
		/// runs when the browser reaches it.
		/// </summary>
		public void AttachClientScript(string script)
		{
			System.Web.UI.LiteralControl newLit = new System.Web.UI.LiteralControl(string.Format("<script type='text/javascript'>{0}</script>", script));
			FoldersList.Controls.Add(newLit);
		}
		#endregion

		#region FoldersList events

		/// <summary>
		/// Both commands read the folder id from CommandArgument; other command names do nothing.
		/// </summary>
		protected void FoldersList_ItemCommand(object source, Telerik.WebControls.GridCommandEventArgs e)
		{
			string strScript = "";
			switch (e.CommandName)
			{
				case "Edit":
					strScript = "window.location = '{0}'";
					strScript = string.Format(strScript,"search.aspx?fid=" + EncodeScriptString(e.CommandArgument.ToString().ToLower()));
					AttachClientScript(strScript);
					break;
				case "Delete":
					strScript = "window.parent.RefreshAndOpenDirect('{0}')";
					GeneralHelper gh = new GeneralHelper(this.Context);
					// The node is identified by the same searchfolder.aspx?folderid= form that the
					// row click uses, lower-cased, under the folders.aspx node. The change is
					// saved before the parent window is told to refresh.
					gh.Host.RemoveUserNode("searchfolder.aspx?folderid=" + e.CommandArgument.ToString().ToLower(), "folders.aspx");
					gh.Host.SaveConfigFile();
					strScript = string.Format(strScript, "folders.aspx");
					AttachClientScript(strScript);
					break;
			}
		}
		#endregion
	}
}
