/*
 * Implements a database wizard page where the user picks the path of a .FDB database file. The
 * user can browse drives and folders in a server-side tree or type the path into a text box. The
 * host first calls InitPage to store the host page, since every other member goes through it.
 * DisplayPage then loads the drive list. Expanding or clicking a node lists that node's subfolders
 * and .fdb files and copies its path into the text box. ValidatePage checks the typed path, and
 * PersistData writes it into the host's SQL configuration. Each store lookup runs inside an
 * AdaCallContext.Enter(false) scope.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANDETRO.Common.Web.Localization;
using BradaTro.Ada.Security;
using BradaTro.CS;
using BradaTro.Exceptions;
using Telerik.WebControls;

public class Pages_db_metapath : System.Web.UI.UserControl, IDatabaseWizardPage
{
    #region Constants

    private const string BINDIR = "Binary";
    
    #endregion

    #region Web Form Designer generated code

    protected Label lblNote;
    protected Label lblFullPathNote;
    protected TextBox TXB_Filename;
    protected Image IMG_FdbError;
    protected Panel Panel1;
    protected RadTreeView RadTreeView1;
    protected StringsProvider StringsProvider1;

    override protected void OnInit(EventArgs e)
    {
        //
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        //
        InitializeComponent();
        base.OnInit(e);
    }

    /// <summary>
    ///		Required method for Designer support - do not modify
    ///		the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        ((System.ComponentModel.ISupportInitialize)(StringsProvider1)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(StringsProvider1)).EndInit();
    }

    #endregion

    /// <summary>
    /// Host page set by InitPage; every other member dereferences it, so InitPage must run before
    /// any of them.
    /// </summary>
    private IDatabaseHostPage hostPage;

    #region Properties

    /// <summary>
    /// Returns the configured file when one is set. Otherwise it builds a default as root folder +
    /// "Databases" + separator + name + separator + name + ".FDB". For example, a root of
    /// "D:\Store\" and a database name of "Arch" on Windows give
    /// "D:\Store\Databases\Arch\Arch.FDB". No separator is added after the root, so the result
    /// relies on GetRootFolder ending with one.
    /// </summary>
    public string MetaPath
    {
        get
        {
            string path = this.hostPage.SqlConfigDbo.SqlConfiguration.File;

            if (string.IsNullOrEmpty(path))
            {
                using (AdaCallContext.Enter(false))
                {
                    path = this.hostPage.StoreManagement.GetRootFolder()
                               + "Databases"
                               + System.IO.Path.DirectorySeparatorChar
                               + this.hostPage.DatabaseConfig.DatabaseName
                               + System.IO.Path.DirectorySeparatorChar
                               + this.hostPage.DatabaseConfig.DatabaseName
                               + ".FDB";
                }
            }

            return path;
        }
    }

    #endregion

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // The error image starts hidden on each request and is shown again only by a failing
        // handler or validation in the same request.
        IMG_FdbError.Visible = false;
    }

    protected void RadTreeView1_NodeExpand(object o, RadTreeNodeEventArgs e)
    {
        RadTreeNode node = e.NodeClicked;
        // Old children are removed before refilling, so expanding the same node again does not
        // duplicate its entries.
        node.Nodes.Clear();
        try
        {
            using (AdaCallContext.Enter(false)) // so we have permissions to check all folders
            {
                // Nodes with the file image are .fdb leaves, so no listing is done for them, but
                // their path is still copied into the text box below.
                if (!e.NodeClicked.ImageUrl.Contains("file.gif"))
                {
                    // The "Folders" entry lists subfolder names, which become expandable folder
                    // nodes. The names under any other key are kept only when they end in .fdb.
                    foreach (KeyValuePair<string, string[]> r in this.hostPage.StoreManagement.GetFolders(node.FullPath, true))
                    {
                        if (r.Key == "Folders")
                        {
                            foreach (string fd in r.Value)
                            {
                                RadTreeNode _new = new RadTreeNode(fd);
                                _new.ImageUrl = Page.ResolveUrl("~/Img/closedfolder.gif");
                                _new.ImageExpandedUrl = Page.ResolveUrl("~/Img/openfolder.gif");
                                // Server-side expand mode makes expanding this node raise
                                // NodeExpand again, so the tree is loaded one level at a time.
                                _new.ExpandMode = ExpandMode.ServerSide;
                                node.Nodes.Add(_new);
                            }
                        }
                        else
                        {
                            foreach (string f in r.Value)
                            {
                                if (f.EndsWith(".fdb", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    RadTreeNode _file = new RadTreeNode(f);
                                    _file.ImageUrl = Page.ResolveUrl("~/Img/file.gif");
                                    node.Nodes.Add(_file);
                                }
                            }
                        }
                    }
                }

                // The tree's full path uses "/" between levels; these become backslashes and
                // doubled backslashes are collapsed. For example, with a drive node text of "C:\",
                // "C:\/Data/a.fdb" becomes "C:\\Data\a.fdb" and then "C:\Data\a.fdb".
                TXB_Filename.Text = node.FullPath.Replace("/", @"\").Replace(@"\\", @"\");
                hostPage.HideErrorMessage();
            }
        }
        catch (Exception)
        {
            // On any failure the node is toggled back, and the device-not-ready message and error
            // image are shown.
            e.NodeClicked.Toggle();
            hostPage.ShowErrorMessage(StringsProvider1.GetString("/db_metapath_ascx..ErrorDeviceNotReady"));
            IMG_FdbError.Visible = true;
        }
    }
    
    /// <summary>
    /// Clicking a node toggles it and runs the expand handler, so a click both lists the node's
    /// contents and fills the text box.
    /// </summary>
    protected void RadTreeView1_NodeClick(object o, RadTreeNodeEventArgs e)
    {
        e.NodeClicked.Toggle();
        RadTreeView1_NodeExpand(o, e);
    }

    public void InitPage(IDatabaseHostPage host)
    {
        hostPage = host;
    }

    public void DisplayPage()
    {
        this.DataBind();
        using (AdaCallContext.Enter(false)) // so we have permissions to check all folders and get the drives
        {
            // Drives are added only while the tree is empty, so redisplaying the page keeps the
            // tree the user has already expanded.
            if (RadTreeView1.Nodes.Count < 1)
            {
                foreach (string s in this.hostPage.StoreManagement.GetDrives())
                {
                    RadTreeNode current = new RadTreeNode(s);
                    current.ImageUrl = Page.ResolveUrl("~/Img/drive.gif");
                    this.RadTreeView1.Nodes.Add(current);
                    current.ExpandMode = ExpandMode.ServerSide;
                }
            }
        }
    }

    /// <summary>
    /// Runs checks in order and reports only the first failure. It checks first for invalid path
    /// characters or '*', then for the .fdb extension, then runs the store-side checks. On failure
    /// it shows the message and error image and returns false.
    /// </summary>
    public bool ValidatePage()
    {
        bool btnEnable = true;
        string err = string.Empty;

        // Only this check trims the text; the later checks use it untrimmed.
        if (TXB_Filename.Text.Trim().IndexOfAny(System.IO.Path.GetInvalidPathChars()) > -1
            || TXB_Filename.Text.IndexOf(@"*") > -1)
        {
            btnEnable = false;
            err = StringsProvider1.GetString("/db_metapath_ascx..ErrorPathContainsInvalidCharacters");
        }
        else if (!TXB_Filename.Text.EndsWith(".fdb", StringComparison.InvariantCultureIgnoreCase))
        {
            btnEnable = false;
            err = StringsProvider1.GetString("/db_metapath_ascx..ErrorDBShouldHaveFDBExt");
        }
        else
        {
            try
            {
                using (AdaCallContext.Enter(false))
                {
                    // The || short-circuits, so VerifyMetaPath is not called when the text
                    // contains '&' or ';'. The 150-character limit is checked only when
                    // VerifyMetaPath returns true.
                    if ((TXB_Filename.Text.IndexOfAny("&;".ToCharArray()) != -1) ||
                        (!this.hostPage.StoreManagement.VerifyMetaPath(this.TXB_Filename.Text) ||
                        (this.TXB_Filename.Text.Length > 150)))
                    {
                        btnEnable = false;
                        err = StringsProvider1.GetString("/db_metapath_ascx..ErrorPathNotValid");
                    }
                }
            }
            catch (Exception ex)
            {
                btnEnable = false;
                // The exception is matched by comparing its message text with the name of
                // ManagementError.InvalidPathSpecified; any other exception gives the generic
                // invalid-path message.
                if (ex.Message.CompareTo(ManagementError.InvalidPathSpecified.ToString()) == 0)
                {
                    err = StringsProvider1.GetString("/db_metapath_ascx..ErrorPathAlreadyUsed");
                }
                else
                {
                    err = StringsProvider1.GetString("/db_metapath_ascx..ErrorPathNotValid");
                }
            }
        }

        if (!btnEnable)
        {
            hostPage.ShowErrorMessage(err);
            IMG_FdbError.Visible = true;
        }
        return btnEnable;
    }

    public void PersistData()
    {
        // The text box value becomes the file, authentication is set to SqlServer, and the config
        // is assigned back to the host's property.
        Config p = this.hostPage.SqlConfigDbo;
        p.SqlConfiguration.File = this.TXB_Filename.Text;
        p.SqlConfiguration.AuthenticationType = SqlAuthentication.SqlServer;
        this.hostPage.SqlConfigDbo = p;
    }
}
