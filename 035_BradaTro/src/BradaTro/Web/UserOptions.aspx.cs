using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using LANDETRO.Common.Web.Localization;
using BradaTro.Web;

namespace BradaTro.Web
{
	/// <summary>
	/// Code behind class that manages choice of results per page and default language  
	/// </summary>
	public class UserOptions : Page
	{
		private const string _cat = "options";

		protected Image imgTop;
		protected Label txtTitle;
		protected StringsProvider StringsProvider1;
		protected Label txtDescription;
		protected StringsProvider StringsProvider2;
		protected Label txtLanguageLabel;
		protected Label txtLanguageDesc;
		protected HtmlSelect comboLanguages;
		protected Label txtSearchLabel;
		protected Label txtSearchDesc;
		protected HtmlSelect comboResultsPP;
		protected StringsProvider StringsProvider3;

		/// <summary>
		/// Initialization override to enable localization
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected override void OnInit(EventArgs e)
		{
			((ISupportInitialize)StringsProvider1).BeginInit();
			((ISupportInitialize)StringsProvider1).EndInit();
			((ISupportInitialize)StringsProvider2).BeginInit();
			((ISupportInitialize)StringsProvider2).EndInit();
			((ISupportInitialize)StringsProvider3).BeginInit();
			((ISupportInitialize)StringsProvider3).EndInit();

			base.OnInit(e);
			// The page depends on the master page for save events and messages; without it,
			// handlers are not wired and later members that use vm will throw.
			vm = Master as ConfigurationViewMaster;
			if (vm == null)
			{
                System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat);
				return;
			}
			vm.SavePressed += SaveData;
		}
		private ConfigurationViewMaster vm;

		public string GetDisplayUnsavedMessage { get { return vm.GetDisplayUnsavedItemsScript(); } }
		public string GetDisplayUnsavedMessageWithExtraNote
		{
			get
			{
				// Administrators get an extra note in the unsaved-items script, taken from the
				// "LanguageNotAvailForAdmin" string.
				if (AdaHelper.IsAdministrator) 
					return vm.GetDisplayUnsavedItemsScript(StringsProvider1.GetString(this, "LanguageNotAvailForAdmin"));
				return vm.GetDisplayUnsavedItemsScript();
			}
		}

		/// <summary>
		/// Page load, set fields on first open
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		protected void Page_Load(object sender, EventArgs e)
		{
            System.Diagnostics.Trace.WriteLine("Loading options page", _cat);

            // add an onchange in comboResultsPP - with the undo checker script
            comboResultsPP.Attributes["onchange"] = vm.GetDisplayUnsavedItemsScript();

			// only Refresh if we are loading the first time
				if (!Page.IsPostBack && !Page.ClientQueryString.StartsWith("rcbID", StringComparison.InvariantCultureIgnoreCase))
				{
					// Skipped on postbacks and on requests whose query string starts with "rcbID",
					// so user edits are not overwritten by profile values.
					Refresh();

					// finally register original state for later change checks before data is saved
					if (ViewState["comboResultsPP"] == null)
					{ 
						ViewState["comboResultsPP"] = comboResultsPP.SelectedIndex; 
						ViewState["comboLanguages"] = comboLanguages.SelectedIndex; 
					}
				}

				// Runs on every request, postbacks included, so the unsaved-changes warning is
				// re-shown after a postback that left either combo different from the state
				// recorded on first load.
				var rppSelected = comboResultsPP.SelectedIndex;
				// Both ViewState entries are stored together on first load; when that load was
				// skipped by the rcbID check they are null and the comparison is skipped.
				if (ViewState["comboResultsPP"] != null && ViewState["comboLanguages"] != null &&
					((rppSelected != (int)ViewState["comboResultsPP"]) || (comboLanguages.SelectedIndex != (int)ViewState["comboLanguages"])))
				{
					ClientScript.RegisterStartupScript(typeof(string), "GetDisplayUnsavedItemsScript", "<script>" + vm.GetDisplayUnsavedItemsScript() + "</script>");
				}

		}

