/*
 * Builds a status summary page from the settings object on the ConfigurationViewMaster master
 * page, filling sections for licensing, legal hold, mailbox sync, auditing servers and archive
 * store indexes. On the first load, Page_Load builds helper objects from those settings, saves
 * each as XML in ViewState, then calls the Fill methods; on postback it rebuilds the helpers from
 * ViewState so grid commands see the records that were rendered. Grid templates call the public
 * and protected helpers once per row during data binding. The Configure and Stats commands pass
 * the chosen record to pop-up pages through Base64 hidden fields and registered client scripts.
 * Defining TRACE keeps the System.Diagnostics.Trace calls compiled in.
 */
#define TRACE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using BradaTro;
using BradaTro.Licensing;
using BradaTro.Ada.Services;
using BradaTro.UMPolling.Remote;
using BradaTro.Web;

using Store;
using Store.Management;
using Store.UpdatesNotification;

using Telerik.WebControls;

using LANDETRO.Common.Web.Localization;
using BradaTro.CS;
using Search.Common;
using Search.Query;
using BradaTro.Ada.Security;
using Database = BradaTro.CS.Database;

namespace Mar6UI.Pages
{
	/// <summary>
    /// Summary of Store Status   
	/// </summary>
	public class summary : System.Web.UI.Page
	{
        /// <summary>
        /// Category passed to every Trace.WriteLine call in this class.
        /// </summary>
        private const string _cat = "summary";


        /// <summary>
        /// Icon paths used by IsRebuilding and GetIndexState; each is placed into ImgHtmlString
        /// with a localized tooltip.
        /// </summary>
        const string IndexStatusImages_Bulk = "Img/Bulk.gif";
        const string IndexStatusImages_BulkOnHold = "Img/BulkOnHold.gif";
        const string IndexStatusImages_Merge = "Img/Merge.gif";
        const string IndexStatusImages_MergeOnHold = "Img/MergeOnHold.gif";
        const string IndexStatusImages_Normal = "Img/Normal.gif";
        const string IndexStatusImages_NormalOnHold = "Img/BulkOnHold.gif";
        const string IndexStatusImages_Rebuild = "Img/Rebuild.gif";
        const string IndexStatusImages_Initialising = "Img/Initialising.gif";
        const string IndexStatusImages_Invalid = "Img/Invalid.gif";
        /// <summary>
        /// {0} is the image path and {1} the alt text; every state icon is drawn at a fixed 32px by
        /// 32px.
        /// </summary>
        const string ImgHtmlString = "<img src=\"{0}\" width=\"32px\" height=\"32px\" alt=\"{1}\" />";

        /// <summary>
        /// Startup script that opens the auditing configuration pop-up: {0} is the page, {1} and
        /// {2} are URL-encoded server values, and {3} to {5} are the analyse, edit and delete
        /// flags. String.Format writes the flags as True or False.
        /// </summary>
        const string configAuditWindowScript = "\r\n                <script language=JavaScript>\r\n\t\t\t\t\topenWindow('{0}?server={1}&serverName={2}&analyse={3}&edit={4}&delete={5}&upgradeSchema=true');\r\n\t\t\t\t</script>";
        /// <summary>
        /// Defines GetConfigXml and GetConfigId so the pop-up can read the hidden fields named {0}
        /// and {1}; braces meant for JavaScript are doubled because the text goes through
        /// String.Format.
        /// </summary>
        const string configAuditScript = "\r\n\t\t\t\t<script language=JavaScript>\r\n\t\t\t\t\tfunction GetConfigXml()\r\n\t\t\t\t\t{{  \r\n\t\t\t\t\t\tif(document.getElementsByName('{0}')!=null)\r\n\t\t\t\t\t\t\treturn document.getElementsByName('{0}')[0].value\r\n\t\t\t\t\t\telse\r\n\t\t\t\t\t\t\treturn '';\r\n\t\t\t\t\t}}\r\n\t\t\t\t\tfunction GetConfigId()\r\n\t\t\t\t\t{{\r\n\t\t\t\t\t\tif(document.getElementsByName('{1}')!=null)\r\n\t\t\t\t\t\t\treturn document.getElementsByName('{1}')[0].value\r\n\t\t\t\t\t\telse\r\n\t\t\t\t\t\t\treturn -1;\r\n\t\t\t\t\t}}\t\t\t\r\n\t\t\t\t</script>";
        /// <summary>
        /// Extends configAuditScript with GetConfigIndex and GetConfigAudit for the fields named
        /// {2} and {3}; the database Configure and Stats commands both register it.
        /// </summary>
        const string configScript = "\r\n\t\t\t\t<script language=JavaScript>\r\n\t\t\t\t\tfunction GetConfigXml()\r\n\t\t\t\t\t{{  \r\n\t\t\t\t\t\tif(document.getElementsByName('{0}')!=null)\r\n\t\t\t\t\t\t\treturn document.getElementsByName('{0}')[0].value\r\n\t\t\t\t\t\telse\r\n\t\t\t\t\t\t\treturn '';\r\n\t\t\t\t\t}}\r\n\t\t\t\t\tfunction GetConfigId()\r\n\t\t\t\t\t{{\r\n\t\t\t\t\t\tif(document.getElementsByName('{1}')!=null)\r\n\t\t\t\t\t\t\treturn document.getElementsByName('{1}')[0].value\r\n\t\t\t\t\t\telse\r\n\t\t\t\t\t\t\treturn -1;\r\n\t\t\t\t\t}}\r\n\t\t\t\t\tfunction GetConfigIndex()\r\n\t\t\t\t\t{{\r\n\t\t\t\t\t\tif(document.getElementsByName('{2}')!=null)\r\n\t\t\t\t\t\t\treturn document.getElementsByName('{2}')[0].value\r\n\t\t\t\t\t\telse\r\n\t\t\t\t\t\t\treturn -1;\r\n\t\t\t\t\t}}\r\n                    function GetConfigAudit()\r\n\t\t\t\t\t{{\r\n\t\t\t\t\t\tif(document.getElementsByName('{3}')!=null)\r\n\t\t\t\t\t\t\treturn document.getElementsByName('{3}')[0].value\r\n\t\t\t\t\t\telse\r\n\t\t\t\t\t\t\treturn -1;\r\n\t\t\t\t\t}}\r\n\t\t\t\t</script>";
        /// <summary>
        /// Opens the page named by {0}; that page reads the record through the configScript
        /// getters.
        /// </summary>
        const string statsWindowScript = "\r\n\t\t\t\t<script language=JavaScript>\r\n\t\t\t\t\topenWindow('{0}');\r\n\t\t\t\t</script>";
        /// <summary>
        /// {1} receives the value of editDbIndex after the index lookup in
        /// RadDatabaseGrid_EditCommand, {2} the database type and {3} the FireBird flag, which is
        /// written as 0 or 1.
        /// </summary>
        const string configWindowScript = "<script language=JavaScript>\r\n\t\t\t\t\topenWindow('{0}?dblocid={1}&type=1&dbType={2}&upgradeSchema={3}');\r\n\t\t\t\t</script>";

        /// <summary>
        /// Controls bound by ID from the page markup; the Fill methods set their Text, CssClass and
        /// Visible properties.
        /// </summary>
        protected System.Web.UI.WebControls.Image imgTop;
        protected Label txtTitle;
        protected StringsProvider StringsProvider1;
        protected Label txtDescription;
        protected StringsProvider StringsProvider2;
        protected PlaceHolder plhLicenseStatus;
        protected Label lblLicenseStatusHeader;
        protected Label lblLicenseStatus;
        protected Label lblStatusValue;
        protected Label lblLicensedUsers;
        protected Label lblLicensedUsersValue;
        protected Label lblMailEnabledUsers;
        protected Label lblRunningUsersValue;
        protected Label lblStatistics;
        protected Label lblRunningDaysValue;
        protected PlaceHolder plhLegalHold;
        protected Label lblLegalHoldStatus;
        protected Label lblLegalHoldStatusHeader;
        protected Label lblPolicyNoHeader;
        protected Label lblLegalHoldStatusValue;
        protected Label lblPolicyNo;
        protected Label lnkLegalHoldConfigure;
        protected PlaceHolder plhUsrMailbxSync;
        protected Label lblUsrMailbxSyncHeader;
        protected Label lblUmStatusHeader;
        protected Label lblUmConfigHeader;
        protected Label lblUmStatus;
        protected Label lblUmConfig;
        protected Label lblumLinkConfigure;
        protected PlaceHolder plhMailServerArch;
        protected Label lblMailServerArchHeader;
        protected Label lblMailServerArchStatus;
        protected RadGrid gridLocations;
        protected ObjectDataSource LocationsDataSource;
        protected PlaceHolder plhAuditing;
        protected Label lblAuditingHeader;
        protected RadGrid RadServerGrid;
        protected ObjectDataSource AuditDataSource;
        protected PlaceHolder plhArchStoreIndex;
        protected Label lblArchStoreIndexHeader;
        protected Label lblReadOnlyNote;
        protected RadGrid RadDatabaseGrid;
        protected StringsProvider StringsProvider3;

