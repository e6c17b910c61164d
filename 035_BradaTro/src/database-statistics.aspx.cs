/*
 * Shows storage and search-index statistics for one archive database inside a Telerik RadWindow
 * dialog. On the first request the page registers three hidden fields and a startup script that
 * copies the window argument's configuration XML, id and index into them and then posts back. On
 * that postback Page_Load decodes and deserializes the Base64 configuration into a Database and
 * its nested Config, and maps their types into SchemaDetails. It then queries database and index
 * statistics and fills the labels with localized text. A failure during that load goes to
 * DisplayException, which shows a warning box and schedules a dialog resize.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Store.Management;
using BradaTro.CS;
using BradaTro.Ada.Security;
using Database = BradaTro.CS.Database;

public partial class Pages_database_statistics : System.Web.UI.Page
{
    #region Local Members
    /// <summary>
    /// Display name of the store type, chosen from localized strings while the configuration is
    /// mapped; it stays empty for combinations that no branch covers.
    /// </summary>
    string databaseType = string.Empty;
    const string _cat = "DBStats";
    /// <summary>
    /// The statistics, database description and management instance are filled only on the postback
    /// that carries configuration XML.
    /// </summary>
    Store.Management.Statistics stats;
    Database db;
    BradaTro.Store.Management mng;
    #endregion

    #region Client Side scripts

    /// <summary>
    /// Template for string.Format: {0} to {2} receive the client references of the hidden fields
    /// and {3} the postback call, while doubled braces produce literal JavaScript braces. The
    /// fields are filled only when the page is hosted in a RadWindow that has an argument.
    /// </summary>
    private static readonly string populateScript = @"
			<script language=javascript>
                
            var radWindow = GetRadWindow();
            if(radWindow!=null && radWindow.Argument!=null)
			{{
                //alert(radWindow.Argument.GetConfigXml());
				{0}.value = radWindow.Argument.GetConfigXml();
				{1}.value = radWindow.Argument.GetConfigId();
                {2}.value = radWindow.Argument.GetConfigIndex();
                {3}
			}}
			</script>
		";

    /// <summary>
    /// Closes the hosting RadWindow when the page was opened with an argument.
    /// </summary>
    private static readonly string cancelScript = @"
			<script language=javascript>
			var radWindow = GetRadWindow();
            if(radWindow!=null && radWindow.Argument!=null)
			{{
                radWindow.Close();
			}}
			</script>
		";

    /// <summary>
    /// Schedules the client function ResizeRAdWin 300 ms after the script runs; DisplayException
    /// registers it once a warning is shown.
    /// </summary>
    private static readonly string resizeScript = @"
			<script language=javascript>
			setTimeout('ResizeRAdWin()', 300);
			</script>
		";
    #endregion

    #region Form Events

    protected override void OnInit(System.EventArgs e)
    {
        // Initialisation errors are traced and shown without the database-schema hint.
        try
        {
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + ex.Message, _cat);
            DisplayException(ex, false);

        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        Config cfg;
        string dbName = string.Empty;

        //Get configuration parameters
        if (!this.Page.IsPostBack)
        {
            // Client-side name of the ASP.NET form, used to build references such as
            // theForm.configXml for the hidden fields.
            string fName = "theForm";

            //configXml: Parameter received through the query string that specifies the Database Xml property (element or attribute).
            //configId: Parameter received through the query string to detect if this is a new configuration element. This affects the way the configXml property will be changed.
            ClientScript.RegisterHiddenField("configXml", "");
            // All three hidden fields start empty; the startup script fills them from the
            // RadWindow argument before it posts back.
            ClientScript.RegisterHiddenField("configId", "");
            ClientScript.RegisterHiddenField("configIndex", "");

            // The postback reference, with an empty argument, is inserted as {3}, so the page
            // posts back as soon as the fields are filled, and that postback runs the else branch
            // below.
            string postback = ClientScript.GetPostBackEventReference(this, "");

            //Populate html controls with values taken from the config properties
            string startupScript = string.Format(populateScript, new object[] {
                        fName+".configXml",
                        fName+".configId",
                        fName+".configIndex",
                        postback
                    });

            ClientScript.RegisterStartupScript(typeof(string), "populateFields", startupScript);
        }
        else
        {
            // Statistics are loaded only on a postback whose configXml field is neither null nor
            // empty; other postbacks, such as the close button's, skip the whole load.
            if (Request.Form["configXml"] != "" && Request.Form["configXml"] != null)
            {
                try
                {
                    System.Diagnostics.Trace.WriteLine("Loading Configuration >>", _cat);

                    //Config Stuff 
                    StringReader sr = null;

                    mng = BradaTro.Store.Management.CreateInstance();

                    //deserialize configuration
                    string serConfig;

                    // configXml holds Base64 of UTF-16 little-endian text; malformed Base64 throws
                    // FormatException, which the outer catch reports with the schema hint.
                    byte[] bytes = Convert.FromBase64String(Request.Form["configXml"]);
                    serConfig = System.Text.Encoding.Unicode.GetString(bytes);
                    XmlSerializer s;

                    XmlReaderSettings xmlSettings = new XmlReaderSettings();
                    // The reader prohibits DTDs and has no resolver, so a document with a DOCTYPE
                    // is rejected and no external resources are fetched during deserialization.
                    xmlSettings.DtdProcessing = DtdProcessing.Prohibit;
                    xmlSettings.XmlResolver = null;

                    try
                    {
                        s = new XmlSerializer(typeof(Database));
                        sr = new StringReader(serConfig);
                        db = (Database)s.Deserialize(XmlReader.Create(sr, xmlSettings));

                        s = new XmlSerializer(typeof(Config));
                        // The Database element is read first; its ConfigArchive node's outer XML
                        // is then deserialized as a Config, which later supplies the binary path
                        // and the SQL server or file.
                        sr = new StringReader(db.ConfigArchive.OuterXml);
                        cfg = (Config)s.Deserialize(XmlReader.Create(sr, xmlSettings));
                    }
                    finally
                    {
                        sr.Close();
                    }

                    //MSM237a: Improve statistics.
                    Store.Management.SchemaDetails schemaDetails = new Store.Management.SchemaDetails();

                    // Maps the configured store type to the management schema type and picks the
                    // display name. An Access store is treated as SQL Server with a read-only
                    // schema, and a file-system store gets its display name from the metadata
                    // engine further down. Any other type leaves schemaDetails at its defaults.
                    switch (db.DatabaseType)
                    {
                        case BradaTro.CS.DatabaseType.MsSql:
                            schemaDetails.DbType = Store.Management.DatabaseType.MsSql;
                            databaseType = this.StringsProvider1.GetString(this, "DBTypeSQLServer");
                            break;
                        case BradaTro.CS.DatabaseType.Access:
                            schemaDetails.DbType = Store.Management.DatabaseType.MsSql;
                            schemaDetails.SchemaType = SchemaTypes.ReadOnly;
                            databaseType = this.StringsProvider1.GetString(this, "DBTypeSQLServer");
                            break;
                        case BradaTro.CS.DatabaseType.FS:
                            schemaDetails.DbType = Store.Management.DatabaseType.FS;
                            break;
                        case BradaTro.CS.DatabaseType.FireBird:
                            schemaDetails.DbType = Store.Management.DatabaseType.FireBird;
                            databaseType = this.StringsProvider1.GetString(this, "DBTypeFireBirdFS");
                            break;
                    }

                    // FireBird and SQL Server metadata engines map directly; every other engine
                    // value is treated as file system.
                    switch (db.MetaEngine)
                    {
                        case MetaDbEngine.FireBird:
                            schemaDetails.MetaEngine = Store.Management.DatabaseType.FireBird;
                            break;
                        case MetaDbEngine.MsSql:
                            schemaDetails.MetaEngine = Store.Management.DatabaseType.MsSql;
                            break;
                        default:
                            schemaDetails.MetaEngine = Store.Management.DatabaseType.FS;
                            break;
                    }

                    // Only Eml and IM are mapped; any other message type leaves MsgType at its
                    // default.
                    switch (db.MessageType)
                    {
                        case BradaTro.CS.MessageType.Eml:
                            schemaDetails.MsgType = Store.Management.MessageType.Eml;
                            break;
                        case BradaTro.CS.MessageType.IM:
                            schemaDetails.MsgType = Store.Management.MessageType.IM;
                            break;
                    }


                    //ready to get storage info.
                    if (db.DatabaseType.CompareTo(BradaTro.CS.DatabaseType.FS) == 0 && db.MetaEngine.CompareTo(MetaDbEngine.FireBird) == 0)
                    {
                        // A file-system store is named by its metadata engine: FireBird metadata
                        // gives the FireBird FS label and SQL Server metadata the SQL Server FS
                        // label. With any other engine, databaseType stays empty.
                        databaseType = this.StringsProvider1.GetString(this, "DBTypeFireBirdFS");
                    }
                    else if (db.DatabaseType.CompareTo(BradaTro.CS.DatabaseType.FS) == 0 && db.MetaEngine.CompareTo(MetaDbEngine.MsSql) == 0)
                    {
                        databaseType = this.StringsProvider1.GetString(this, "DBTypeSQLServerFS");
                    }

                    System.Diagnostics.Trace.WriteLine("Loading Configuration >> Successful", _cat);

                    //Decodes the browse string into something readable.
                    string browseStr = HttpUtility.HtmlDecode(db.ConfigBrowse.OuterXml);

                    // The browse XML is HTML-decoded before it is passed with schemaDetails to
                    // GetDbStats, inside a call context that the using statement disposes.
                    System.Diagnostics.Trace.WriteLine("Getting Store Statistics >> ", _cat);
                    using (AdaCallContext ctx = AdaCallContext.Enter(false))
                        stats = mng.GetDbStats(browseStr, schemaDetails);//MSM237a
                    System.Diagnostics.Trace.WriteLine("Getting Store Statistics >> Successful", _cat);

                    if (!this.Page.IsPostBack)
                    {
                        string nA = this.StringsProvider1.GetString(this, "NA");
                        lbFirstDate.Text = string.Format(this.StringsProvider1.GetString(this, "FirstDate"), nA);
                        lbLastDate.Text = string.Format(this.StringsProvider1.GetString(this, "LastDate"), nA);
                        lbNoArcEmls.Text = string.Format(this.StringsProvider1.GetString(this, "NoArcEmls"), string.Format(this.StringsProvider1.GetString(this, "Emails"), "0"));

                        lbBinPath.Text = string.Format(this.StringsProvider1.GetString(this, "BinPath"), nA);
                        lbBinSize.Text = string.Format(this.StringsProvider1.GetString(this, "BinSize"), string.Format(this.StringsProvider1.GetString(this, "MB"), "0"));

                        lbIndex.Text = string.Format(this.StringsProvider1.GetString(this, "Index"), nA);
                        lbIndexSize.Text = string.Format(this.StringsProvider1.GetString(this, "IndexSize"), nA);
                        lbIndexedEmails.Text = string.Format(this.StringsProvider1.GetString(this, "IndexedEmails"), nA);
                    }

                    //Retrieving database Bin path only for file system stores
                    if (db.DatabaseType.CompareTo(BradaTro.CS.DatabaseType.FS) == 0)
                    {
                        //If file system store then show stats for database binary files.
                        lbBinPath.Visible = true;

                        // Only file-system stores show the binary path; the label text is
                        // shortened and HTML-encoded, while the tooltip carries the full path.
                        System.Diagnostics.Trace.WriteLine("Getting Binary File Info >>", _cat);
                        lbBinPath.Text = string.Format(this.StringsProvider1.GetString(this, "BinPath"), HttpUtility.HtmlEncode(ShortenText(cfg.FileSystem.BinaryPath)));
                        lbBinPath.ToolTip = cfg.FileSystem.BinaryPath;

                        System.Diagnostics.Trace.WriteLine("Getting Binary File Info >> Successful", _cat);
                    }

                    System.Diagnostics.Trace.WriteLine("Getting Database Statistics >>", _cat);

                    // From the above Database object, retrieve the database name or path...
                    if (db.DatabaseName.EndsWith("_____"))
                    {
                        // Replace removes every occurrence of the five-underscore marker, not only
                        // the trailing one; for example "Archive_____" becomes "Archive".
                        dbName = db.DatabaseName.Replace("_____", "");
                    }
                    else
                    {
                        dbName = db.DatabaseName;
                    }

                    //Show the retrieved info in the corresponding controls...
                    lbConnName.Text = string.Format(this.StringsProvider1.GetString(this, "ConnName"), HttpUtility.HtmlEncode(dbName));
                    // The "g" format gives the general date with short time in the current
                    // culture.
                    lbCreationDate.Text = string.Format(this.StringsProvider1.GetString(this, "CreationDate"), stats.DatabaseDate.ToString("g"));

                    // DateTime.MinValue marks a missing first date, and in that case the label
                    // keeps the text it already had.
                    if (stats.FirstDate.CompareTo(DateTime.MinValue) != 0)
                    {
                        lbFirstDate.Text = string.Format(this.StringsProvider1.GetString(this, "FirstDate"), stats.FirstDate.ToString("g"));
                    }

                    if (stats.LastDate.CompareTo(DateTime.MinValue) != 0)
                    {
                        lbLastDate.Text = string.Format(this.StringsProvider1.GetString(this, "LastDate"), stats.LastDate.ToString("g"));
                    }

                    lbNoArcEmls.Text = string.Format(this.StringsProvider1.GetString(this, "NoArcEmls"), string.Format(this.StringsProvider1.GetString(this, "Emails"), stats.MessagesCount.ToString()));
                    lbDBSize.Text = string.Format(this.StringsProvider1.GetString(this, "DBSize"), stats.DatabaseSize.ToString());
                    lbDbType.Text = string.Format(this.StringsProvider1.GetString(this, "DbType"), databaseType);
                    lbVisible.Text = string.Format(this.StringsProvider1.GetString(this, "Visible"), (db.Visible ? this.StringsProvider1.GetString(this, "Yes") : this.StringsProvider1.GetString(this, "No")));
                    lbReadOnly.Text = string.Format(this.StringsProvider1.GetString(this, "ReadOnly"), (!db.ReadOnly ? this.StringsProvider1.GetString(this, "Yes") : this.StringsProvider1.GetString(this, "No")));

                    // Need to check which database type we are looking at to get the string to display as 'db name'...	
                    if (db.DatabaseType.CompareTo(BradaTro.CS.DatabaseType.FireBird) != 0 && db.MetaEngine.CompareTo(MetaDbEngine.FireBird) != 0)
                    {
                        // Server and database name are shown only when neither the store type nor
                        // the metadata engine is FireBird. Otherwise the server label is hidden
                        // and the FireBird file path is shown, shortened, with the full path as
                        // tooltip. An empty server name appears as (localhost).
                        lbDBName.Text = string.Format(this.StringsProvider1.GetString(this, "DBName"), HttpUtility.HtmlEncode(stats.DatabaseName));
                        lbServer.Text = string.Format(this.StringsProvider1.GetString(this, "Server"), (cfg.SqlConfiguration.Server == "" ? "(localhost)" : HttpUtility.HtmlEncode(cfg.SqlConfiguration.Server)));
                    }
                    else
                    {
                        lbServer.Visible = false;
                        lbDBName.Text = string.Format(this.StringsProvider1.GetString(this, "PathToFireBirdDB"), HttpUtility.HtmlEncode(ShortenText(cfg.SqlConfiguration.File)));
                        lbDBName.ToolTip = cfg.SqlConfiguration.File;
                    }

                    System.Diagnostics.Trace.WriteLine("Getting Database Statistics >> Successful", _cat);

                    //Getting search engine information...
                    //Search Index Stats
                    Search.Query.SearchQuery sq = new Search.Query.SearchQuery();
                    Search.Query.SearchIndexInfo si;
                    System.Diagnostics.Trace.WriteLine("Getting Search Index Statistics >>", _cat);
                    // Index statistics use the index identifier from the configIndex hidden field;
                    // a null result leaves the index labels unchanged.
                    using (AdaCallContext ctx = AdaCallContext.Enter(false))
                        si = sq.IndexInfo(Request.Form["configIndex"], true);

                    if (si != null)
                    {
                        lbIndex.Text = string.Format(this.StringsProvider1.GetString(this, "Index"), HttpUtility.HtmlEncode(ShortenText(Request.Form["configIndex"])));
                        lbIndex.ToolTip = Request.Form["configIndex"];
                        // IndexSize is divided by 1024 twice and rounded to two decimals away from
                        // zero; for example 1,572,864 bytes give 1.5 MB.
                        lbIndexSize.Text = string.Format(this.StringsProvider1.GetString(this, "IndexSize"), string.Format(this.StringsProvider1.GetString(this, "MB"), Math.Round((((float)si.IndexSize / 1024) / 1024), 2, System.MidpointRounding.AwayFromZero)));
                        lbIndexedEmails.Text = string.Format(this.StringsProvider1.GetString(this, "IndexedEmails"), si.IndexDocCount.ToString());
                    }

                    System.Diagnostics.Trace.WriteLine("Getting Search Index Statistics >> Successful", _cat);
                }
                catch (Exception ex)
                {
                    // Any failure from decoding to the index lookup ends the load here; labels set
                    // before the failure keep their new text.
                    System.Diagnostics.Trace.WriteLine("Error: Load Database Statistics failed " + String.Format("{0}", ex.Message), _cat);
                    DisplayException(ex, true);
                }
            }
        }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Display localized error messages.
    /// </summary>
    /// <param name="se">Exception</param>
    public void DisplayException(System.Exception se, bool ShowDBSchemaMsg)
    {
        // A LocalizedException is formatted with its event log ID and localized message, and any
        // other exception uses the unknown-error format with its Message. When ShowDBSchemaMsg is
        // true, the localized CheckDBSchema text and a line break are put before the message.
        LANDETRO.Common.LocalizedException le = se as LANDETRO.Common.LocalizedException;
        string sTxt;
        string checkDBSchema = "";
        if (ShowDBSchemaMsg)
        {
            checkDBSchema = this.StringsProvider1.GetString(this, "CheckDBSchema") + "<BR/>";
        }
        if (le != null)
        {
            sTxt = string.Format(ResourceHelper.Common.ErrorFormat, le.GetMessageEventLogID(), checkDBSchema + le.GetLocalizedMessage());
        }
        else
        {
            sTxt = string.Format(ResourceHelper.Common.ErrorUnknownFormat, checkDBSchema + se.Message);
        }

        // The message is wrapped in a WarningBox div, and the resize script is registered under
        // the key ResizeRAdWin, so repeated calls in one request emit it only once.
        sTxt = string.Format("<div class=\"WarningBox\">{0}</div>", sTxt);


        lblWarning.Visible = true;
        lblWarning.Text = sTxt;
        ClientScript.RegisterClientScriptBlock(typeof(string), "ResizeRAdWin", resizeScript);
    }

    protected void btnClose_Click(object sender, EventArgs e)
    {
        // Registers the cancel script to run when the page reloads after this postback, closing
        // the hosting dialog.
        ClientScript.RegisterStartupScript(typeof(string), "cancel", cancelScript);
    }

    /// <summary>
    /// Reads a given string (like a directory or a WHERE clause from a SQL statement) and truncates
    /// the string in the middle so only the beginning and the end part of the string is readable, instead of the full string.
    /// </summary>
    /// <param name="txt">A <see cref="System.String"/> value that represents the string to truncate.</param>
    /// <returns>A <see cref="System.String"/> truncated.</returns>
    private string ShortenText(string txt)
    {
        //If the string is over 55 chars then truncate it in two parts.
        if (txt.Length > 55)
        {
            //Reads the first 35 chars, and the last 20 chars, using ellipsis to join anything missing.
            return string.Format("{0}...{1}", txt.Substring(0, 35), txt.Substring(txt.Length - 20));
        }

        // Strings of up to 55 characters are returned unchanged; longer ones keep their first 35
        // and last 20 characters around an ellipsis, so a 60-character path becomes 58 characters.
        return txt;
    }

    /// <summary>
    /// Gets the page title.
    /// </summary>
    /// <returns>A string representing the page title</returns>
    protected string GetPageTitle()
    {
        return this.StringsProvider1.GetString(this, "Title");
    }

    #endregion
}