		/// <summary>
		/// Populates fields with data from Profile in ResultsPP combobox and from the installed languages in Language combobox
		/// </summary>
		protected void Refresh()
		{
			using(var ac = BradaTro.Ada.Security.AdaCallContext.Enter(false))
			{
            System.Diagnostics.Trace.WriteLine("Refresh", _cat);
				// Startup profiles for Account Manager are not seen as initialised, hence this check
				if (Context.Profile.GetPropertyValue("ResultsPP") != null)
                {
                    comboResultsPP.Value = Context.Profile.GetPropertyValue("ResultsPP").ToString();
                }

				var helper = new CultureHelper(Context);
				var languages = helper.GetInstalledLanguages();				
				comboLanguages.Items.Clear();
				int currentLanguageCode = -1;

				for (int i = 0; i < languages.Items.Count; i++)
				{
					string LanguageString = languages.Items[i].Name;
					var currentLanguageInfo = new System.Globalization.CultureInfo(LanguageString);
					comboLanguages.Items.Add(new ListItem(currentLanguageInfo.TextInfo.ToTitleCase(currentLanguageInfo.NativeName), currentLanguageInfo.Name));
					
					// Selects the entry matching the current UI culture, e.g. "de-DE" matches
					// "de-DE" but not "de".
					if (currentLanguageInfo.Name.Equals(System.Threading.Thread.CurrentThread.CurrentUICulture.Name, StringComparison.InvariantCultureIgnoreCase))
						currentLanguageCode = i;
				}
				// fall back to the parent language when the exact sub language is not installed
				if (currentLanguageCode == -1 && System.Threading.Thread.CurrentThread.CurrentUICulture.Parent != null)
				{
					for (int i = 0; i < languages.Items.Count; i++)
					{
						string LanguageString = languages.Items[i].Name;
						if (LanguageString.Equals(System.Threading.Thread.CurrentThread.CurrentUICulture.Parent.Name, StringComparison.InvariantCultureIgnoreCase))
							currentLanguageCode = i;
					}
				}
				// Set the default language to the same one we are displaying the webpage in
				if (currentLanguageCode != -1)
					comboLanguages.SelectedIndex = currentLanguageCode;
			}
		}

		/// <summary>
		/// Event handler to save Profile preferences (ResultsPP and Language)
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		public void SaveData(object sender, EventArgs e)
		{
			using(var ac = BradaTro.Ada.Security.AdaCallContext.Enter(false))
			{
				try
				{
					// If Results per page has been modified, reset session and application caches
					if (Context.Profile.GetPropertyValue("ResultsPP") != null && Context.Profile.GetPropertyValue("ResultsPP").ToString() != comboResultsPP.Value)
					{
                    System.Diagnostics.Trace.WriteLine("ResultsPP changed. Reset browsing caches", _cat);
						var ch = new CacheHelper(Context, "");
						ch.DatabaseReset();
					}
					// Save new settings
					Context.Profile.SetPropertyValue("ResultsPP", int.Parse(comboResultsPP.Value));

					// Sets new language to override, therefore requiring a reload
					if (!comboLanguages.Value.Equals(System.Threading.Thread.CurrentThread.CurrentUICulture.Name, StringComparison.InvariantCultureIgnoreCase))
					{
                    System.Diagnostics.Trace.WriteLine("Language changed to: " + comboLanguages.Value, _cat);
						// Reload page
						const string jsReload = "window.parent.RefreshAndOpenDirect('useroptions.aspx');";

						// The language is written to the profile before the reload script is
						// registered so the reloaded console picks it up.
						Context.Profile.SetPropertyValue("Language", comboLanguages.Value);

						// The format string has no placeholders, so the language value does not
						// appear in the script.
						string sc = string.Format(jsReload, comboLanguages.Value);
						Page.ClientScript.RegisterStartupScript(typeof(string), "refresh", sc, true);
					}

                System.Diagnostics.Trace.WriteLine("Saved", _cat);
					vm.DisplaySaveSuccess();
				}
				catch (Exception ex)
				{
						System.Diagnostics.Trace.WriteLine("Error: Saving page - " + ex.Message, _cat);
						vm.DisplayException(ex);
				}
			}
		}
	}
}
