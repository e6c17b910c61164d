/*
 * Describes the downloadable connector installer and, for administrators, edits who may see the
 * page. In PreInit, non-administrators are moved to the plain view master, while administrators
 * keep a ConfigurationViewMaster. Its SavePressed event drives SaveData, and its settings supply
 * the current option. On the first request, Page_Load reads the installer's version and build from
 * the file, sets the download and help links, and loads the radio options.
 */
namespace BradaTro.Web
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Configuration;
	using System.IO;
	using System.Diagnostics;
	using BradaTro.CS;
	using BradaTro.Ada.Security;
	using LANDETRO.Common.Web.Localization;

	public class outlookconnector : System.Web.UI.Page
	{
		private const string _cat = "outlookConnector";
		protected System.Web.UI.WebControls.Image imgTop;
		protected Label lblTitle;
		protected StringsProvider StringsProvider1;
		protected Label lblDescription;
		protected StringsProvider StringsProvider2;
		protected Label lblProductLabel;
		protected Label lblProductName;
		protected Label lblVersionLabel;
		protected Label lblVersion;
		protected Label lblBuildLabel;
		protected Label lblBuild;
		protected Label lblDownloadLabel;
		protected HyperLink lnkDownload;
		protected Label lblForMoreInfo;
		protected PlaceHolder plhPageOptions;
		protected Label lblPageOptions;
		protected Label lblPageAvailableTo;
		protected RadioButton optAdminOnly;
		protected RadioButton optAllUsers;
		protected StringsProvider StringsProvider3;
		/// <summary>
		/// Set only for administrators in OnInit, and null when the master is not a
		/// ConfigurationViewMaster.
		/// </summary>
		ConfigurationViewMaster vm;

		protected override void OnPreInit(EventArgs e)
		{
			// ASP.NET only allows the master page to be changed during PreInit.
			if (!AdaHelper.IsAdministrator) {
             this.Page.MasterPageFile = "~/Pages/view.master";
             

			}
			base.OnPreInit (e);
		}

		protected override void OnInit(EventArgs e)
		{
			this.StringsProvider1.BeginInit();
			this.StringsProvider1.EndInit();
			this.StringsProvider2.BeginInit();
			this.StringsProvider2.EndInit();
			this.StringsProvider3.BeginInit();
			this.StringsProvider3.EndInit();

			//if it's admin view, subscribe to SavePressed
			if (AdaHelper.IsAdministrator)
			{
				vm = Master as ConfigurationViewMaster;
				if (vm == null)
				{
					Trace.Write("Error: VM is missing. Init", _cat);
				}
				else
				{
					// Both radio buttons run the master's unsaved-items script on click, so a
					// change is flagged before saving.
					optAdminOnly.Attributes["onclick"] = vm.GetDisplayUnsavedItemsScript();
					optAllUsers.Attributes["onclick"] = vm.GetDisplayUnsavedItemsScript();
					vm.SavePressed += new SaveButtonPressedEventHandler(this.SaveData);
				}
			}
			base.OnInit(e);
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Everything here runs only on the first request. On postback, the radio states
				// come from the posted form.
				if (!this.Page.IsPostBack)
				{
					System.Diagnostics.Trace.WriteLine("Get Installation file path");
					string path = "";
					if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["OutlookConnectorPath"]))
					{
						path = ConfigurationManager.AppSettings["OutlookConnectorPath"];
					}
					else
					{
						// The default installer location is used when the setting is empty.
						path = @"~/Outlook/MAR6OutlookConnector.exe";
					}
					FileVersionInfo versionInfo;
					try
					{
						if (File.Exists(MapPath(path)))
						{
							System.Diagnostics.Trace.WriteLine("Reading installation file version and build number", _cat);
							versionInfo = FileVersionInfo.GetVersionInfo(MapPath(path));
							// The minor part is padded to two digits, so major 3 and minor 5 show
							// as "3.05".
							this.lblVersion.Text = string.Format("{0}.{1:00}", versionInfo.FileMajorPart, versionInfo.FileMinorPart);
							this.lblBuild.Text = versionInfo.FileBuildPart.ToString();
						}
						else
						{
							System.Diagnostics.Trace.WriteLine(string.Format("Error: File at location '{0}' does not exist. Cannot get version or build number.", path), _cat);
						}
					}
					catch (Exception exc)
					{
						System.Diagnostics.Trace.WriteLine("Error: " + exc.Message, _cat);
					}
					// The download link is resolved even when the file is missing. In that case
					// only the version labels stay unset.
					this.lnkDownload.NavigateUrl = this.lnkDownload.ResolveUrl(path);
					string resourceString;
					CultureHelper cultureHelper = new CultureHelper(Context);
					resourceString = cultureHelper.getHelpLink("help/{0}/mar6manual-1-23.html");
					this.lblForMoreInfo.Text = String.Format(this.StringsProvider1.GetString(this.lblForMoreInfo, ""), resourceString);
					if (AdaHelper.IsAdministrator && vm.settings != null)
					{
						System.Diagnostics.Trace.WriteLine("Read and set page option", _cat);
						// An unset DisplayOCNode leaves "all users" unchecked.
						if (vm.settings.Other.DisplayOCNode.HasValue)
						{
							this.optAllUsers.Checked = vm.settings.Other.DisplayOCNode.Value;
						}
						else
						{
							this.optAllUsers.Checked = false;
						}
					}
					else
					{
						this.plhPageOptions.Visible = false;
					}
				}
			}
			catch (Exception exc)
			{
				System.Diagnostics.Trace.WriteLine("Error: " + exc.Message, _cat);
			}
		}

		/// <summary>
		/// Runs when the master's save button is pressed.
		/// </summary>
		public void SaveData(object sender, System.EventArgs e)
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("Changing page options access.", _cat);
				//pull old values and update them
				using (AdaCallContext context = AdaCallContext.Enter(false))
				{

					if (vm.settings != null)
					{
						// A copy of the current settings, with only the display flag replaced by
						// the "all users" choice.
						CSOther newValue = new CSOther(vm.settings.Other);
						newValue.DisplayOCNode = optAllUsers.Checked;
						using (AuditWrapper audit = new AuditWrapper(Context, ViewState))
						{
							BradaTro.CS.CSOther oldValue = vm.settings.Other;
							//modify the object
							vm.settings.Other = newValue;
							// The new object is assigned before the audit call, which receives
							// both the new and the previous value.
							audit.LogConfigurationAction(newValue, oldValue, CSType.Other);
						}
						System.Diagnostics.Trace.WriteLine("Page options changed to allow admins only: " + optAdminOnly.Checked.ToString(), _cat);
						vm.DisplaySaveSuccess();
					}
				}
			}
			catch (Exception exc)
			{
				// Failures are shown through the master's error display, then traced.
				vm.DisplayException(exc);
				System.Diagnostics.Trace.WriteLine("Error: " + exc.Message, _cat);
			}
		}

	}
}