		/// <summary>
		/// Set in OnInit and used by the Fill and row-binding methods; Page_Load and the save
		/// handler read Master again into locals.
		/// </summary>
		private BradaTro.Web.ConfigurationViewMaster vm;

        /// <summary>
        /// Helpers rebuilt on every request: built from settings on the first load and restored
        /// from ViewState XML on postback, so edits made by grid commands persist until Save.
        /// </summary>
        private DataSourcesHelper dataSources;
        private ArchiveStoresHelper csDatabases;
        private DbManagementHelper csPoolDatabases;
        /// <summary>
        /// Rebuilt from settings on every request rather than kept in ViewState;
        /// FillArchiveStoresIndexSection reads its DBData.
        /// </summary>
        private BradaTro.CS.CSSearch csSearch;

        private AuditHelper csAuditing;
        /// <summary>
        /// Rows for RadDatabaseGrid, gathered from csSearch and then from the pool index settings.
        /// </summary>
        private List<BradaTro.CS.IndexData> indexData = new List<BradaTro.CS.IndexData>();
        /// <summary>
        /// Maps a database GUID to its display name for GetArchiveStoreName. Dictionary.Add throws
        /// if the same GUID appears twice across the pool and store lists.
        /// </summary>
        private Dictionary<string, string> databaseDetails = new Dictionary<string, string>();
        /// <summary>
        /// Together with currentGuid, caches the last index-state query so ReadIndexState can skip
        /// a repeat lookup for the same GUID.
        /// </summary>
        private IndexStateUI currentIndState;
        private Guid currentGuid;
        /// <summary>
        /// Client script that defines ProcessClientClick, which stores the target page in a cookie
        /// named MARClientLastSelection that lasts 365 days, then calls SelectNode on the parent
        /// window. The legal-hold and mailbox-sync configure links call it.
        /// </summary>
        private string strOpenWinScript = "\r\n            <script language=\"javascript\">\r\n                function SetCookie(sName, sValue)\r\n                {\r\n                    pathname = location.pathname;\r\n                    myDomain = pathname.substring(0,pathname.lastIndexOf('/')) +'/';\r\n                    \r\n                    var largeExpDate = new Date ();\r\n                    largeExpDate.setTime(largeExpDate.getTime() + (365 * 24 * 3600 * 1000));\r\n\t                document.cookie = sName + \"=\" + escape(sValue) +\"; expires=\" + largeExpDate.toGMTString()+\";\";\r\n                }\r\n\r\n                function GetCookie(sName)\r\n                {              \r\n                    var aCookie = document.cookie.split(\"; \");\r\n                    for (var i=0; i < aCookie.length; i++)\r\n                    {\r\n                    var aCrumb = aCookie[i].split(\"=\");\r\n                    if (sName == aCrumb[0]) \r\n                      return unescape(aCrumb[1]);\r\n                    }\r\n                    return null;\r\n                }\r\n\r\n        \r\n                function ProcessClientClick(node)\r\n                {                \r\n\t                \r\n                    SetCookie(\"MARClientLastSelection\", node);\r\n\t                parent.window.SelectNode(node);\r\n                  \r\n                } \r\n            </script>";
        /// <summary>
        /// Read-only accessor so the page markup can write strOpenWinScript into the output.
        /// </summary>
        public string openWindowScript
        {
            get { return strOpenWinScript; }
        }

        /// <summary>
        /// Set by CanActivate when a bound location cannot be resolved or is inactive; reset in
        /// LocationsDataSource_ObjectCreating before each bind.
        /// </summary>
        private bool oneDSNotActive;

		#region Event Handling

		/// <summary>
		/// Page_Load - Triggered each time the page is loaded
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Master is cast with as, so under a different master page vmP is null and only the
			// trace branches run.
			BradaTro.Web.ConfigurationViewMaster vmP = Master as BradaTro.Web.ConfigurationViewMaster;
			try
			{
				// First request: each helper is built and saved to ViewState before the Fill
				// methods run, because those methods and the per-row callbacks read the helper
				// fields.
				if (!this.Page.IsPostBack)
				{
					if (vmP != null)
					{
                        // Settings are read inside an AdaCallContext scope that is disposed at the
                        // end of the using block.
                        using (AdaCallContext context = AdaCallContext.Enter(false))
						{
							dataSources = new DataSourcesHelper(vmP.settings.DataSources);
							this.ViewState["helper"] = DataSourcesHelper.SaveXml(dataSources);

							// get database archives from the settings
							csDatabases = new ArchiveStoresHelper(vmP.settings.Store, vmP.settings.Search);
							this.ViewState["databases"] = ArchiveStoresHelper.SaveXml(csDatabases);

							// get pool databases setting
							csPoolDatabases = new DbManagementHelper(vmP.settings.DbManagement);
							this.ViewState["pool"] = DbManagementHelper.SaveXml(csPoolDatabases);

							// get auditing
							BradaTro.CS.CSAuditing csa = (vm.settings.Auditing != null) ? vm.settings.Auditing : new BradaTro.CS.CSAuditing();
							csAuditing = new AuditHelper(csa);
							this.ViewState["auditing"] = AuditHelper.SaveXml(csAuditing);

							// csSearch
							csSearch = new BradaTro.CS.CSSearch(vmP.settings.Search);
						}
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Error: VM is missing. Load", _cat);
					}

					// Only the note text is set here; FillArchiveStoresIndexSection later decides
					// whether it is visible.
					lblReadOnlyNote.Text = StringsProvider1.GetString("/databases_aspx.lblReadOnlyNote");

					try
					{
						// Errors from any section are traced with their own message and then
						// rethrown, so the outer catch also reports them through DisplayException.
						FillLicensingSection();
						FillLegalHold();
						FillMailboxSyncSection();
						FillAudingSection();
						// Do the DB Mangament section last
						FillArchiveStoresIndexSection();
					}
					catch (Exception error)
					{
						System.Diagnostics.Trace.WriteLine("Error: An Exception occured while filling section data. Details: " + error.Message, _cat);
						throw;
					}
				}
				else
				{
					// Postback: csSearch is rebuilt from live settings, but the helpers come back
					// from ViewState, so a location activated earlier stays active until saved.
					if (vmP != null)
					{
						using (AdaCallContext context = AdaCallContext.Enter(false))
						{
							csSearch = new BradaTro.CS.CSSearch(vmP.settings.Search);
						}
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Error: VM is missing. Load", _cat);
					}
					
					// Each ViewState key is checked separately; a missing key leaves that helper
					// field null for the rest of the request.
					if (this.ViewState["helper"] != null)
					{
						dataSources = DataSourcesHelper.LoadXml(this.ViewState["helper"].ToString());
					}
					if (this.ViewState["databases"] != null)
					{
						csDatabases = ArchiveStoresHelper.LoadXml(this.ViewState["databases"].ToString());
					}
					if (this.ViewState["pool"] != null)
					{
						csPoolDatabases = DbManagementHelper.LoadXml(this.ViewState["pool"].ToString());
					}
					if (this.ViewState["auditing"] != null)
					{
						csAuditing = AuditHelper.LoadXml(this.ViewState["auditing"].ToString());
					}
				}
			}
			catch (Exception error)
			{
				// Errors are not rethrown here. They are traced and shown through the master when
				// one is present.
				System.Diagnostics.Trace.WriteLine("Error: An Exception occured on PageLoad. Details: " + error.Message, _cat);
				if (vmP != null) vmP.DisplayException(error);
			}
		}

