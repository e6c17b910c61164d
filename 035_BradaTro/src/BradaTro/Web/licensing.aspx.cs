/*
 * Displays the stored license key, verifies it and saves it. On every load, VerifyUserKey passes
 * the key in the text box through CheckLicense, which reads the license library's status into out
 * values. It then shows the matching panels, localized status text and buy or extend buttons, and
 * stores per-request state in fields: validity, evaluation state, days, and values read by
 * GetRegistryData. BuyNow and ExtendEvaluation read those fields when they run later in the same
 * request to build popup scripts and optional call-home requests. SaveData is attached to the
 * master's SavePressed event; it verifies the key again and, when valid, replaces the licensing
 * settings and writes an audit entry.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using LANDETRO.Common.Web.Localization;
using BradaTro;
using BradaTro.CS;
using BradaTro.Ada.Security;
using BradaTro.Licensing;
using System.Globalization;

namespace BradaTro.Web
{
	public class Licensing : System.Web.UI.Page
	{
        /// <summary>
        /// Trace category used by every Trace.WriteLine on this page.
        /// </summary>
        const string _cat = "licensing";
        /// <summary>
        /// Product code passed to both CallHome.Send calls.
        /// </summary>
        const string PRODUCTCODE = "MAR6";

        protected Image imgTop;
        protected Label txtTitle;
        protected StringsProvider StringsProvider1;
        protected Label txtDescription;
        protected StringsProvider StringsProvider2;
        protected Label lblLicenseKey;
        protected TextBox txtLicenseKey;
        protected Label txtLicenseKeyWarning;
        protected Button butVerify;
        protected PlaceHolder plhInfo;
        protected PlaceHolder plhEvaluation;
        protected Label txtEvaluationText;
        protected PlaceHolder plhLicensed;
        protected Label lblLicenseStatus;
        protected Label txtStatus;
        protected Label Label1;
        protected Label txtAddStatus;
        protected Label lblLicensedUsers;
        protected Label txtLicensedUsers;
        protected Label lblMailEnabledUsers;
        protected Label txtRunningUsers;
        protected Label lblStatistics;
        protected Label txtRunningDays;
        protected ImageButton imgEval;
        protected ImageButton imgBuy;
        protected StringsProvider StringsProvider3;

        /// <summary>
        /// Set in OnInit from the master page; it is null when the master is not a
        /// ConfigurationViewMaster.
        /// </summary>
        private ConfigurationViewMaster vm;

        /// <summary>
        /// VerifyUserKey replaces the "&lt;*message*&gt;" token with localized text.
        /// </summary>
        private string warningLabelText = "<span class=\"WarningLabel\"><img src=\"img/exclamation.gif\">&nbsp;<*message*></span>";
        /// <summary>
        /// URL, installId and pfBase are filled by GetRegistryData only after CheckLicense
        /// succeeds; otherwise the popup scripts get their defaults.
        /// </summary>
        private string URL = string.Empty;
        private string installId = string.Empty;

        /// <summary>
        /// Set true at the end of VerifyUserKey only when CheckLicense succeeds; SaveData saves
        /// only when it is true.
        /// </summary>
        private bool isValidKey;
        /// <summary>
        /// The running days for an evaluation key, and -1 for a full key; it is sent with call-home
        /// requests.
        /// </summary>
        private int evalDays;
        /// <summary>
        /// Holds an EvalState value cast to int, so it can be passed to CallHome.Send.
        /// </summary>
        private int isEval;
        private int pfBase;
        private bool advancedRequests;
        private bool statusNotifications;
        /// <summary>
        /// False by default; SaveData sets it true before re-verifying, so GetRegistryData receives
        /// true only while saving.
        /// </summary>
        private bool callHome;

        /// <summary>
        /// Placeholders: {0} URL, {1} installId, {2} two-letter UI language, {3} first part of the
        /// product version, {4} pfBase.
        /// </summary>
        private const String ExtEvalScript = @"
                <script language=JavaScript>
                    var win = window.open('{0}?page=exteval&iid={1}&pid=MAR&lid={2}&vid={3}&pfb={4}&src=1','open_window','menubar, toolbar, location, directories, status, scrollbars, resizable, dependent, width=640, height=480, left=0, top=0');
				</script>";

        /// <summary>
        /// Same as the evaluation script, except that {4} is the URL-encoded key and {5} is pfBase.
        /// </summary>
        private const String BuyNowScript = @"
                <script language=JavaScript>
                    var win = window.open('{0}?page=shop&iid={1}&pid=MAR&lid={2}&vid={3}&key={4}&pfb={5}','open_window','menubar, toolbar, location, directories, status, scrollbars, resizable, dependent, width=640, height=480, left=0, top=0');
				</script>";

        /// <summary>
        /// When the master is not a ConfigurationViewMaster, it traces and returns without setting
        /// button images or wiring SavePressed. Any exception during setup is only traced.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            try
            {
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider2)).EndInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider3)).BeginInit();
                ((System.ComponentModel.ISupportInitialize)(this.StringsProvider3)).EndInit();

                vm = this.Master as ConfigurationViewMaster;

                if (vm == null)
                {
                    System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat);
                    return;
                }

                // The language defaults to "en" and is replaced by a non-blank "Language" profile
                // value. For example, "de" picks Img/buynow_de.png and Img/extendeval_de.png.
                string lang = "en";
                object lObj = this.Context.Profile.GetPropertyValue("Language");
                if (lObj != null)
                {
                    lang = lObj.ToString();
                    if (lang.Trim() == "")
                        lang = "en";
                }
                System.Diagnostics.Trace.WriteLine("INFO: Language defined: " + lang, _cat);

                this.imgBuy.ImageUrl = string.Format("Img/buynow_{0}.png", lang);
                this.imgEval.ImageUrl = String.Format("Img/extendeval_{0}.png", lang);
                vm.SavePressed += new SaveButtonPressedEventHandler(SaveData);
                base.OnInit(e);
            }
            catch (System.Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + se.Message, _cat);
            }
        }

        /// <summary>
        /// Checks the license
        /// </summary>
        /// <param name="lic">License key</param>
        /// <param name="isEvaluation">Is evaluation license: true / false</param>
        /// <param name="isExpired">Is evaluation license expired: true / false</param>
        /// <param name="isAboveLimit">Exceeded licensed number of users: true / false</param>
        /// <param name="licensedUsers">Number of licensed users</param>
        /// <param name="runningUsers">Number of running users</param>
        /// <param name="runningDays">Running Days</param>
        /// <param name="remainingDays">Evaluation remaining days</param>
        /// <param name="isNFR">Is NFR license: true / false</param>
        /// <param name="evaluationPeriod">Evaluation period in days</param>
        /// <param name="graceDaysLeft">Remaining grace period days if license exceeded, 0 otherwise</param>
        /// <returns>True for success</returns>
        private bool CheckLicense(string lic, out bool isEvaluation, out bool isExpired, out bool isAboveLimit,
            out int licensedUsers, out int runningUsers, out int runningDays, out int remainingDays, out bool isNFR, out int evaluationPeriod, out int graceDaysLeft)
        {
            // Every out value is preset, so the early failure returns leave zeros and false.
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
            try
            {
                RCInformation rc = new RCInformation();
                using (RCInformation rc2 = rc.CreateCustomInstance(lic))
                {
                    int wStatisticsNumber = 0;
                    int wNotificationId = 0;
                    // SetParams is given zero values before any property is read from the key
                    // instance.
                    rc2.SetParams(wStatisticsNumber, ref wNotificationId);

                    if (!rc2.IsLicKeyValid)
                    {
                        // An invalid key costs a three-second pause before false is returned, with
                        // all outputs left at their defaults.
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3.0));
                        return false;
                    }

                    
                    licensedUsers = rc2.LicensedUsers;
                    isNFR = rc2.IsNFR;
                    evaluationPeriod = rc2.EvaluationPeriod;

                    // Evaluation keys report expiry and remaining days. Full keys report whether
                    // the user limit is exceeded, with grace days left, and are marked expired
                    // once the grace period has expired.
                    if (rc2.IsEvaluation)
                    {
                        isEvaluation = true;
                        isExpired = rc2.IsEvalExpired;
                        rc2.EvalExpiredNotification(out remainingDays);
                    }
                    else
                    {
                        isEvaluation = false;
                        isAboveLimit = rc2.AboveUserLimitGPNotification(out graceDaysLeft);
                        if (rc2.IsGracePeriodExpired)
                            isExpired = true;
                    }

                    licensedUsers = rc2.LicensedUsers;
                    runningDays = rc2.LastCountedTime;
                    runningUsers = rc2.LastCountedUsers;

                    return true;
                }
            }
            catch (Exception ex)
            {
                // To the caller, an exception looks the same as an invalid key; it is also shown
                // through the master page.
                System.Diagnostics.Trace.WriteLine("Error: Licensing error - " + ex.Message, _cat);
                vm.DisplayException(ex);
                return false;
            }
        }

        protected void VerifyUserKey(object sender, EventArgs e)
        {
            // A blank key becomes the literal "evaluation", which is then verified and may be
            // saved.
            if (txtLicenseKey.Text.Trim().Length == 0)
            {
                txtLicenseKey.Text = "evaluation";
            }

            using (AdaCallContext context = AdaCallContext.Enter(false))
            {
                // Called with a null sender from Page_Load and SaveData, so the unsaved-items
                // notice appears only for a real change event with a different key.
                if (!txtLicenseKey.Text.Trim().Equals(vm.settings.Licensing.Key, StringComparison.InvariantCultureIgnoreCase) && sender != null) // if text changed and sender is not null
                {
                    // display this warning to say that user must save the changes
                    vm.DisplayUnsavedItems();
                }

                // All three panels are hidden first; only the branch taken below shows the ones it
                // needs.
                plhEvaluation.Visible = false;
                plhInfo.Visible = false;
                plhLicensed.Visible = false;

                bool isEval;
                bool isExpired;
                bool isAboveLimit;
                int licensedUsers;
                int runningUsers;
                int runningDays;
                int remainingDays;
                bool isNFR;
                int evaluationPeriod;
                int graceDaysLeft;

                bool ok = CheckLicense(txtLicenseKey.Text.Trim(), out isEval, out isExpired, out isAboveLimit, out licensedUsers, out runningUsers, out runningDays, out remainingDays, out isNFR, out evaluationPeriod, out graceDaysLeft);

                // On failure it shows the localized warning, marks the key invalid and returns
                // before GetRegistryData, so the registry fields stay unset.
                if (!ok)
                {
                    string s = StringsProvider1.GetString(this, "InvalidLicKeyWarning");
                    txtLicenseKeyWarning.Text = this.warningLabelText.Replace("<*message*>", s);
                    isValidKey = false;
                    this.isEval = (int)EvalState.KeyInvalid;                    // invalid
                    return;
                }
                else
                {
                    EcomHelper ecomHelper = new EcomHelper();
                    // Reads the shop URL, install id, pfBase and the two feature flags into fields
                    // used by BuyNow, ExtendEvaluation and SaveData.
                    ecomHelper.GetRegistryData(this.callHome, out this.URL, out this.installId, out this.pfBase,out this.advancedRequests, out this.statusNotifications);                        
                        
                    if (isEval)
                    {
                        // valid eval key
                        plhInfo.Visible = true;
                        // Without status notifications, only the evaluation panel is shown, with
                        // remaining days and running users, and both buttons are hidden. With
                        // them, the licensed panel shows dated status lines.
                        plhEvaluation.Visible = !this.statusNotifications;
                        plhLicensed.Visible = this.statusNotifications;
                        if (!this.statusNotifications)
                        {
                            string s1 = StringsProvider1.GetString(this, "FORMATEvalModeWarning");
                            txtEvaluationText.Text = string.Format(s1, remainingDays, runningUsers);
                            this.imgEval.Visible = false;
                            this.imgBuy.Visible = false;
                        }
                        else
                        {
                            // The expiry date is today minus runningDays plus evaluationPeriod.
                            // Example: 35 running days and a 30-day period give a date five days
                            // ago. For 1 to 4 remaining days a different message is used; for
                            // example, 3 gives today plus 3.
                            if (remainingDays == 0)
                                this.txtStatus.Text = "<font color=#ff0000>" + string.Format(StringsProvider1.GetString(this, "FORMATEvalExpiredWarning"), System.DateTime.Now.AddDays(-runningDays).AddDays(evaluationPeriod).ToShortDateString()) + "</font>";
                            else
                                if (remainingDays > 0 && remainingDays < 5)
                                    this.txtStatus.Text = "<font color=#ff0000>" + string.Format(StringsProvider1.GetString(this, "FORMATEvalWillExpireWarning"), remainingDays, System.DateTime.Today.AddDays(remainingDays).ToShortDateString()) + "</font>";
                                else
                                    this.txtStatus.Text = "<font color=#ff0000>" + string.Format(StringsProvider1.GetString(this, "FORMATEvalModeWillExpireWarning"), remainingDays, System.DateTime.Today.AddDays(remainingDays).ToShortDateString()) + "</font>";

                            // The literal "evaluation" key offers both Extend and Buy. Any other
                            // evaluation key offers only Buy, or a reseller note when isNFR is
                            // true.
                            if (txtLicenseKey.Text.Equals("evaluation", StringComparison.InvariantCultureIgnoreCase))
                            {
                                this.txtAddStatus.Text = StringsProvider1.GetString(this, "ClickBuyNow30Warning");
                                this.imgEval.Visible = true;
                                this.imgBuy.Visible = true;
                            }
                            else
                            {
                                if (!isNFR)
                                {
                                    this.txtAddStatus.Text = StringsProvider1.GetString(this, "ClickBuyNow");
                                    this.imgBuy.Visible = true;
                                }
                                else
                                {
                                    this.txtAddStatus.Text = StringsProvider1.GetString(this, "ContactReseller");
                                    this.imgBuy.Visible = false;
                                }
                                this.imgEval.Visible = false;
                            }
                        }
                        this.evalDays = runningDays;
                        this.isEval = (int)EvalState.KeyEval;                    // eval
                    }
                    else
                    {
                        plhInfo.Visible = true;
                        plhLicensed.Visible = true;
                        // -1 marks a full key in evalDays for later call-home requests.
                        this.evalDays = -1;
                        if (!isAboveLimit)
                        {
                            this.txtStatus.Text = StringsProvider1.GetString(this, "ValidLicKey");
                            this.isEval = (int)EvalState.KeyValid;                                   // valid
                            this.imgBuy.Visible = false;
                            this.txtAddStatus.Text = string.Empty;
                        }
                        else
                        {
                            // Example: 7 grace days left shows a date seven days from today; an
                            // expired grace period shows a fixed message.
                            if (!isExpired)
                                this.txtStatus.Text = "<font color=#ff0000>" + string.Format(StringsProvider1.GetString(this, "FORMATGracePeriodWarning"), graceDaysLeft, System.DateTime.Now.AddDays(graceDaysLeft).ToShortDateString()) + "</font>";
                            else
                                this.txtStatus.Text = "<font color=#ff0000>" + StringsProvider1.GetString(this, "GracePeriodOverWarning") + "</font>";
                            if (this.statusNotifications)
                            {
                                if (!isNFR)
                                {
                                    this.txtAddStatus.Text = StringsProvider1.GetString(this, "ClickBuyNow");
                                    this.imgBuy.Visible = true;
                                }
                                else
                                {
                                    this.txtAddStatus.Text = StringsProvider1.GetString(this, "ContactReseller");
                                    this.imgBuy.Visible = false;
                                }
                            }
                            else
                            {
                                this.imgBuy.Visible = false;
                            }
                        }

                        // Exceeding the limit or an expired grace period changes the state sent to
                        // call home to KeyInvalid, even though isValidKey still becomes true.
                        if (isAboveLimit || isExpired)
                            this.isEval = (int)EvalState.KeyInvalid;                                   // invalid
                        this.imgEval.Visible = false;
                    }
                    // A licensed count of 0xFFFF is shown with the localized UnlimitedUsers text;
                    // any other value is shown as a number.
                    this.txtLicensedUsers.Text = licensedUsers == 0xFFFF ? StringsProvider1.GetString(this, "UnlimitedUsers") : licensedUsers.ToString();   // unlimited users
                    this.txtRunningUsers.Text = runningUsers.ToString();
                    String format = StringsProvider1.GetString(this, "RunningDaysFormat");
                    this.txtRunningDays.Text = String.Format(format, runningDays);
                }
            }
            
            isValidKey = true;
        }

        protected void ExtendEvaluation(object sender, EventArgs e)
        {
            string pv = string.Empty;

            if (vm != null)
            {
                // Takes the part before the first dot, so "6.2.1" gives "6". Without the master
                // page this value stays empty.
                pv = vm.settings.Other.ProductVersion.Split('.')[0];
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat);
            }

            string script = string.Format(ExtEvalScript, this.URL, this.installId,
                CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, pv, this.pfBase);

            // The script block is emitted on this response, so the popup opens when the page
            // reloads in the browser.
            ClientScript.RegisterClientScriptBlock(typeof(string), "ExtEvalWindow", script);
        }

        protected void BuyNow(object sender, EventArgs e)
        {
            string pv = string.Empty;
            string pb = string.Empty;
          
            if (vm != null)
            {
                pv = vm.settings.Other.ProductVersion.Split('.')[0];
                pb = vm.settings.Other.ProductBuild;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Error: VM is missing. Init", _cat);
            }
            // After UrlEncode, apostrophes are also encoded as %27, because the key sits inside a
            // single-quoted JavaScript string.
            string keyParam = HttpUtility.UrlEncode(this.txtLicenseKey.Text.Trim()).Replace("'", "%27");
            string script = string.Format(BuyNowScript, this.URL, this.installId,
               CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, pv, keyParam, this.pfBase);

            ClientScript.RegisterClientScriptBlock(typeof(string), "BuyNowWindow", script);


            // The call home runs after the popup script is registered and its exceptions are only
            // traced, so a failure does not stop the popup.
            if (this.advancedRequests)
            {
                using (AdaCallContext context = AdaCallContext.Enter(false))
                {
                    string localUrl = string.Empty;
                    EcomHelper ecomHelper = new EcomHelper();
                    // This overload returns a separate local URL, used only for this request.
                    ecomHelper.GetRegistryData(out localUrl);

                    try
                    {
                        int res = LANDETRO.Common.CallHome.Send(localUrl, PRODUCTCODE, this.txtLicenseKey.Text, this.isEval,
                               "1033", LANDETRO.Common.CallHome.CallHomeType.BuyNow, pb, this.installId, this.evalDays);

                        System.Diagnostics.Trace.WriteLine("Buy Now Call home returned code: " + res, _cat);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Buy Now Call home failed: " + ex.Message, _cat);
                    }
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Call home is disabled", _cat);
            }
        }

        public void SaveData(object sender, EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Save", _cat);

            try
            {
                // Set before VerifyUserKey so that its GetRegistryData call receives true during a
                // save.
                this.callHome = true;

                using (AdaCallContext context = AdaCallContext.Enter(false))
                {
                    VerifyUserKey(null, null);

                        if (isValidKey)
                        {
                            int res;
                            // Works on a copy built from the current licensing settings; the
                            // stored settings are replaced only after the changes below.
                            CSLicensing li = new CSLicensing(vm.settings.Licensing);

                            li.Key = txtLicenseKey.Text.Trim();

                            // The key comparison ignores case, so changing only letter case does
                            // not count as a key change.
                            if (!li.Key.Equals(vm.settings.Licensing.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                System.Diagnostics.Trace.WriteLine("Save: Key was changed, reset notifications", _cat);
                                // Both notification timestamps go back to DateTime(0), which is
                                // DateTime.MinValue.
                                li.EvalSent = new DateTime(0);
                                li.EvalExpiredSent = new DateTime(0);

                                if (this.advancedRequests)
                                {
                                    try
                                    {
                                        // Sends the new key along with the previously stored key
                                        // and the state set by VerifyUserKey. Failures are only
                                        // traced, so the save continues.
                                        res = LANDETRO.Common.CallHome.Send(this.URL, PRODUCTCODE, txtLicenseKey.Text, this.isEval,
                                               "1033", LANDETRO.Common.CallHome.CallHomeType.LicenseKeyChange,
                                               vm.settings.Licensing.Key, this.installId, this.evalDays);

                                        System.Diagnostics.Trace.WriteLine("License Key Change Call home returned code: " + res, _cat);
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Diagnostics.Trace.WriteLine("License Key ChangeCall home failed: " + ex.Message, _cat);
                                    }
                                }
                                else
                                {
                                    System.Diagnostics.Trace.WriteLine("Call home is disabled", _cat);
                                }

                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("Save: Key was not changed", _cat);
                            }

                            using (AuditWrapper wrapper = new AuditWrapper(Context, ViewState))
                            {
                                CSLicensing origCSLicensing = vm.settings.Licensing;
                                vm.settings.Licensing = li;     //To make sure that CSLicensing is saved in the first place.
                                wrapper.LogConfigurationAction(li, origCSLicensing, CSType.Licensing);
                            }
                            vm.DisplaySaveSuccess();
                        }
                        else
                        {
                            // An invalid key is not saved; the master shows the localized warning
                            // instead.
                            vm.DisplayWarningMessage(StringsProvider1.GetString(this, "CannotSaveWarning"));
                        }
                }
            }
            catch (Exception ex)
            {
                vm.DisplayException(ex);
            }
        }

		protected void Page_Load(object sender, EventArgs e)
		{
            System.Diagnostics.Trace.WriteLine("Load", _cat);

            // Typing, pasting or changing the key runs the master's unsaved-items script in the
            // browser.
            txtLicenseKey.Attributes["onchange"] = vm.GetDisplayUnsavedItemsScript();
            txtLicenseKey.Attributes["onkeypress"] = vm.GetDisplayUnsavedItemsScript();
            txtLicenseKey.Attributes["onpaste"] = vm.GetDisplayUnsavedItemsScript();


			if (!this.Page.IsPostBack)
			{
                // Only the first request loads the stored key; on postbacks the text box keeps the
                // posted value.
                txtLicenseKey.Text = vm.settings.Licensing.Key;
			}
            // Runs on every request, so the fields read by the later postback handlers are filled
            // before they run.
            VerifyUserKey(null, null);
		}
	}
}
