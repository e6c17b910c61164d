/*
 * Lets the database wizard choose a folder for a search index, browsing drives and folders
 * supplied by SearchQuery in a lazily expanding tree. DisplayPage fills in a default path and the
 * root drives. Expanding or clicking a node loads its subfolders and copies its path into the text
 * box. ValidatePage checks the typed path, then either attaches an existing index whose identity
 * matches the database or creates a new index in an empty location. PersistData writes the chosen
 * path into the host's index configuration, and each SearchQuery use inside these methods is
 * wrapped in AdaCallContext.Enter(false).
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Web.UI.WebControls;

using BradaTro.Ada.Elements;
using BradaTro.Ada.Security;

using Telerik.WebControls;
using Search.Query;

using LANDETRO.Common.Web.Localization;

public class Pages_db_index : System.Web.UI.UserControl, IDatabaseWizardPage
{
    protected Label lblNote;
    protected Label lblFullPath;
    protected TextBox TXB_Filename;
    protected System.Web.UI.WebControls.Image IMG_Error;
    protected Panel Panel1;
    protected RadTreeView RadTreeView1;
    protected StringsProvider StringsProvider1;

    /// <summary>
    /// Set by InitPage and required by IndexPath, the tree handlers and every wizard method.
    /// </summary>
    private IDatabaseHostPage hostPage;

    /// <summary>
    /// Reads the host's stored index root, not the text box.
    /// </summary>
    public string IndexPath { get { return this.hostPage.IndexConfig.RootPath; } }

    /// <summary>
    /// Reads the CheckFS app setting. TryParse leaves false when the setting is missing or
    /// unparsable, so True gives true and yes gives false.
    /// </summary>
    private bool ChekcFS
    {
        get
        {
            bool configFS;
            bool.TryParse(ConfigurationManager.AppSettings["CheckFS"], out configFS);
            return configFS;
        }
    }

    protected override void OnInit(EventArgs e)
    {
        ((ISupportInitialize)this.StringsProvider1).BeginInit();
        ((ISupportInitialize)this.StringsProvider1).EndInit();
        base.OnInit(e);
    }

    /// <summary>
    /// The error icon is hidden on every request, and only failing paths below show it again.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        this.IMG_Error.Visible = false;
    }

    /// <summary>
    /// Clears the node's children before reloading them, so expanding the same node twice does not
    /// duplicate folders.
    /// </summary>
    protected void RadTreeView1_NodeExpand(object o, RadTreeNodeEventArgs e)
    {
        RadTreeNode node = e.NodeClicked;
        node.Nodes.Clear();

        SearchQuery query = new SearchQuery();
        try
        {
            using (var ctx = AdaCallContext.Enter(false))
            {
                // Only the entry keyed "Folders" in the result is turned into child nodes.
                foreach (KeyValuePair<string, string[]> item in query.GetFolders(node.FullPath, true))
                    if (item.Key == "Folders")
                    {
                        foreach (string path in item.Value)
                        {
                            RadTreeNode new_node = new RadTreeNode(path);
                            new_node.ImageUrl = this.Page.ResolveUrl("~/Img/closedfolder.gif");
                            new_node.ImageExpandedUrl = this.Page.ResolveUrl("~/Img/openfolder.gif");
                            // Child nodes also expand through a server callback, so expanding them
                            // runs this handler again.
                            new_node.ExpandMode = ExpandMode.ServerSideCallBack;
                            node.Nodes.Add(new_node);
                        }
                    }

                // Forward slashes become backslashes, then doubled backslashes collapse to one.
                // C:/data/x gives C:\data\x, and C:\/data passes through C:\\data to C:\data.
                TXB_Filename.Text = node.FullPath.Replace("/", "\\").Replace("\\\\", "\\");
                this.hostPage.HideErrorMessage();
            }
        }
        catch (Exception)
        {
            // On any failure the node's expansion is toggled back, and the device-not-ready
            // message and error icon are shown.
            e.NodeClicked.Toggle();
            this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_index_ascx..ErrorDeviceNotReady"));
            IMG_Error.Visible = true;
        }
    }

    /// <summary>
    /// Toggles first and then reloads the children, so clicking a folder's text behaves like
    /// expanding it.
    /// </summary>
    protected void RadTreeView1_NodeClick(object o, RadTreeNodeEventArgs e)
    {
        e.NodeClicked.Toggle();
        //so that the folders can be expanded too after a click
        RadTreeView1_NodeExpand(o, e);
    }

    #region IWizardPage Members

    /// <summary>
    /// Must be called before DisplayPage and the tree handlers.
    /// </summary>
    public void InitPage(IDatabaseHostPage host)
    {
        this.hostPage = host;
    }

    public void DisplayPage()
    {
        SearchQuery query = new SearchQuery();

        // Binds the control's data expressions before the path and the tree are filled in.
        this.DataBind();

        // A Search host that cannot answer leaves the path to be typed (the same message as a folder
        // that cannot be read) instead of failing the wizard's page.
        try
        {
        using (var ctx = AdaCallContext.Enter(false))
        {
            // A default is filled in only when the box is empty, so a path chosen earlier
            // survives. A root of D:\Search\ and a database Sales give D:\Search\Indexes\Sales,
            // using the platform's separator character.
            if (string.IsNullOrEmpty(TXB_Filename.Text))
                TXB_Filename.Text = string.Format("{0}Indexes{2}{1}", query.GetRootFolder(), hostPage.DatabaseConfig.DatabaseName, Path.DirectorySeparatorChar);

            // Drives are added only once, while the tree is still empty.
            if (RadTreeView1.Nodes.Count < 1)
            {
                
                foreach (string path in query.GetDrives())
                {
                    RadTreeNode node = new RadTreeNode(path);
                    node.ImageUrl = this.Page.ResolveUrl("~/Img/drive.gif");
                    this.RadTreeView1.Nodes.Add(node);
                    node.ExpandMode = ExpandMode.ServerSideCallBack;
                }
            }
        }
        }
        catch (Exception e)
        {
            // The failure is traced to the host's log file, and the same message as an unreadable
            // folder is shown.
            System.Diagnostics.Trace.WriteLine(string.Format("Error: DisplayPage: {0}", e.Message), this.hostPage.LogFile);
            this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/db_index_ascx..ErrorDeviceNotReady"));
            IMG_Error.Visible = true;
        }
    }

    /// <summary>
    /// Validate the selected path based on the following 
    /// - verify the path exists and accessible if not fail and report
    /// - if there is an index at the selected location verify the meta guid if not fail with appropriate message
    /// - if index is empty create a new index and report back
    /// - prepare the new index for attachment and report success/failure
    /// </summary>
    /// <returns>true/false based on success/failure of validation</returns>
    public bool ValidatePage()
    {
        // Paths containing invalid path characters or *, or longer than 150 characters, are
        // rejected before VerifyIndex runs, with the generic invalid-path message.
        bool success = true;
        string errorMsg = this.StringsProvider1.GetString("/db_index_ascx..ErrorInvalidPathSpecified");
        SearchQuery query = new SearchQuery();
        try
        {
            bool indexExist = false;

            if (TXB_Filename.Text.Trim().IndexOfAny(System.IO.Path.GetInvalidPathChars()) > -1 ||
                TXB_Filename.Text.IndexOf("*") > -1 ||
                TXB_Filename.Text.Length > 150)
            {
                success = false;
            }
            else
            {
                SearchQuery.verification retVal;
                using (var ctx = AdaCallContext.Enter(false))
                {
                    retVal = query.VerifyIndex(TXB_Filename.Text);

                    switch (retVal)
                    {
                        case SearchQuery.verification.valid:
                            // With CheckFS on, the index must match the schema's GUID, ignoring
                            // case, as well as its total message count and its first and last
                            // message IDs. With it off, only the GUID is compared.
                            SearchIndexInfo indexInfo = query.IndexInfo(TXB_Filename.Text, ChekcFS); 
                            if (ChekcFS)
                            {
                                if (indexInfo.MetaGuid.ToString().ToLower() == hostPage.SchemaDetails.DbGuid.ToLower() &&
                                    indexInfo.StoreInfo.TotalMessages == hostPage.SchemaDetails.TotalMessages &&
                                    indexInfo.StoreInfo.FirstMessage == hostPage.SchemaDetails.FirstMsgID &&
                                    indexInfo.StoreInfo.LastMessage == hostPage.SchemaDetails.LastMsgID)
                                {
                                    indexExist = true;
                                }
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine(string.Format("Comparing guids: MetaGuid [{0}], Schema Guid [{1}] ",
                                    indexInfo.MetaGuid.ToString(), hostPage.SchemaDetails.DbGuid), this.hostPage.LogFile);
                                if (indexInfo.MetaGuid.ToString().ToLower() == hostPage.SchemaDetails.DbGuid.ToLower())
                                {
                                    indexExist = true;
                                }
                                    
                            }

                            if (indexExist)
                            {
                                // Only an index that matches is prepared for attachment. If that
                                // call returns false, the page fails with its own message.
                                if (!query.PrepareForAttachment(TXB_Filename.Text))
                                {
                                    success = false;
                                    errorMsg = this.StringsProvider1.GetString("/db_index_ascx..ErrorFailedToAttachIndex");
                                }
                            }
                            else
                            {
                                success = false;
                                errorMsg = this.StringsProvider1.GetString("/db_index_ascx..ErrorPathAlreadyUsedOrCorrupt");
                            }
                            break;

                        case SearchQuery.verification.empty:
                            System.Diagnostics.Trace.WriteLine("Index is empty. Creating new index ", this.hostPage.LogFile);

                            // An empty location gets a new index created under the database
                            // configuration's Guid string.
                            if (!query.CreateIndex(new Guid(this.hostPage.DatabaseConfig.Guid), TXB_Filename.Text))
                            {
                                success = false;
                                errorMsg = this.StringsProvider1.GetString("/db_index_ascx..ErrorFailedToCreateIndex");
                            }
                            break;

                        // A corrupt index fails validation without any attempt to attach or
                        // recreate it.
                        case SearchQuery.verification.invalid:
                            errorMsg = this.StringsProvider1.GetString("/db_index_ascx..ErrorIndexCorrupt");
                            success = false;
                            break;
                    }
                }
            }

            // Any failure above shows the selected message and the error icon.
            if (!success)
            {
                this.hostPage.ShowErrorMessage(errorMsg);
                IMG_Error.Visible = true;
            }
        }
        catch (Exception e)
        {
            // An exception is only written to the host's log file. The method then returns
            // whatever value success held when the exception was thrown.
            System.Diagnostics.Trace.WriteLine(string.Format("Error: ValidatePage: {0} {1}", errorMsg, e.ToString()), this.hostPage.LogFile);
        }

        return success;
    }

    public void PersistData()
    {
        try
        {
            // GetFullPath turns relative paths into absolute ones. If it throws, the text is
            // stored as typed.
            this.hostPage.IndexConfig.RootPath = System.IO.Path.GetFullPath(TXB_Filename.Text);
        }
        catch (Exception) // network path
        {
            this.hostPage.IndexConfig.RootPath = TXB_Filename.Text;
        }

        // Links the index configuration to the database by copying the database's Guid.
        this.hostPage.IndexConfig.DatabaseId = this.hostPage.DatabaseConfig.Guid;
    }

    #endregion
}