		/// <summary>
		/// Initialise the Screen and controls
		/// </summary>
		/// <param name="e"></param>
		override protected void OnInit(EventArgs e)
		{
			try
			{
				// Each StringsProvider goes through BeginInit and EndInit here, before any
				// GetString call in Page_Load or the Fill methods.
				this.StringsProvider1.BeginInit();
				this.StringsProvider1.EndInit();
				this.StringsProvider2.BeginInit();
				this.StringsProvider2.EndInit();

				this.StringsProvider3.BeginInit();
				this.StringsProvider3.EndInit();

				// The Save and Cancel buttons belong to the master page. Subscribing in OnInit,
				// which runs before Page_Load, attaches the handlers on every request.
				vm = Master as ConfigurationViewMaster;
				vm.SavePressed += new SaveButtonPressedEventHandler(Pages_DataSources_SavePressed);
				vm.CancelPressed += new CancelButtonPressedEventHandler(Pages_DataSources_CancelPressed);

				// The gridLocations ItemCommand handler is attached in code.
				this.gridLocations.ItemCommand += new GridCommandEventHandler(gridLocations_ItemCommand);

				// Runs only after all wiring succeeds; if a step above throws, base.OnInit is
				// skipped and the error is shown through vm if vm is set.
				base.OnInit(e);
			}
			catch (Exception error)
			{
				System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + error.Message, _cat);
				if (vm != null) vm.DisplayException(error);
			}
		}

		/// <summary>
		/// Cancel change 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Pages_DataSources_CancelPressed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Save Changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Pages_DataSources_SavePressed(object sender, EventArgs e)
		{
            // The whole save, including audit logging, runs inside one AdaCallContext.
            using (AdaCallContext context = AdaCallContext.Enter(true))
			{
				ConfigurationViewMaster v = Master as ConfigurationViewMaster;
				if (v != null)
				{
					try
					{
						// AuditWrapper receives the request context and ViewState and records each
						// change as a new and old pair; it is disposed before DisplaySaveSuccess
						// runs.
						using (AuditWrapper wrapper = new AuditWrapper(this.Context, this.ViewState))
						{
							BradaTro.CS.CSDataSources old = v.settings.DataSources;
							// Replaces the stored DataSources with the helper copy, which includes
							// locations activated with the Configure command since the first load.
							v.settings.DataSources = dataSources.DataSources;
							wrapper.LogConfigurationAction(dataSources.DataSources, old, CSType.DataSources);
							
							// When no locations remain, UMPooling is switched off and that change
							// is logged too.
							if (dataSources.DataSources.Locations == null || dataSources.DataSources.Locations.Length == 0)
							{
								// auto disable adaMAR
								BradaTro.CS.CSUMPolling csOld = v.settings.UMPooling;
								BradaTro.CS.CSUMPolling csP = v.settings.UMPooling;
								csP.Enabled = false;
								v.settings.UMPooling = csP;
								wrapper.LogConfigurationAction(csP, csOld, BradaTro.CS.CSType.UMPolling);
							}
						}
						// Shown only when no exception escaped the settings writes or the logging.
						v.DisplaySaveSuccess();
					}
					catch (Exception error)
					{
						System.Diagnostics.Trace.WriteLine("Error: While Pages_DataSources_SavePressed, Details: " + error.Message, _cat);
						v.DisplayException(error);
					}
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Error: VM is missing. Save", _cat);
				}
			}
		}

		#region Fill Sections
		/// <summary>
		/// Fill the Legal Hold Licensing Section
		/// </summary>
		private void FillLegalHold()
		{
			using (AdaCallContext context = AdaCallContext.Enter(false))
			{
				// OnHold is nullable; null counts as false, so the section is shown only when it
				// is explicitly true.
				if (vm.settings.Retention.OnHold != null)
				{
					plhLegalHold.Visible = vm.settings.Retention.OnHold.Value;
				}
				else
				{
					plhLegalHold.Visible = false;
				}
                
				if (plhLegalHold.Visible)
				{
					// Shows the number of enabled policies from RetentionBL, plus a link that uses
					// ProcessClientClick to select retention.aspx in the parent window.
					RetentionBL bl = new RetentionBL(vm.settings.Retention);
					
					lblPolicyNo.Text = bl.GetNumberOfEnabledPolicies().ToString();

					lnkLegalHoldConfigure.Text = string.Format("<a href=\"javascript:void(0);\" onclick=\"ProcessClientClick('retention.aspx'); return false;\">{0}</a>", StringsProvider1.GetString(this, "umsyncConfigure"));
				}
			}
		}

		/// <summary>
		/// Check License
		/// </summary>
		/// <param name="isEvaluation"></param>
		/// <param name="isExpired"></param>
		/// <param name="licensedUsers"></param>
		/// <param name="remainingDays"></param>
		/// <returns></returns>
		private bool CheckLicense(out bool isEvaluation, out bool isExpired, out bool isAboveLimit, 
			out int licensedUsers, out int runningUsers, out int runningDays ,out int remainingDays,
			out bool isNFR, out int evaluationPeriod, out int graceDaysLeft)
		{
			// Every out parameter gets a default first, so callers can read them after an early
			// return or a caught exception.
			remainingDays = 0;
			isEvaluation = false;
			isExpired = false;
			isAboveLimit = false;
			licensedUsers = 0;
			runningDays = 0;
			runningUsers = 0;
			remainingDays = 0;
			isNFR = false;
			evaluationPeriod = 0;
			graceDaysLeft = 0;

			string key = "";

			try
			{
                using (AdaCallContext context = AdaCallContext.Enter(false))
				{
					// The key is read inside its own AdaCallContext scope; the license checks
					// below run outside it.
					CSHelper csHelper = new CSHelper(this.Context);
					CSLicensing csLicensing = new CSLicensing(csHelper.Licensing);
					key = csLicensing.Key;
				}

				// Check the license key for expiry if it is an evaluation key
				// the remaining time will be returned in remainingDays
				// should be used in case of internal license activation and external (at startup)
				RCInformation rcfd = new RCInformation();
				// The license object built from the key is disposed in the finally block on every
				// return path.
				RCInformation rcLicense = rcfd.CreateCustomInstance(key);
				try
				{
					int LastCountedDays = 0; 
					int LastCountedNoOfUsers = 0;
					// Both counters are passed as zero; SetParams takes the user count by ref.
					rcLicense.SetParams(LastCountedDays, ref LastCountedNoOfUsers);
					
					if (!rcLicense.IsLicKeyValid)
					{
						//create a 3 seconds delay for statistics to reach MC if something is wrong
						System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3));
						return false;
					}

					licensedUsers = rcLicense.LicensedUsers;
					isNFR = rcLicense.IsNFR;
					evaluationPeriod = rcLicense.EvaluationPeriod;

					// Evaluation keys fill isExpired and remainingDays. Other keys fill
					// isAboveLimit and graceDaysLeft, and set isExpired only when the grace period
					// has ended.
					if (rcLicense.IsEvaluation)
					{
						isEvaluation = true;
						isExpired = rcLicense.IsEvalExpired;
						rcLicense.EvalExpiredNotification(out remainingDays);
					}
					else
					{
						isEvaluation = false;
						isAboveLimit = rcLicense.AboveUserLimitGPNotification(out graceDaysLeft);
						if (rcLicense.IsGracePeriodExpired)
							isExpired = true;
					}

					// runningDays and runningUsers come from the last counted values stored on the
					// license object.
					licensedUsers = rcLicense.LicensedUsers;
					runningDays = rcLicense.LastCountedTime;
					runningUsers = rcLicense.LastCountedUsers;

					return true;
				}
				finally
				{
					if (rcLicense != null)
						rcLicense.Dispose();
				}
			}
			catch (Exception error)
			{
				// Any failure, including an unreadable key, is shown through vm and returned as an
				// invalid license.
				System.Diagnostics.Trace.WriteLine("Error: Licensing error - " + error.Message, _cat);
				vm.DisplayException(error);
				return false;
			}
		}

		/// <summary>
		/// Litench Status Section
		/// </summary>
		private void FillLicensingSection()
		{
			bool isEvaluation,
				isExpired,
				isAboveLimit,
				bLicOK;
			
			int licensedUsers,
				remainingDays,
				runningDays,
				runningUsers,
				evaluationPeriod,
				graceDaysLeft;

			bool isNFR;
            using (AdaCallContext context = AdaCallContext.Enter(false))
			{
				// The status message is chosen in priority order: invalid key, evaluation, within
				// the user limit, in grace period, grace period over.
				bLicOK = CheckLicense(out isEvaluation, out isExpired, out isAboveLimit, out licensedUsers, out runningUsers,
					out runningDays, out remainingDays, out isNFR, out evaluationPeriod, out graceDaysLeft);

                if (!bLicOK)
                {
                    lblStatusValue.Text = "<font color=#ff0000>" + StringsProvider1.GetString("/licensing_aspx..InvalidLicKeyWarning") + "</font>";
                }
                else if (isEvaluation)
                {
                    // For evaluation keys, remainingDays selects the message: 0 gives the expired
                    // text, 1 to 4 the near-expiry warning, and any other value the general
                    // evaluation notice.
                    if (remainingDays == 0)
                    {
                        // The expiry date is today minus runningDays plus evaluationPeriod; for
                        // example, 20 running days of a 30-day evaluation gives today plus 10
                        // days.
                        lblStatusValue.Text = "<font color=#ff0000>" + string.Format(StringsProvider1.GetString("/licensing_aspx..FORMATEvalExpiredWarning"), DateTime.Now.AddDays(-runningDays).AddDays((evaluationPeriod)).ToShortDateString()) + "</font>";
                    }
                    else if (remainingDays > 0 && remainingDays < 5)
                    {
                        // Example: remainingDays of 3 shows 3 and the date three days from today.
                        lblStatusValue.Text = "<font color=#ff0000>" + string.Format(StringsProvider1.GetString("/licensing_aspx..FORMATEvalWillExpireWarning"), remainingDays, DateTime.Today.AddDays(remainingDays).ToShortDateString()) + "</font>";
                    }
                    else
                    {
                        lblStatusValue.Text = "<font color=#ff0000>" + string.Format(StringsProvider1.GetString("/licensing_aspx..FORMATEvalModeWillExpireWarning"), remainingDays, DateTime.Today.AddDays(remainingDays).ToShortDateString()) + "</font>";
                    }
                }
                else if (!isAboveLimit)
                {
                    // Only non-evaluation keys reach this branch; above the user limit, isExpired
                    // chooses between the grace countdown and the grace-over warning.
                    lblStatusValue.Text = StringsProvider1.GetString("/licensing_aspx..ValidLicKey");
                }
                else if (!isExpired)
                {
                    // Example: graceDaysLeft of 7 shows 7 and the date seven days from now.
                    lblStatusValue.Text = "<font color=#ff0000>" + string.Format(StringsProvider1.GetString("/licensing_aspx..FORMATGracePeriodWarning"), graceDaysLeft, DateTime.Now.AddDays(graceDaysLeft).ToShortDateString()) + "</font>";
                }
                else
                {
                    lblStatusValue.Text = "<font color=#ff0000>" + StringsProvider1.GetString("/licensing_aspx..GracePeriodOverWarning") + "</font>";
                }
			}

			// A count of 0xffff is shown as the localized unlimited text; any other count is shown
			// as a number.
			lblLicensedUsersValue.Text = licensedUsers == 0xffff ? StringsProvider1.GetString("/licensing_aspx..UnlimitedUsers") : licensedUsers.ToString();
			lblRunningUsersValue.Text = runningUsers.ToString();
			string format = StringsProvider1.GetString("/licensing_aspx..RunningDaysFormat");
			// The localized format string receives runningDays as {0}.
			lblRunningDaysValue.Text = String.Format(format, runningDays);
		}
		#endregion

		/// <summary>
		/// Fill the MailBox Sync Section, Triggered when Page_Load occurs
		/// </summary>
		private void FillMailboxSyncSection()
		{
			if (vm != null)
			{
                using (AdaCallContext context = AdaCallContext.Enter(false))
				{
					// When UMPooling is missing, a new CSUMPolling is used, so the branch then
					// depends on that object's defaults.
					BradaTro.CS.CSUMPolling pooling = (vm.settings.UMPooling != null) ? vm.settings.UMPooling : new BradaTro.CS.CSUMPolling();
					// Three states: enabled shows the username with no link; disabled with no
					// username shows not configured; disabled with a username shows not enabled.
					// Both disabled states link to exchange.aspx through ProcessClientClick.
					if (pooling.Enabled)
					{
						lblUmStatus.Text = string.Format("<font style=\"font-weight:bold; color:Green;\">{0}</font>", StringsProvider1.GetString(this, "umsyncEnabledStatus"));
						lblUmConfig.Text = string.Format("{0}", pooling.Username);
						lblumLinkConfigure.Text = "";
					}
					else
					{
						if (string.IsNullOrEmpty(pooling.Username))
						{
							lblUmStatus.CssClass = "CautionLabel";
							lblUmStatus.Text = StringsProvider1.GetString(this, "umsyncNotConfiguredStatus");
							lblUmConfig.Text = "";
							lblumLinkConfigure.Text = string.Format("<a href=\"javascript:void(0);\" onclick=\"ProcessClientClick('exchange.aspx'); return false\">{0}</a>", StringsProvider1.GetString(this, "umsyncConfigure"));
						}
						else
						{
							lblUmStatus.CssClass = "CautionLabel";
							lblUmStatus.Text = StringsProvider1.GetString(this, "umsyncNotEnabledStatus");
							lblUmConfig.Text = string.Format("{0}", pooling.Username);
							lblumLinkConfigure.Text = string.Format("<a href=\"javascript:void(0);\" onclick=\"ProcessClientClick('exchange.aspx'); return false;\">{0}</a>", StringsProvider1.GetString(this, "umsyncConfigure"));
						}
					}
				}
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: csSettings is missing.", _cat);
			}
		}

		/// <summary>
		/// Localized Activate label exposed for markup binding.
		/// </summary>
		public string ActivateString
		{
			get { return StringsProvider1.GetString(this,"Activate"); }
		}

		/// <summary>
		/// Filling the Auditing Section
		/// </summary>
		private void FillAudingSection()
		{
            // The auditing section has no extra setup; RebindAuditing saves, binds and hides as
            // needed.
            RebindAuditing();
		}

		/// <summary>
		/// Triggered when Location Data Source is created
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void LocationsDataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
		{
			// Resets the flag and refreshes the mail-server status, then gives the
			// ObjectDataSource the ViewState-backed dataSources instead of letting it create a new
			// object.
			oneDSNotActive = false;	// in case of null DS's
			SummarizeArchiveStores();
			e.ObjectInstance = dataSources;
		}

		/// <summary>
		/// Triggered when a command is run on the locations, commands:
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		protected void gridLocations_ItemCommand(object source, GridCommandEventArgs e)
		{
			switch (e.CommandName)
			{
				case "Configure":
					{
						// find its name
						string datasourceName = ((Hashtable)gridLocations.MasterTableView.DataKeyValues[ (e.Item.ItemIndex)])["DataSourceName"].ToString();

						int index = dataSources.FindByDataSourceName(datasourceName);
						Location locationArchive = dataSources.DataSources.Locations[index];
						// Only the helper copy is marked active; it is saved back to ViewState and
						// the master shows unsaved changes, and the setting itself changes when
						// Save is pressed.
						locationArchive.Active = true;

						this.ViewState["helper"] = DataSourcesHelper.SaveXml(dataSources);
						vm.DisplayUnsavedItems();
						// Rebinding goes through LocationsDataSource_ObjectCreating again, which
						// refreshes the status label.
						gridLocations.Rebind();
						break;
					}
			}
		}

		/// <summary>
		/// Find Exchange Location by Path
		/// </summary>
		/// <param name="adsPath"></param>
		/// <returns></returns>
		private AdaExchangeLocation FindExchangeLocationByPath(string adsPath) 
		{
			AdaExchangeLocation[] exLocations = dataSources.GetExchangeLocations();
			foreach (AdaExchangeLocation exloc in exLocations)
			{
				// String.Compare here is case-sensitive and culture-aware; the first match is
				// returned, and null if none matches.
				if ( String.Compare(exloc.ADSPath,adsPath) == 0 ) return exloc;
			}
			return null;
		}

		/// <summary>
		/// Resolve name of the Location
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		protected string ResolveName(object s)
		{
			// Prefers the Email of an AdaExchangeLocation whose ADSPath equals the data source
			// name.
			Location dsArchLocation = (Location)s;
			if (dsArchLocation != null)
			{
				System.Diagnostics.Trace.WriteLine("Info: Getting resolveName: " + dsArchLocation.DatasourceName, _cat);
				AdaExchangeLocation exArchLocation = FindExchangeLocationByPath(dsArchLocation.DatasourceName);
				if (exArchLocation != null)
				{
					return exArchLocation.Email;
				}
				else
				{
					try
					{
						// Removes everything from the last '-' onward; for example, "srv1-abc"
						// becomes "srv1". With no '-', LastIndexOf returns -1, Remove throws, and
						// the catch returns the full name.
						return dsArchLocation.DatasourceName.Remove(dsArchLocation.DatasourceName.LastIndexOf('-'));
					}
					catch (Exception error)
					{
						System.Diagnostics.Trace.WriteLine("Error: While getting ResolveName, Details: " + error.Message, _cat);
						return dsArchLocation.DatasourceName;
					}
				}
			}
			// A null value ends up here and produces an empty string.
			return "";
		}

		/// <summary>
		/// Determines if the Datasource can be Activated
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		protected bool CanActivate(object s)
		{
			// Returns true only for a resolvable location that is inactive. A name that matches no
			// known path and has no '-' is not activatable; the Remove call below, whose result is
			// discarded, serves only as that test.
			try
			{
				Location dsArchLocation = (Location)s;
				if (dsArchLocation != null)
				{
					AdaExchangeLocation exArchLocation = FindExchangeLocationByPath(dsArchLocation.DatasourceName);
					if (exArchLocation == null)
					{
						try
						{
							dsArchLocation.DatasourceName.Remove(dsArchLocation.DatasourceName.LastIndexOf('-'));
						}
						catch (Exception)
						{
							// Each row that cannot be activated sets the flag and refreshes the
							// status label.
							oneDSNotActive = true;
							SummarizeArchiveStores();
							return false;
						}
					}
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("INFO: in CanActivate location was null so retuned false.", _cat);
					oneDSNotActive = true;
					SummarizeArchiveStores();
					return false;
				}
				// Inactive rows refresh the label as well; the return value tells the template
				// whether to offer activation.
				if (!dsArchLocation.Active) 
				{
					oneDSNotActive = true;
					SummarizeArchiveStores();
				}
				return !dsArchLocation.Active;
			}
			catch (Exception error)
			{
				System.Diagnostics.Trace.WriteLine("Error: While getting CanActivate, Details: " + error.Message, _cat);
				// A value that is not a Location throws on the cast and is reported as false.
				return false;
			}
		}

		/// <summary>
		/// Summarize the Archive Stores
		/// </summary>
		private void SummarizeArchiveStores()
		{
			// A null or empty list shows the red no-active text, all-Active shows green, and the
			// first inactive location switches to the red non-active text.
			List<Location> exchangeLocations = dataSources.GetLocations();
			string msg = string.Format("<font style=\"font-weight:bold; color:Red;\">{0}</font>", StringsProvider1.GetString(this,"noActiveMailServers"));
			if (exchangeLocations == null)
			{
				System.Diagnostics.Trace.WriteLine("INFO: exchangeLocations is null", _cat);			
				lblMailServerArchStatus.Text = msg;
			}
			else if (exchangeLocations.Count > 0)
			{
				bool allActive = true;
				foreach (Location l in exchangeLocations)
				{
					if (!l.Active)
					{
						allActive = false;
						break;
					}
				}

				if (allActive)
				{
					lblMailServerArchStatus.Text = string.Format("<font style=\"font-weight:bold; color:Green;\">{0}</font>", StringsProvider1.GetString(this,"ActiveMailServers"));
				}
				else
				{
					lblMailServerArchStatus.Text = string.Format("<font style=\"font-weight:bold; color:Red;\">{0}</font>", StringsProvider1.GetString(this,"nonActiveMailServers"));
				}
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("INFO: exchangeLocations is 0", _cat);
				lblMailServerArchStatus.Text = msg;
			}
		}

		/// <summary>
		/// AuditDataSource_ObjectCreating - Generic creator for the data source
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void AuditDataSource_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
		{
			// The grid uses the ViewState-backed csAuditing rather than a new instance.
			e.ObjectInstance = csAuditing;
		}

		protected void RadServerGrid_DetailTableDataBind(object source, GridDetailTableDataBindEventArgs e)
		{
			if (vm != null)
			{
                using (AdaCallContext context = AdaCallContext.Enter(false))
				{

					// The parent row's Guid key and its lbServerName label choose the audit
					// database and server for the detail rows.
					GridEditableItem editedItem = (e.DetailTableView.ParentItem as GridEditableItem);
					string guid = (string)editedItem.GetDataKeyValue("Guid");

					GridDataItem dataItem = e.DetailTableView.ParentItem as GridDataItem;
					Label val = (Label)dataItem.FindControl("lbServerName");
					string server = val.Text;

					List<Store.Audit.ArchiveStore> stores = new List<Store.Audit.ArchiveStore>();

					// An empty Guid binds an empty list; an unknown Guid throws
					// ArgumentOutOfRangeException.
					if (!string.IsNullOrEmpty(guid))
					{
						int index = csAuditing.FindByGuid(guid);
						if (index < 0) throw new ArgumentOutOfRangeException();
						BradaTro.CS.AuditDatabase db = (BradaTro.CS.AuditDatabase)csAuditing.GetAuditDatabases()[index];
						stores = csAuditing.GetArchiveStores(db.ConfigArchive.OuterXml, server, vm.settings.Store, vm.settings.DbManagement, db.Enabled);
						// Kept in Session under AuditStores, which RadServerGrid_EditCommand also
						// writes.
						Session["AuditStores"] = stores;
					}
						((BaseDataBoundControl)(RadServerGrid.MasterTableView.DetailTables[0])).DataSource = stores;

				}
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Store and bind", _cat);
			}
		}

		public void RadServerGrid_ItemCommand(object source, GridCommandEventArgs e)
		{
			try
			{
				// Only Configure is handled; other command names do nothing, and errors are shown
				// through vm.
				switch (e.CommandName)
				{
					case "Configure":
						RadServerGrid_EditCommand(source, e);
						break;
				}
			}
			catch (Exception ex)
			{
				vm.DisplayException(ex);
			}
		}

		protected void RadServerGrid_EditCommand(object source, GridCommandEventArgs e)
		{
			string guid = string.Empty;
			string windowScript;

			BradaTro.CS.AuditDatabase adb = null;

			try
			{
				try
				{
					// If the key cannot be read, guid stays empty and the no-database branch runs.
					guid = ((Hashtable)RadServerGrid.MasterTableView.DataKeyValues[(e.Item.ItemIndex)])["Guid"].ToString();
				}
				catch (Exception)
				{
				}

				GridDataItem dataItem = e.Item as GridDataItem;
				Label lblServer = (Label)dataItem.FindControl("lbServerName");
				Label lbServer = (Label)dataItem.FindControl("lbServer");

				if (!string.IsNullOrEmpty(guid))
				{
					int index = csAuditing.FindByGuid(guid);
					if (index < 0) throw new ArgumentOutOfRangeException();
					adb = (BradaTro.CS.AuditDatabase)csAuditing.GetAuditDatabases()[index];

					// For an existing database the pop-up opens in edit mode. The database XML,
					// encoded as UTF-16 and then Base64, goes in configXml, and its GUID in
					// configId.
					windowScript = String.Format(configAuditWindowScript, "auditing_configure.aspx", HttpUtility.UrlEncode(lbServer.Text), HttpUtility.UrlEncode(lblServer.Text), false, true, false);

					byte[] encodedData = Encoding.Unicode.GetBytes(BradaTro.CS.AuditDatabase.SaveXml(adb));
					string encodedXml = Convert.ToBase64String(encodedData);
					ClientScript.RegisterHiddenField("configXml", encodedXml);
					ClientScript.RegisterHiddenField("configId", guid);
				}
				else
				{
					// With no database the edit flag is False and both hidden fields are empty.
					windowScript = String.Format(configAuditWindowScript, "auditing_configure.aspx", HttpUtility.UrlEncode(lbServer.Text), HttpUtility.UrlEncode(lblServer.Text), false, false, false);

					ClientScript.RegisterHiddenField("configXml", "");
					ClientScript.RegisterHiddenField("configId", "");
				}

				string getClientConfig = String.Format(configAuditScript, "configXml", "configId");
				// configGet and configWindow are the same keys RadDatabaseGrid_EditCommand uses;
				// ClientScript registers only one block per type and key in a response.
				ClientScript.RegisterClientScriptBlock(typeof(String), "configGet", getClientConfig);
				ClientScript.RegisterStartupScript(typeof(String), "configWindow", windowScript);

				// With no database, the stores are computed from null XML and Enabled set to
				// false.
				List<Store.Audit.ArchiveStore> stores = csAuditing.GetArchiveStores((adb != null) ? adb.ConfigArchive.OuterXml : null, lblServer.Text, vm.settings.Store, vm.settings.DbManagement, (adb == null) ? false : adb.Enabled);
				Session["AuditStores"] = stores;
			}
			catch (Exception error)
			{
				vm.DisplayException(error);
			}
		}

		private void RebindAuditing()
		{
			// Saved before binding, so postbacks restore the same auditing state.
			this.ViewState["auditing"] = AuditHelper.SaveXml(csAuditing);

			if (vm != null)
			{
                using (AdaCallContext context = AdaCallContext.Enter(false))
				{

					List<ServerDetails> sd = csAuditing.GetServers(vm.settings.Store);
					// The grid binds only if the first server has a Database name; otherwise the
					// whole auditing section is hidden.
					if ((sd.Count > 0) && (!string.IsNullOrEmpty(sd[0].Database)))
					{
						RadServerGrid.DataSource = sd;
						RadServerGrid.DataBind();
					}
					else
					{
						plhAuditing.Visible = false;
					}
				}
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Error: this.vm is missing. Store and bind", _cat);
			}

		}

		private string ShortenText(string txt)
		{
			// Text longer than 60 characters keeps its first 40 and last 20 characters around
			// "..."; a 100-character text becomes 63 characters.
			if (txt.Length > 60)
			{
				return string.Format("{0}...{1}", txt.Substring(0, 40), txt.Substring(txt.Length - 20));
			}
			return txt;
		}

		public bool GetPrimaryServer(object s)
		{
			try
			{
				ServerDetails psd = (ServerDetails)s;
				// Case-insensitive match against the primary audit DbGuid; any exception, such as
				// from a null PrimaryAuditDatabase, gives false.
				if (!string.IsNullOrEmpty(psd.Guid) &&
					psd.Guid.Equals(csAuditing.Audit.PrimaryAuditDatabase.DbGuid, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			catch (Exception error)
			{
				System.Diagnostics.Trace.WriteLine("Error: Getting GetPrimaryServer, Details: " + error.Message, _cat);
			}
			return false;
		}

		public string GetAuditingSchemaStatus(object s)
		{
			AuditDatabase db;
			string status;
			try
			{
				string guid = ((ServerDetails)s).Guid;
				int index = csAuditing.FindByGuid(guid);
				db = (AuditDatabase)csAuditing.GetAuditDatabases()[index];

				bool valid = true;
                using (AdaCallContext context = AdaCallContext.Enter(false))
				{
					SchemaDetails sd = new SchemaDetails();
					// The two types listed first both map to the MsSql schema type, FS maps to FS,
					// and any other type leaves DbType unset.
					switch (db.DatabaseType)
					{
						case BradaTro.CS.DatabaseType.MsSql:
                        case BradaTro.CS.DatabaseType.BradaTro3:
							sd.DbType = Store.Management.DatabaseType.MsSql;
							break;
						case BradaTro.CS.DatabaseType.FS:
							sd.DbType = Store.Management.DatabaseType.FS;
							break;
					}
					sd.MetaEngine = Store.Management.DatabaseType.None;
					sd.MsgType = Store.Management.MessageType.Audit;

					BradaTro.Store.Management iSM = BradaTro.Store.Management.CreateInstance();
					System.Diagnostics.Trace.WriteLine("INFO: Checking audit version", _cat);
					// true shows the latest-schema text; false shows the upgrade text with a link
					// whose onclick calls TriggerLink.
					valid = iSM.CheckVersion(db.ConfigArchive.OuterXml, sd);
				}
				if (valid)
				{
					status = StringsProvider1.GetString(this, "SchemaLatest");
				}
				else
				{
					status = String.Format(StringsProvider1.GetString(this, "SchemaNeedsUpgradeFormat"), "href=\"javascript:void(0)\" onclick=\"TriggerLink(this)\"");
				}
			}
			catch (Exception error)
			{
				System.Diagnostics.Trace.WriteLine("Error: Getting Schema Type for Audit Schema status failed, Details: " + error.Message, _cat);
				// Any lookup, cast or version-check failure shows N/A.
				status = "N/A";
			}
			return status;
		}

		/// <summary>
		/// Fill Archive Stores Index
		/// </summary>
		private void FillArchiveStoresIndexSection()
		{

			// Search index rows come first, followed by the pool index rows.
			foreach (IndexData d in csSearch.DBData)
			{
				indexData.Add(d);
			}

            using (AdaCallContext context = AdaCallContext.Enter(true))
			{

				if (vm.settings.DbManagement != null)
				{
					foreach (IndexData d in vm.settings.DbManagement.Indexes)
					{
						indexData.Add(d);
					}

					foreach (PoolDatabase db in vm.settings.DbManagement.Databases)
					{
						// Names from pool and store databases share one map, which
						// GetArchiveStoreName reads during binding.
						databaseDetails.Add(db.Guid, db.DatabaseName);
					}
				}

				if (vm.settings.Store != null)
				{
					bool hasROArchive = false;
					foreach (Database db in vm.settings.Store.Databases)
					{
						databaseDetails.Add(db.Guid, db.DatabaseName);
						// The note is shown when at least one store database is ReadOnly; if Store
						// is null, its visibility is not changed.
						if (db.ReadOnly) hasROArchive = true;
					}
					lblReadOnlyNote.Visible = hasROArchive;
				}
			}
			// Binding happens after databaseDetails is filled, because GetArchiveStoreName reads
			// it for each row.
			RadDatabaseGrid.DataSource = indexData;
			RadDatabaseGrid.DataBind();

		}

		protected string GetViewStatisticsTooltip()
		{
			return StringsProvider1.GetString("/dbmanagement_aspx.gridPoolDbs.ViewStatisticsTT");
		}

		public string GetArchiveStoreName(object s)
		{
			string dbName = string.Empty;
			if (s is IndexData)
			{
				IndexData index = (IndexData)s;
				// TryGetValue sets dbName to null when the ID is missing, so an unknown ID returns
				// null rather than an empty string.
				databaseDetails.TryGetValue(index.DatabaseId, out dbName);
			}
			return dbName;
		}

		protected void RadDatabaseGrid_ItemCommand(object source, GridCommandEventArgs e)
		{
			// The row key is read before the master check; Stats uses it directly, while Configure
			// reads it again.
			string id = ((Hashtable)RadDatabaseGrid.MasterTableView.DataKeyValues[(e.Item.ItemIndex)])["DatabaseId"].ToString();
			ConfigurationViewMaster v = this.Master as ConfigurationViewMaster;

			if (v != null)
			{
				try
				{
					switch (e.CommandName)
					{
						case "Configure":
							RadDatabaseGrid_EditCommand(source, e);
							break;
						case "Stats":
							LoadStatisticsInfoForDB(id);
							break;
					}
				}
				catch (Exception error)
				{
					// Errors are only traced; Rebind runs in every case.
					System.Diagnostics.Trace.WriteLine("Error: Index Rebuild failed " + error.Message, _cat);
				}
			}
			RadDatabaseGrid.Rebind();
		}

		protected void RadDatabaseGrid_EditCommand(object source, GridCommandEventArgs e)
		{
			string editDbGUID = ((Hashtable)RadDatabaseGrid.MasterTableView.DataKeyValues[(e.Item.ItemIndex)])["DatabaseId"].ToString();
			// Archive databases are checked first; a GUID found in neither list throws
			// ArgumentOutOfRangeException.
			int editDbIndex = csDatabases.FindByGuid(editDbGUID);

			BradaTro.CS.Database db;
			BradaTro.CS.IndexData index;
			// button for the pool and normal databases

			if (editDbIndex < 0)
			{
				// find the index
				editDbIndex = csPoolDatabases.FindByGuid(editDbGUID);
				if (editDbIndex < 0) throw new ArgumentOutOfRangeException();

				editDbIndex = csPoolDatabases.FindByGuid(editDbGUID);
				if (editDbIndex < 0) throw new ArgumentOutOfRangeException();

				BradaTro.CS.PoolDatabase pdb = (BradaTro.CS.PoolDatabase)csPoolDatabases.GetPoolDatabases()[editDbIndex];

				// A pool database is copied into a new Database so both kinds can be serialized
				// with Database.SaveXml for the pop-up.
				db = new BradaTro.CS.Database();
				db.DatabaseType = pdb.DatabaseType;
				db.DatabaseName = pdb.DatabaseName;
				db.Visible = pdb.Visible;
				db.ConfigArchive = pdb.ConfigArchive;
				db.ConfigBrowse = pdb.ConfigBrowse;
				db.MessageType = pdb.MessageType;
				db.MetaEngine = pdb.MetaEngine;

				// editDbIndex is reused for the index lookup, so the window URL receives the index
				// position, or -1 when no index exists, and an empty IndexData is sent in that
				// case.
				editDbIndex = csPoolDatabases.FindIndexByGuid(editDbGUID);
				index = null;
				if (editDbIndex != -1)
				{
					index = (BradaTro.CS.IndexData)csPoolDatabases.GetIndexes()[editDbIndex];
				}
				else
				{
					index = new BradaTro.CS.IndexData();
				}
			}
			else
			{
				db = (BradaTro.CS.Database)csDatabases.GetDatabases()[editDbIndex];

				// find the index
				editDbIndex = csDatabases.FindIndexByGuid(editDbGUID);

				index = null;
				if (editDbIndex != -1)
				{
					index = (BradaTro.CS.IndexData)csDatabases.GetIndexes()[editDbIndex];
				}
				else
				{
					index = new BradaTro.CS.IndexData();
				}
			}
			byte[] encodedData = Encoding.Unicode.GetBytes(BradaTro.CS.Database.SaveXml(db));
			string encodedXml = Convert.ToBase64String(encodedData);

			// reverse logic of int allowedwodb to make it work with Jscript
			string attribute = "1";
			// A FireBird meta engine gives upgradeSchema=0; any other engine gives 1.
			if (db.MetaEngine == MetaDbEngine.FireBird)
			{
				attribute = "0";
			}

			string windowScript = String.Format(configWindowScript, "databases_configure.aspx", editDbIndex, db.DatabaseType, attribute);

			ClientScript.RegisterHiddenField("configXml", encodedXml);
			ClientScript.RegisterHiddenField("configId", editDbGUID);

			// The index XML is encoded the same way as configXml and sent in configIndex.
			encodedData = Encoding.Unicode.GetBytes(SearchIndexHolder.SaveXml(index));
			encodedXml = Convert.ToBase64String(encodedData);
			ClientScript.RegisterHiddenField("configIndex", encodedXml);

			string getClientConfig = String.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
			ClientScript.RegisterClientScriptBlock(typeof(String), "configGet", getClientConfig);
			ClientScript.RegisterStartupScript(typeof(String), "configWindow", windowScript);
		}

		private void LoadStatisticsInfoForDB(string guid)
		{
			// Uses the same lookup as the edit command, but sends only the index root path, as
			// plain text, in configIndex.
			int editDbIndex = csDatabases.FindByGuid(guid);

			BradaTro.CS.Database db;
			string indexPath = "";
			if (editDbIndex < 0)
			{
				// find the index
				editDbIndex = csPoolDatabases.FindByGuid(guid);
				if (editDbIndex < 0) throw new ArgumentOutOfRangeException();

				editDbIndex = csPoolDatabases.FindByGuid(guid);
				if (editDbIndex < 0) throw new ArgumentOutOfRangeException();

				BradaTro.CS.PoolDatabase pdb = (BradaTro.CS.PoolDatabase)csPoolDatabases.GetPoolDatabases()[editDbIndex];

				db = new BradaTro.CS.Database();
				db.DatabaseType = pdb.DatabaseType;
				db.DatabaseName = pdb.DatabaseName;
				db.Visible = pdb.Visible;
				db.ConfigArchive = pdb.ConfigArchive;
				db.ConfigBrowse = pdb.ConfigBrowse;
				db.MessageType = pdb.MessageType;
				db.MetaEngine = pdb.MetaEngine;

				// Pool databases are looked up in the pool index list. If no entry matches,
				// configIndex stays empty.
				int poolIndexPos = csPoolDatabases.FindIndexByGuid(guid);
				// No pool index entry leaves indexPath empty.
				if (poolIndexPos != -1)
				{
					indexPath = ((BradaTro.CS.IndexData)csPoolDatabases.GetIndexes()[poolIndexPos]).RootPath;
				}
			}
			else
			{
				db = (BradaTro.CS.Database)csDatabases.GetDatabases()[editDbIndex];

				// Every matching archive index entry is checked case-insensitively; the last match
				// wins, and no match leaves the path empty.
				foreach (BradaTro.CS.IndexData d in csDatabases.Indexes.DBData)
				{
					if (d.DatabaseId.Equals(guid, StringComparison.InvariantCultureIgnoreCase))
					{
						indexPath = d.RootPath;
					}
				}
			}

			byte[] encodedData = Encoding.Unicode.GetBytes(BradaTro.CS.Database.SaveXml(db));
			string encodedXml = Convert.ToBase64String(encodedData);

			string windowScript = String.Format(statsWindowScript, "database_statistics.aspx");

			ClientScript.RegisterHiddenField("configXml", encodedXml);
			ClientScript.RegisterHiddenField("configId", guid);
			ClientScript.RegisterHiddenField("configIndex", indexPath);
			// Registered empty so GetConfigAudit in the pop-up finds the field.
			ClientScript.RegisterHiddenField("configAudit", string.Empty);

			string getClientConfig = String.Format(configScript, "configXml", "configId", "configIndex", "configAudit");
			ClientScript.RegisterClientScriptBlock(typeof(String), "configGet", getClientConfig);
			ClientScript.RegisterStartupScript(typeof(String), "statsWindow", windowScript);
		}

		private string IsRebuilding(string guid)
		{
			Guid indexGuid;
			string imagePath;
            using (AdaCallContext context = AdaCallContext.Enter(true))
			{
				// A malformed ID makes new Guid throw outside the inner try, so GetIndexState's
				// catch handles it.
				indexGuid = new Guid(guid);
				try
				{
					// Each state maps to one icon and tooltip; unknown states and query errors
					// fall back to the invalid icon.
					switch (ReadIndexState(indexGuid))
					{
						case IndexStateUI.InitialAndBulkIndexing:
							imagePath = string.Format(ImgHtmlString, IndexStatusImages_Bulk, StringsProvider1.GetString("/search_configuration_aspx..Status_Rebuilding"));
							break;
						case IndexStateUI.InitialAndBulkIndexingOnHold:
							imagePath = string.Format(ImgHtmlString, IndexStatusImages_BulkOnHold, StringsProvider1.GetString("/search_configuration_aspx..Status_Rebuilding_Paused"));
							break;
						case IndexStateUI.Merge:
							imagePath = string.Format(ImgHtmlString, IndexStatusImages_Merge, StringsProvider1.GetString("/search_configuration_aspx..Status_Merging"));
							break;
						case IndexStateUI.MergeOnHold:
							imagePath = string.Format(ImgHtmlString, IndexStatusImages_MergeOnHold, StringsProvider1.GetString("/search_configuration_aspx..Status_Merging_Paused"));
							break;
						case IndexStateUI.Online:
							imagePath = string.Format(ImgHtmlString, IndexStatusImages_Normal, StringsProvider1.GetString("/search_configuration_aspx..Status_Online"));
							break;
						case IndexStateUI.OnlineOnHold:
							imagePath = string.Format(ImgHtmlString, IndexStatusImages_BulkOnHold, StringsProvider1.GetString("/search_configuration_aspx..Status_Indexing_Paused"));
							break;
						case IndexStateUI.Pending:
							imagePath = string.Format(ImgHtmlString, IndexStatusImages_Rebuild, StringsProvider1.GetString("/search_configuration_aspx..Status_Pending"));
							break;
						case IndexStateUI.Create:
							imagePath = string.Format(ImgHtmlString, IndexStatusImages_Initialising, StringsProvider1.GetString("/search_configuration_aspx..Status_Initialising"));
							break;
						case IndexStateUI.Invalid:
							imagePath = string.Format(ImgHtmlString, IndexStatusImages_Invalid, StringsProvider1.GetString("/search_configuration_aspx..Status_Invalid"));
							break;
						default:
							imagePath = string.Format(ImgHtmlString, IndexStatusImages_Invalid, StringsProvider1.GetString("/search_configuration_aspx..Status_Invalid"));
							break;
					}
				}
				catch (Exception error)
				{
					System.Diagnostics.Trace.WriteLine("Error: Getting IsRebuilding , Details: " + error.Message, _cat);
					imagePath = string.Format(ImgHtmlString, IndexStatusImages_Invalid, StringsProvider1.GetString("/search_configuration_aspx..Status_Invalid"));
				}
			}
			return imagePath;
		}

		public string GetIndexState(object s)
		{
			try
			{
				// Values that are not IndexData get the localized N/A text; inactive indexes show
				// the online icon without a query; active ones query their state.
				string imageState = StringsProvider1.GetString("/search_configuration_aspx..NA");
				if (s is BradaTro.CS.IndexData)
				{
					BradaTro.CS.IndexData index = (BradaTro.CS.IndexData)s;
					if (index.Active)
					{
						try
						{
							imageState = IsRebuilding(index.DatabaseId);
						}
						catch (Exception error)
						{
							System.Diagnostics.Trace.WriteLine("Error: Index Rebuilding check failed " + error.Message, _cat);
						}
					}
					else
					{
						imageState = string.Format(ImgHtmlString, IndexStatusImages_Normal, StringsProvider1.GetString("/search_configuration_aspx..Status_Online"));
					}
				}
				return imageState;
			}
			catch(Exception error)
			{
				System.Diagnostics.Trace.WriteLine("Error: Getting Index State , Details: " + error.Message, _cat);
				return "N/A";
			}
		}

		/// <summary>
		/// Get the Schema of the Archive being selected on the DB Management Section
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string GetSchemaStatus(object s)
		{
			string data;
			BradaTro.CS.DatabaseType dbType;
			BradaTro.CS.MetaDbEngine metaDbEngine;
			try
			{ 
				data = "";
				dbType = BradaTro.CS.DatabaseType.None;
				metaDbEngine = BradaTro.CS.MetaDbEngine.None;
				string dbId = ((BradaTro.CS.IndexData)s).DatabaseId;

				// Looks in archive databases first, then the pool; the browse XML, database type
				// and meta engine feed the schema check.
				int index = csDatabases.FindByGuid(((BradaTro.CS.IndexData)s).DatabaseId);
				if (index < 0)
				{
					index = csPoolDatabases.FindByGuid(((BradaTro.CS.IndexData)s).DatabaseId);
					BradaTro.CS.PoolDatabase pdb = (BradaTro.CS.PoolDatabase)csPoolDatabases.GetPoolDatabases()[index];
					data = pdb.ConfigBrowse.OuterXml;
					dbType = pdb.DatabaseType;
					metaDbEngine = pdb.MetaEngine;
				}
				else
				{
					BradaTro.CS.Database db = (BradaTro.CS.Database)csDatabases.GetDatabases()[index];
					data = db.ConfigBrowse.OuterXml;
					dbType = db.DatabaseType;
					metaDbEngine = db.MetaEngine;
				}

				bool valid = false;
                using (AdaCallContext context = AdaCallContext.Enter(false))
				{
					SchemaDetails sd = new SchemaDetails();
					switch (dbType)
					{
						case BradaTro.CS.DatabaseType.MsSql:
                        case BradaTro.CS.DatabaseType.BradaTro3:
							sd.DbType = Store.Management.DatabaseType.MsSql;
							break;
						case BradaTro.CS.DatabaseType.FS:
							sd.DbType = Store.Management.DatabaseType.FS;
							break;
					}

					switch (metaDbEngine)
					{
						case BradaTro.CS.MetaDbEngine.FireBird:
							{
								sd.MetaEngine = Store.Management.DatabaseType.FireBird;
							}
							break;
						case BradaTro.CS.MetaDbEngine.MsSql:
							{
								sd.MetaEngine = Store.Management.DatabaseType.MsSql;
							}
							break;
						default: // None will be treated as none, which is N/A
							{
								sd.MetaEngine = Store.Management.DatabaseType.None;
							}
							break;
					}

					// The message type depends only on the database type, never on the meta
					// engine.
					if (dbType == BradaTro.CS.DatabaseType.BradaTro3)
					{
						sd.MsgType = Store.Management.MessageType.BradaTro3;
					}
					else
					{
						sd.MsgType = Store.Management.MessageType.Eml;
					}
					BradaTro.Store.Management iSM = BradaTro.Store.Management.CreateInstance();
					System.Diagnostics.Trace.WriteLine("INFO: Checking version", _cat);
                    // valid holds the negated CheckVersion result: false from CheckVersion shows
                    // the upgrade link, and true shows the latest-schema text.
                    valid = !iSM.CheckVersion(data, sd);
				}
				if (valid)
				{
					data = String.Format(StringsProvider1.GetString(this,"SchemaNeedsUpgradeFormat"), "href=\"javascript:void(0)\" onclick=\"TriggerLink(this)\"");
				}
				else
				{
					data = StringsProvider1.GetString(this,"SchemaLatest");
				}
			}
			catch (Exception error)
			{
				System.Diagnostics.Trace.WriteLine("Error: Getting Schema Type for Schema status failed, Details: " + error.Message, _cat);
				// Lookup, cast or version-check failures show N/A.
				data = "N/A";
			}
			return data;
		}

		/// <summary>
		/// Determines if the user can bind
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public bool IsUserBrowingAllowed(object s)
		{
			try
			{
				// Returns Visible from the archive or pool record; any lookup or cast failure
				// gives false.
				int index = csDatabases.FindByGuid(((BradaTro.CS.IndexData)s).DatabaseId);
				if (index < 0)
				{
					index = csPoolDatabases.FindByGuid(((BradaTro.CS.IndexData)s).DatabaseId);
					BradaTro.CS.PoolDatabase pdb = (BradaTro.CS.PoolDatabase)csPoolDatabases.GetPoolDatabases()[index];
					return pdb.Visible;
				}
				else
				{
					BradaTro.CS.Database db = (BradaTro.CS.Database)csDatabases.GetDatabases()[index];
					return db.Visible;
				}
			}
			catch (Exception error)
			{
				System.Diagnostics.Trace.WriteLine("Error: Getting IsUserBrowingAllowed , Details: " + error.Message, _cat);
				return false;
			}
		}

		/// <summary>
		/// Determines if the Archive Stores are still within capacity or able to accept input
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public bool IsFurtherArchivingAllowed(object s)
		{
			try
			{
				// Returns the negation of ReadOnly; a failed lookup also gives false, the same as
				// a read-only store.
				int index = csDatabases.FindByGuid(((BradaTro.CS.IndexData)s).DatabaseId);
				if (index < 0)
				{
					index = csPoolDatabases.FindByGuid(((BradaTro.CS.IndexData)s).DatabaseId);
					BradaTro.CS.PoolDatabase pdb = (BradaTro.CS.PoolDatabase)csPoolDatabases.GetPoolDatabases()[index];
					return !pdb.ReadOnly;
				}
				else
				{
					BradaTro.CS.Database db = (BradaTro.CS.Database)csDatabases.GetDatabases()[index];
					return !db.ReadOnly;
				}
			}
			catch (Exception error)
			{
				System.Diagnostics.Trace.WriteLine("Error: Getting IsFurtherArchivingAllowed failed, Details: " + error.Message, _cat);
				return false;
			}
		}

		public string GetDBType(object s)
		{
			BradaTro.CS.DatabaseType type;
			try
			{
				int index = csDatabases.FindByGuid(((BradaTro.CS.IndexData)s).DatabaseId);
				// Both branches overwrite this MsSql starting value.
				BradaTro.CS.MetaDbEngine metaDbEngine = BradaTro.CS.MetaDbEngine.MsSql;
				if (index < 0)
				{
					index = csPoolDatabases.FindByGuid(((BradaTro.CS.IndexData)s).DatabaseId);
					System.Diagnostics.Trace.WriteLine("Info: Getting DB Type for csPoolDatabases, index: " + index.ToString(), _cat);
					BradaTro.CS.PoolDatabase pdb = (BradaTro.CS.PoolDatabase)csPoolDatabases.GetPoolDatabases()[index];
					type = pdb.DatabaseType;
					metaDbEngine = pdb.MetaEngine;
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Info: Getting DB Type for csDatabases, index: " + index.ToString(), _cat);
					BradaTro.CS.Database db = (BradaTro.CS.Database)csDatabases.GetDatabases()[index];
					type = db.DatabaseType;
					metaDbEngine = db.MetaEngine;
				}

				// Access, FireBird and MySql show the embedded label, as does FS with a FireBird
				// meta engine; MsSql, the type listed after FS, and FS with any other engine show
				// the MSSQL label; None and unlisted types show NA.
				switch (type)
				{
					case BradaTro.CS.DatabaseType.Access:
						return StringsProvider1.GetString(this,"DbEmbedded");
					case BradaTro.CS.DatabaseType.FireBird:
						return StringsProvider1.GetString(this,"DbEmbedded");
					case BradaTro.CS.DatabaseType.FS:
                        if (metaDbEngine == BradaTro.CS.MetaDbEngine.FireBird)
                        {
                            return StringsProvider1.GetString(this,"DbEmbedded");
                        }
                        return StringsProvider1.GetString(this, "DbMSSQL");
                    case BradaTro.CS.DatabaseType.BradaTro3:
                        return StringsProvider1.GetString(this, "DbMSSQL");
					case BradaTro.CS.DatabaseType.MsSql:
						return StringsProvider1.GetString(this,"DbMSSQL");
					case BradaTro.CS.DatabaseType.MySql:
						return StringsProvider1.GetString(this,"DbEmbedded");
					case BradaTro.CS.DatabaseType.None:
					default:
						return StringsProvider1.GetString(this,"DbNA");
				}
			}
			catch (Exception error)
			{
				System.Diagnostics.Trace.WriteLine("Error: Getting DB Type failed, Details: " + error.Message, _cat);
				return StringsProvider1.GetString(this,"DbNA");
			}
		}

		private IndexStateUI ReadIndexState(Guid dbGuid)
		{
			// A new SearchQuery runs only when the GUID differs from the previous call, so
			// consecutive rows for the same index share one query; the cache lasts only as long as
			// this page instance.
			if (dbGuid != currentGuid)
			{
				SearchQuery q = new SearchQuery();
				currentIndState = q.GetIndexState(dbGuid);
				currentGuid = dbGuid;
				return currentIndState;
			}
			else
			{
				return currentIndState;
			}
		}

		#endregion

	}
}
