/*
 * Renders a licensing notice page that shows evaluation, expiry or over-limit grace-period
 * messages, with optional "extend evaluation" and "buy now" buttons. Page_Load first builds the
 * two image buttons, then calls CheckLicense, which reads the license once per request and caches
 * the result in the page's fields. Page_Load then picks one SetPageFor* method from those fields,
 * and each of those passes one fixed set of flags to setUpPage, which toggles the placeholders and
 * adds the buttons. The public string properties give the markup localized text from
 * StringsProvider1, some of it filled with license numbers. The button click handlers register a
 * script that opens a vendor window, and BuyNow can also report the purchase click through
 * CallHome. Defining TRACE keeps the many Trace.WriteLine calls compiled in, because those calls
 * are conditional on that symbol.
 */
#define TRACE

using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Diagnostics;


using BradaTro.Licensing;
using LANDETRO.Common;

namespace BradaTro.Web
{
    /// <summary>
    /// Page fields are per request, so each request starts with empty strings, zero counters and
    /// false flags until CheckLicense fills them.
    /// </summary>
    public class nagware : System.Web.UI.Page
    {
        /// <summary>
        /// Passed as the category argument to the Trace.WriteLine calls in this class, so its
        /// messages can be filtered together.
        /// </summary>
        private const string _cat = "nagware";

        #region Variable declaration
        #region Controls
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        /// <summary>
        /// Each placeholder holds the markup for one license scenario, and setUpPage switches
        /// exactly one of them on for a given case; NFR variants are the separate panels used when
        /// the key reports IsNFR.
        /// </summary>
        protected PlaceHolder plhEvalPer;
        protected PlaceHolder plhEvalPerNFR;
        protected PlaceHolder plh5EvalPer;
        protected PlaceHolder plh5EvalPerNFR;
        protected PlaceHolder plhNonAdmin;
        protected PlaceHolder plhExpired;
        protected PlaceHolder plhExpiredNFR;
        protected PlaceHolder plhGracePPer;
        protected PlaceHolder plhGracePerNFR;
        protected PlaceHolder plhExpiredGP;
        protected PlaceHolder plhExpiredGPNFR;
        /// <summary>
        /// Shown whenever setUpPage is asked for either button; the buttons themselves go into
        /// plhButtonSpacer.
        /// </summary>
        protected PlaceHolder plhButtons;
        /// <summary>
        /// Filled at runtime with imgEval, labelSpace and imgBuy in an order that depends on
        /// reading direction; cleared first by setUpPage.
        /// </summary>
        protected PlaceHolder plhButtonSpacer;
        /// <summary>
        /// Source of every localized string on the page, looked up by resource name with this page
        /// as context; initialised in OnInit.
        /// </summary>
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
        #endregion

        #region Strings (strX)

        /// <summary>
        /// Doubles as the "license already read" flag: CheckLicense skips its lookup when this
        /// holds non-blank text, so a blank key from the licensing service is looked up again on
        /// each call.
        /// </summary>
        private string LicenseKey = "";
        /// <summary>
        /// Lazy caches for the localized properties below; an empty string means "not loaded yet",
        /// so a lookup that fails or returns empty is simply retried on the next read.
        /// </summary>
        private string strTitle = "";
        private string strThanks = "";
        private string strLickeynote = "";
        private string strButexplain = "";
        private string strContactreseller = "";
        private string strWhenmastops = "";
        private string strWhenmagpstops = "";
        private string strEvalexpiresshortly = "";
        private string strPlscontactsa = "";
        private string strMaExpiredExplain = "";
        private string strMaGPExpiredExplain = "";
        #endregion

        #region Booleans (isX)
        /// <summary>
        /// Returned by CheckLicense on its cached path; CheckLicense never assigns it, so it keeps
        /// its default value.
        /// </summary>
        bool IsValidLicKey;
        bool IsNFR;
        /// <summary>
        /// True only when the licensing object reports evaluation mode; a key literally named
        /// "evaluation" is checked separately against LicenseKey.
        /// </summary>
        bool IsEvaluation;
        /// <summary>
        /// For evaluation keys this mirrors the evaluation expiry; for licensed keys it becomes
        /// true only when the over-limit grace period has run out.
        /// </summary>
        bool IsExpired;
        /// <summary>
        /// Evaluated only for non-evaluation keys; it stays false for evaluation keys and for
        /// invalid keys.
        /// </summary>
        bool IsAbovelimit;
        #endregion

        #region Integers (iN)
        /// <summary>
        /// Licensed and counted values copied from the licensing object, used mainly for trace
        /// output and CallHome.
        /// </summary>
        int LicencedUsers;
        int RunningUsers;
        int RunnningDays;
        /// <summary>
        /// Days left in the evaluation, as reported by EvalExpiredNotification; Page_Load uses 5 as
        /// the threshold for the short-time warning.
        /// </summary>
        int RemainingDays;
        /// <summary>
        /// Computed as now plus the remaining evaluation days, so it is only meaningful for
        /// evaluation keys.
        /// </summary>
        DateTime ExpiryDate;
        /// <summary>
        /// Set only while over the user limit with the grace period still running; otherwise it
        /// keeps its default 0, which Page_Load treats as "grace period expired".
        /// </summary>
        int GracePeriodRemainingdays;
        /// <summary>
        /// Numeric license state sent to CallHome: 0 for a licensed key within its limit, 1 for
        /// evaluation or an expired grace period, and 2 for an invalid key; it is left unchanged
        /// while over the limit inside the grace period.
        /// </summary>
        int isEval;
        #endregion

        #region Buttons and misc.
        /// <summary>
        /// Created anew in SetButToolTipsAndImg on each request, with click handlers attached
        /// there, and placed on the page by setUpPage.
        /// </summary>
        ImageButton imgEval;
        ImageButton imgBuy;
        Label labelSpace;
        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// Gives the side opposite to the reading direction: "left" for right-to-left languages and
        /// "right" otherwise.
        /// </summary>
        public string align
        {
            get
            {
                if (IsRightToLeftLanguage()) { return "left"; }
                else { return "right"; }
            }
        }

        /// <summary>
        /// HTML direction value that matches IsRightToLeftLanguage.
        /// </summary>
        public string dir
        {
            get
            {
                if (IsRightToLeftLanguage()) { return "rtl"; }
                else { return "ltr"; }
            }
        }

        /// <summary>
        /// Loads the resource on first read; if the lookup throws, the error is traced and an empty
        /// string is returned, so the next read tries again.
        /// </summary>
        public string title
        {
            get
            {
                if (strTitle == "")
                {
                    try
                    {
                        strTitle = StringsProvider1.GetString(this, "title");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Could not get resource string title: " + ex.Message, _cat);
                    }
                }
                return strTitle;
            }
        }

        public string thanks
        {
            get
            {
                if (strThanks == "")
                {
                    try
                    {
                        strThanks = StringsProvider1.GetString(this, "thanks");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Could not get resource string thanks: " + ex.Message, _cat);
                    }
                }
                return strThanks;
            }
        }

        public string lickeynote
        {
            get
            {
                if (strLickeynote == "")
                {
                    try
                    {
                        strLickeynote = StringsProvider1.GetString(this, "lickeynote");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Could not get resource string lickeynote: " + ex.Message, _cat);
                    }
                }
                return strLickeynote;
            }
        }

        /// <summary>
        /// Not cached and not guarded: it calls CheckLicense (which uses its cached data after the
        /// first call) on every read, and a lookup exception propagates to the caller.
        /// </summary>
        public string butexplain
        {
            get
            {
                CheckLicense();
                // This uses the same rule as the SetPageFor* methods, which offer the
                // extend-evaluation button only for the literal "evaluation" key, so the
                // explanation stays in step with the buttons shown. ToLower followed by Equals
                // compares ordinally against the lowercase word.
                if (LicenseKey.Trim().ToLower().Equals("evaluation") && IsEvaluation)
                {
                    //it is an valid evaluation key
                    strButexplain = StringsProvider1.GetString(this, "butexplain");
                }
                else 
                {
                    // invalid evaluation key (cracked) OR it is a registered key -> we must suppress evaluation buttons
                    strButexplain = StringsProvider1.GetString(this, "buynowonly");
                }       
                return strButexplain;
            }
        }

        /// <summary>
        /// Same lazy-load pattern as title: the cache is filled once, and a failed lookup is traced
        /// and retried on the next read.
        /// </summary>
        public string contactreseller
        {
            get
            {
                if (strContactreseller == "")
                {
                    try
                    {
                        strContactreseller = StringsProvider1.GetString(this, "contactreseller");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Could not get resource string contactreseller: " + ex.Message, _cat);
                    }
                }
                return strContactreseller;
            }
        }

        public string whenmastops
        {
            get
            {
                if (strWhenmastops == "")
                {
                    try
                    {
                        strWhenmastops = StringsProvider1.GetString(this, "whenmastops");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Could not get resource string whenmastops: " + ex.Message, _cat);
                    }
                }
                return strWhenmastops;
            }
        }

        public string whenmagpstops
        {
            get
            {
                if (strWhenmagpstops == "")
                {
                    try
                    {
                        strWhenmagpstops = StringsProvider1.GetString(this, "whenmagpstops");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Could not get resource string whenmagpstops: " + ex.Message, _cat);
                    }
                }
                return strWhenmagpstops;
            }
        }

        /// <summary>
        /// Lazy-loaded like title and returned without formatting, so any placeholders in this
        /// resource are left as they are.
        /// </summary>
        public string evalexpiresshortly
        {
            get
            {
                if (strEvalexpiresshortly == "")
                {
                    try
                    {
                        strEvalexpiresshortly = StringsProvider1.GetString(this, "evalexpiresshortly");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Could not get resource string evalexpiresshortly: " + ex.Message, _cat);
                    }
                }
                return strEvalexpiresshortly;
            }
        }

        public string plscontactsa
        {
            get
            {
                if (strPlscontactsa == "")
                {
                    try
                    {
                        strPlscontactsa = StringsProvider1.GetString(this, "plscontactsa");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("Could not get resource string plscontactsa: " + ex.Message, _cat);
                    }
                }
                return strPlscontactsa;
            }
        }

        /// <summary>
        /// The resource is expected to contain a {0} slot, which is filled with the expiry date in
        /// the current culture's short date format. A lookup or format failure returns an empty
        /// string, and an empty resource is fetched again on every read.
        /// </summary>
        public string maexpiredexplain
        {
            get
            {
                try
                {
                    CheckLicense();
                    if (strMaExpiredExplain == "")
                    {
                        strMaExpiredExplain = StringsProvider1.GetString(this, "maexpiredexplain");
                    }
                    // For keys other than evaluation keys, ExpiryDate is never set, so the default
                    // DateTime value is what gets formatted here.
                    return string.Format(strMaExpiredExplain, ExpiryDate.ToString("d"));
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Could not get resource string maexpiredexplain: " + ex.Message, _cat);
                    return "";
                }
            }
        }

        /// <summary>
        /// Inserted as slot {0} of the "expires" and "gpexpires" resources, so that the text after
        /// the day count is spaced out in the HTML.
        /// </summary>
        const string _spacesBetweenDaysAndSemiColon = "&nbsp;&nbsp;&nbsp;";
        /// <summary>
        /// Fills slot {0} of its resource with GracePeriodRemainingdays; errors are traced and give
        /// an empty string, as in maexpiredexplain.
        /// </summary>
        public string magpexpiredexplain
        {
            get
            {
                try
                {
                    CheckLicense();
                    if (strMaGPExpiredExplain == "")
                    {
                        strMaGPExpiredExplain = StringsProvider1.GetString(this, "magpexpiredexplain");
                    }
                    return string.Format(strMaGPExpiredExplain, GracePeriodRemainingdays);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Could not get resource string magpexpiredexplain: " + ex.Message, _cat);
                    return "";
                }
            }
        }
        
        /// <summary>
        /// Returns an empty string when the license is expired. Otherwise an evaluation key uses
        /// "expires" with {0} spacing, {1} remaining days and {2} the expiry date in dd/MM/yyyy
        /// form. Any other key uses "gpexpires" with {0} spacing and {1} grace days, which means a
        /// licensed key within its limit gets that text with 0 days.
        /// </summary>
        public string expires
        {
            get
            {
                try
                {
                    CheckLicense();
                    if (!IsExpired)
                    {
                        if(IsEvaluation)
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: reading resource expires", _cat);
                            // Example: RemainingDays 18 with an expiry eighteen days from a date
                            // written as 03/04/2025 fills the slots with the spaces, "18" and
                            // "03/04/2025", in that order.
                            return string.Format(StringsProvider1.GetString(this, "expires"), _spacesBetweenDaysAndSemiColon, RemainingDays.ToString(), ExpiryDate.ToString("dd/MM/yyyy"));
                        } 
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: reading resource gpexpires", _cat);
                            return string.Format(StringsProvider1.GetString(this, "gpexpires"), _spacesBetweenDaysAndSemiColon, GracePeriodRemainingdays.ToString());
                        }
                    }
                    return "";
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Could not get resource string expires: " + ex.Message, _cat);
                    return "";
                }
            }
        }

        #endregion

        #region Page Events
        /// <summary>
        /// Basic OnInit. NOTE: code copied from generated code
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();

            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }

        /// <summary>
        /// Only passes rendering to the base page; it adds no output of its own.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        /// <summary>
        /// Method determines if language requires RTL support
        /// </summary>
        /// <returns>True or False depending on language rendering</returns>
        private bool IsRightToLeftLanguage()
        {
            // The language comes from the current user's profile property "Language". A missing or
            // blank value falls back to "en", and only "he" and "ar", in any letter case, count as
            // right-to-left. The profile is read again on each call, including each read of align
            // and dir and each setUpPage call.
            string lang = "en";
            object val = null;
            val = this.Context.Profile.GetPropertyValue("Language");
            if (val != null)
            {
                lang = val.ToString();
                if (lang.Trim() == "")
                {
                    lang = "en";
                }
            }

            if (lang.Equals("he", StringComparison.InvariantCultureIgnoreCase) ||
                lang.Equals("ar", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false; 
        }

        /// <summary>
        /// This function MUST contain all logic and set nothing but IDs for content to appear
        /// It is fixed for all languages.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The order matters. The buttons must exist before any SetPageFor* call, because
            // setUpPage adds them to the page. The panels are hidden before the license decides
            // which panel to show. Any exception is traced, and the page renders with whatever
            // visibility was set up to that point.
            try
            {
                // set-up tool tip and set images depending on language
                SetButToolTipsAndImg();

                
                // set everything to NOT visible for all cases
                plhEvalPer.Visible = false;
                // Only the evaluation panels and plhButtons are reset here; the grace-period
                // panels get their visibility only when a SetPageFor* method calls setUpPage.
                plhEvalPerNFR.Visible = false;
                plh5EvalPer.Visible = false;
                plh5EvalPerNFR.Visible = false;
                plhNonAdmin.Visible = false;
                plhExpired.Visible = false;
                plhExpiredNFR.Visible = false;
                plhButtons.Visible = false;

                // Check License Key using custom functions
                CheckLicense(); // global variables are set and these are used in the checks below
                
                // The administrator checks below run inside the same AdaCallContext scope that
                // CheckLicense uses around CSHelper.
                using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    // License is evaluation
                    if (IsEvaluation)
                    {
                        System.Diagnostics.Trace.WriteLine("INFO: Licence key is evaluation", _cat);

                        
                        // The nine evaluation tests split on three things: administrator or not,
                        // more than 5 days versus 5 or fewer, and expired versus not. They also
                        // check NFR for administrators only, so exactly one of them matches.
                        // Example: an administrator with RemainingDays 3, not expired, on an NFR
                        // key, matches only the 5-days-left NFR case.
                        if (AdaHelper.IsAdministrator && RemainingDays > 5 && !IsExpired && !IsNFR)
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: User IS Admin, Remaining Days: " + RemainingDays + ", NOT expired, NOT NFR: SetPageForEvalPeriod", _cat);
                            SetPageForEvalPeriod();
                        }

                        if (AdaHelper.IsAdministrator && RemainingDays > 5 && !IsExpired && IsNFR)
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: User IS Admin, Remaining Days: " + RemainingDays + ", NOT expired, IS NFR: SetPageForEvalPeriodNFR", _cat);
                            SetPageForEvalPeriodNFR();
                        }

                        // The non-administrator cases ignore NFR and all three end in the same
                        // non-admin panel with no buttons.
                        if (!AdaHelper.IsAdministrator && RemainingDays > 5 && !IsExpired)
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: User NOT Admin, Remaining Days: " + RemainingDays + ", NOT expired: SetPageForEvalPeriodNonAdmin", _cat);
                            SetPageForEvalPeriodNonAdmin();
                        }

                        if (AdaHelper.IsAdministrator && RemainingDays <= 5 && !IsExpired && !IsNFR)
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: User IS Admin, Remaining Days: " + RemainingDays + ", NOT expired, NOT NFR: SetPageForEvalPeriod5DaysLeft", _cat);
                            SetPageForEvalPeriod5DaysLeft();
                        }

                        if (AdaHelper.IsAdministrator && RemainingDays <= 5 && !IsExpired && IsNFR)
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: User IS Admin, Remaining Days: " + RemainingDays + ", NOT expired, IS NFR: SetPageForEvalPeriod5DaysLeftNFR", _cat);
                            SetPageForEvalPeriod5DaysLeftNFR();
                        }

                        if (!AdaHelper.IsAdministrator && RemainingDays <= 5 && !IsExpired)
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: User NOT Admin, Remaining Days: " + RemainingDays + ", NOT expired: SetPageForEvalPeriod5DaysLeftNonAdmin", _cat);
                            SetPageForEvalPeriod5DaysLeftNonAdmin();
                        }

                        // Once expired, the remaining-days count no longer matters; only the
                        // administrator and NFR flags pick the panel.
                        if (AdaHelper.IsAdministrator && IsExpired && !IsNFR)
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: User IS Admin, IS expired, NOT NFR: SetPageForExpired", _cat);
                            SetPageForExpired();
                        }

                        if (AdaHelper.IsAdministrator && IsExpired && IsNFR)
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: User IS Admin, IS expired, IS NFR: SetPageForExpiredNFR", _cat);
                            SetPageForExpiredNFR();
                        }

                        if (!AdaHelper.IsAdministrator && IsExpired)
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: User NOT Admin, IS expired: SetPageForExpiredNonAdmin", _cat);
                            SetPageForExpiredNonAdmin();
                        }
                       
                    }

                    // License is NOT evaluation
                    else
                    {
                        // A licensed key within its user limit, or a key CheckLicense could not
                        // validate (which leaves both IsEvaluation and IsAbovelimit false),
                        // reaches this branch without matching any case, so no SetPageFor* method
                        // runs and the buttons stay hidden.
                        System.Diagnostics.Trace.WriteLine("INFO: Licence key is NOT evaluation", _cat);

                        // Licence key is above limit (grace period recquired)
                        if (IsAbovelimit)
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: Mailboxes being archived above limit (In Grace Period)", _cat);
                            // Grace period is expired                    
                            if (GracePeriodRemainingdays == 0)
                            {
                                System.Diagnostics.Trace.WriteLine("INFO: Grace Period expired", _cat);

                                if (IsNFR) { System.Diagnostics.Trace.WriteLine("INFO: Is NFR: SetPageForExpiredGPNFR", _cat); SetPageForExpiredGPNFR(); }
                                else { System.Diagnostics.Trace.WriteLine("INFO: NOT NFR: SetPageForExpiredGP", _cat); SetPageForExpiredGP(); }
                            }
                            // Grace period is NOT expired
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("INFO: Grace Period NOT expired", _cat);

                                if (IsNFR) { System.Diagnostics.Trace.WriteLine("INFO: IS NFR: SetPageForGPPeriodNFR", _cat); SetPageForGPPeriodNFR(); }
                                else { System.Diagnostics.Trace.WriteLine("INFO: NOT NFR: SetPageForGPPeriod", _cat); SetPageForGPPeriod(); }
                            }
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Exceptions from SetButToolTipsAndImg, CheckLicense's callers or setUpPage end
                // here, so the page still renders, possibly with some panels at their markup
                // defaults.
                System.Diagnostics.Trace.WriteLine("ERROR: An error occured while loading page: " + ee.Message, _cat);
            }
        }

        /// <summary>
        /// Function sets both buttons tool tips and button images depending on Language
        /// </summary>
        private void SetButToolTipsAndImg()
        {
            // Reads the profile language with the same defaulting as IsRightToLeftLanguage, then
            // builds both buttons. It rethrows on failure, so Page_Load stops before it sets up
            // any panel.
            string lang = "en";
            string strTTip = "";
            object val = null;
            try
            {
                val = this.Context.Profile.GetPropertyValue("Language");
                if (val != null)
                {
                    lang = val.ToString();
                    if (lang.Trim() == "")
                    {
                        lang = "en";
                    }
                }
                System.Diagnostics.Trace.WriteLine("INFO: Language defined: " + lang, _cat);

                // Initialise ImageButton
                imgEval = new ImageButton();
                // The handlers are attached to the new buttons on every request, so a click on
                // either button reaches ExtendEvaluation or BuyNow when the page posts back.
                imgEval.Click += new ImageClickEventHandler(this.ExtendEvaluation);
                imgBuy = new ImageButton();
                imgBuy.Click += new ImageClickEventHandler(this.BuyNow);
                labelSpace = new Label();
                // Label text is written out as raw HTML, so these entities render as four
                // non-breaking spaces between the buttons.
                labelSpace.Text = "&nbsp;&nbsp;&nbsp;&nbsp;";

                strTTip = StringsProvider1.GetString(this, "buynowtooltip");
                imgBuy.AlternateText = strTTip;
                // The image file name carries the language code, so a profile language of "he"
                // gives Img/buynow_he.png, and every language needs its own image files.
                imgBuy.ImageUrl = string.Format("Img/buynow_{0}.png", lang);

                strTTip = StringsProvider1.GetString(this, "extevaltooltip");
                imgEval.AlternateText = strTTip;
                imgEval.ImageUrl = string.Format("Img/extendeval_{0}.png", lang);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("ERROR: An error occured while SetButToolTipsAndImg: " + ex.Message, _cat);
                throw ex;
            }
        }

        #endregion

        #region Other functions

        /// <summary>
        /// Function checks Maximum-Archiver license and sets up global variables depending on license
        /// </summary>
        /// <returns>True or false if licence is valid or not</returns>
        private bool CheckLicense()
        {
            // CheckLicense is called from Page_Load, several properties and BuyNow, and only the
            // first call per request does the real lookup; later calls see a non-blank LicenseKey
            // and return early. It returns false for an invalid key or any exception, and true
            // otherwise, including when the license is expired.
            try
            {
                if(!string.IsNullOrEmpty(LicenseKey.Trim()))
                {
                    System.Diagnostics.Trace.WriteLine("INFO: Function already called returning previously collected data", _cat);
                    return IsValidLicKey;
                }

                // The state is reset before the lookup, so a failure leaves the page as "not
                // evaluation, not expired, not over the limit" rather than with partial old
                // values.
                RemainingDays = 0;
                IsEvaluation = false;
                IsExpired = false;
                IsAbovelimit = false;
                LicencedUsers = 0;
                RunnningDays = 0;
                RunningUsers = 0;
                IsNFR = false;

                using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    CSHelper csh = new CSHelper(this.Context);
                    BradaTro.CS.CSLicensing csl = new BradaTro.CS.CSLicensing(csh.Licensing);

                    // The key is stored before it is validated, so even an invalid key fills the
                    // cache and later calls in the same request return at once.
                    LicenseKey = csl.Key;
                }

                // The custom instance built for this key answers all of the checks below and is
                // disposed when the block ends.
                RCInformation rci = new RCInformation();
                using (RCInformation rc = rci.CreateCustomInstance(LicenseKey))
                {
                    int locks = 0;
                    int updt = 0;
                    rc.SetParams(locks, ref updt);

                    // An invalid key sets code 2 and pauses the request for three seconds before
                    // returning false; thanks to the cached key, that pause happens at most once
                    // per request.
                    if (!rc.IsLicKeyValid)
                    {
                        isEval = 2; // Licence key bad
                        //if the licence key is invalid we wait three seconds
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(3));
                        return false;
                    }

                    // assigning values to variables
                    LicencedUsers = rc.LicensedUsers;
                    System.Diagnostics.Trace.WriteLine("INFO: Licensed users: " + LicencedUsers, _cat);

                    // The literal "evaluation" key is never NFR; for any other key the licensing
                    // object decides.
                    if (LicenseKey.Trim().ToLower().Equals("evaluation", StringComparison.InvariantCultureIgnoreCase))
                    {
                        System.Diagnostics.Trace.WriteLine("INFO: \"evaluation\" license key NFR is false", _cat);
                        IsNFR = false;
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("INFO: NOT \"evaluation\" license key NFR is true", _cat);
                        IsNFR = rc.IsNFR;
                    }
                    // The last counted time, in days, feeds the expiry date below and the CallHome
                    // report.
                    RunnningDays = rc.LastCountedTime;
                    RunningUsers = rc.LastCountedUsers;
                    System.Diagnostics.Trace.WriteLine("INFO: Runnning days: " + RunnningDays + ", Running Users: " + RunningUsers, _cat);

                    // Evaulation license
                    if (rc.IsEvaluation)
                    {
                        System.Diagnostics.Trace.WriteLine("INFO: License key in evaluation mode", _cat);

                        // set licence key as evaluation
                        isEval = 1;

                        IsEvaluation = true;
                        IsExpired = rc.IsEvalExpired;
                        // The remaining day count comes from the notification call's out parameter
                        // and is separate from the ExpiryDate calculation.
                        rc.EvalExpiredNotification(out RemainingDays);
                        // Example: an EvaluationPeriod of 30 with RunnningDays of 12 sets the
                        // expiry date 18 days from now; if the running days exceed the period, the
                        // date falls in the past.
                        ExpiryDate = DateTime.Now.AddDays(rc.EvaluationPeriod - RunnningDays);
                        System.Diagnostics.Trace.WriteLine("INFO: Expiry date: EP(" + rc.EvaluationPeriod + ") - RD(" + RunnningDays + ")", _cat);
                    }

                    // Not evaluation
                    else 
                    {
                        System.Diagnostics.Trace.WriteLine("INFO: License key NOT in evaluation mode", _cat);

                        IsEvaluation = false;

                        /////////////////////////////////////////////
                        // NOT Evaluation, nor Grace critera -start//
                        /////////////////////////////////////////////

                        IsAbovelimit = rc.IsAboveUserLimit;

                        // If licence key is Above Limit 
                        if (IsAbovelimit)
                        {
                            // Only an over-limit licensed key can reach the grace-period branches;
                            // Page_Load chooses between them using IsAbovelimit and
                            // GracePeriodRemainingdays.
                            System.Diagnostics.Trace.WriteLine("INFO: License key Above Limit", _cat);

                            // if grace period is expired
                            if (rc.IsGracePeriodExpired)
                            {
                                System.Diagnostics.Trace.WriteLine("INFO: Grace Period expired", _cat);

                                // we set licence key as evaluation so it behaves just like evaluation
                                IsExpired = true;
                                isEval = 1;
                            }

                            // If Grace period is Not expired
                            else
                            {
                                // The grace days come back through the out parameter and are shown
                                // by the magpexpiredexplain and expires properties.
                                rc.AboveUserLimitGPNotification(out GracePeriodRemainingdays);
                                System.Diagnostics.Trace.WriteLine("INFO: Grace Period NOT expired: " + GracePeriodRemainingdays, _cat);
                            }
                        }

                        // If licence key is NOT Above Limit 
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("INFO: License key Not Above Limit, Valid License key", _cat);
                            // A licensed key within its limit needs no notice; Page_Load shows no
                            // panel for it.
                            isEval = 0; // licence key is not evaluation so isEval is 0
                        }

                        // NOT Evaluation, nor Grace critera - END
                    }
                    // Reached for every valid key, whether or not it is expired or over the limit.
                    return true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: Licensing error - " + ex.Message, _cat);
                // The fields keep whatever was set before the failure, and LicenseKey may already
                // be cached, so later calls in the same request will not retry.
                return false;
            }
        }

        /// <summary>
        /// Function sets-up the page respectfully
        /// </summary>
        void setUpPage(bool EvalPer, bool EvalPerNFR, bool FiveEvalPer, bool FiveEvalPerNFR, bool NonAdmin, bool Expired, bool ExpiredNFR,
            bool GracePPer, bool GracePerNFR, bool ExpiredGP, bool ExpiredGPNFR,    
            bool EvalButton, bool BuyNowButton)
        {
            // For Evaluation scenarios
            plhEvalPer.Visible = EvalPer;
            // There are thirteen flags, one per panel in declaration order, followed by the two
            // button flags. The SetPageFor* methods each set exactly one panel flag to true.
            plhEvalPerNFR.Visible = EvalPerNFR;
            plh5EvalPer.Visible = FiveEvalPer;
            plh5EvalPerNFR.Visible = FiveEvalPerNFR;
            plhNonAdmin.Visible = NonAdmin;
            plhExpired.Visible = Expired;
            plhExpiredNFR.Visible = ExpiredNFR;

            // Buy now and Extend eval
            if (EvalButton || BuyNowButton) { plhButtons.Visible = true; } else { plhButtons.Visible = false; }

            // For Above Limit (Grace Period) scenarios
            plhGracePPer.Visible = GracePPer;
            plhGracePerNFR.Visible = GracePerNFR;
            plhExpiredGP.Visible = ExpiredGP;
            plhExpiredGPNFR.Visible = ExpiredGPNFR;

            // Clearing first means a second call in the same request cannot add a button twice.
            plhButtonSpacer.Controls.Clear();
            // In right-to-left layouts the order is Buy, spacer, Extend; otherwise it is Extend,
            // spacer, Buy. The spacer is added only along with the extend button, so a lone buy
            // button appears without a gap.
            if(IsRightToLeftLanguage())
            {
                if (BuyNowButton)
                {
                    plhButtonSpacer.Controls.Add(imgBuy);
                }
                if (EvalButton)
                {
                    plhButtonSpacer.Controls.Add(labelSpace);
                }
                if (EvalButton)
                {
                    plhButtonSpacer.Controls.Add(imgEval);
                }
            }
            else
            {
                if (EvalButton)
                {
                    plhButtonSpacer.Controls.Add(imgEval);
                }
                if (EvalButton)
                {
                    plhButtonSpacer.Controls.Add(labelSpace);
                }
                if (BuyNowButton)
                {
                    plhButtonSpacer.Controls.Add(imgBuy);
                }
            }
        }

        /// <summary>
        /// Function sets up page for Grace Period is valid AND is NOT expired (Condition 1)
        /// </summary>
        void SetPageForEvalPeriod()
        {
            // if evaluation key
            if (LicenseKey.Trim().ToLower().Equals("evaluation", StringComparison.InvariantCultureIgnoreCase)) { setUpPage(true, false, false, false, false, false, false, false, false, false, false, true, true); }
            else { setUpPage(true, false, false, false, false, false, false, false, false, false, false, false, true); }
        }

        /// <summary>
        /// Function sets up page for Grace Period is valid AND is NOT expired (Condition 1) AND NFR is TRUE
        /// </summary>
        void SetPageForEvalPeriodNFR()
        {
            // Not evaluation Key, since it is NFR
            setUpPage(false, true, false, false, false, false, false, false, false, false, false, false, false);
        }

        /// <summary>
        /// Function sets up page for Grace Period is valid AND is NOT expired (Condition 1) AND Is non admin user
        /// </summary>
        void SetPageForEvalPeriodNonAdmin()
        {
            // Non-administrators see only plhNonAdmin with no buttons; the 5-days-left and expired
            // non-admin cases make the same call, so their page is identical.
            setUpPage(false, false, false, false, true, false, false, false, false, false, false, false, false);
        }

        /// <summary>
        /// Function sets up page for Grace Period is valid AND is NOT expired (Condition 1), BUT is 5 or less days left
        /// </summary>
        void SetPageForEvalPeriod5DaysLeft()
        {
            // if evaluation key
            if (LicenseKey.Trim().ToLower().Equals("evaluation", StringComparison.InvariantCultureIgnoreCase)) { setUpPage(false, false, true, false, false, false, false, false, false, false, false, true, true); }
            else { setUpPage(false, false, true, false, false, false, false, false, false, false, false, false, true); }
        }

        /// <summary>
        /// Function sets up page for Grace Period is valid AND is NOT expired (Condition 1), BUT is 5 or less days left AND NFR is TRUE
        /// </summary>
        void SetPageForEvalPeriod5DaysLeftNFR()
        {
            // if evaluation key (NFR)
            setUpPage(false, false, false, true, false, false, false, false, false, false, false, false, false);
        }

        /// <summary>
        /// Function sets up page for Grace Period is valid AND is NOT expired (Condition 1), BUT is 5 or less days left AND is non admin user
        /// </summary>
        void SetPageForEvalPeriod5DaysLeftNonAdmin()
        {
            // Same panel and no buttons as the normal-period non-admin case.
            setUpPage(false, false, false, false, true, false, false, false, false, false, false, false, false);
        }

        /// <summary>
        /// Function sets up page for Grace Period is valid AND is NOT expired (Condition 1), BUT Expired
        /// </summary>
        void SetPageForExpired()
        {
            // if evaluation key
            if (LicenseKey.Trim().ToLower().Equals("evaluation", StringComparison.InvariantCultureIgnoreCase)) { setUpPage(false, false, false, false, false, true, false, false, false, false, false, true, true); }
            else { setUpPage(false, false, false, false, false, true, false, false, false, false, false, false, true); }
        }

        /// <summary>
        /// Function sets up page for Grace Period is valid AND is NOT expired (Condition 1), BUT Expired AND NFR is TRUE
        /// </summary>
        void SetPageForExpiredNFR()
        {
            // if evaluation key (NFR)
            setUpPage(false, false, false, false, false, false, true, false, false, false, false, false, false);
        }

        /// <summary>
        /// Function sets up page for Grace Period is valid AND is NOT expired (Condition 1), BUT Expired AND is Non Admin user
        /// </summary>
        void SetPageForExpiredNonAdmin()
        {
            // Even after expiry, a non-administrator sees the same non-admin panel and no purchase
            // options.
            setUpPage(false, false, false, false, true, false, false, false, false, false, false, false, false);
        }

        /// <summary>
        /// Function sets up page for Grace Period is in license key period (Condition grace period 2)
        /// </summary>
        void SetPageForGPPeriod()
        {
            // if evaluation key
            if (LicenseKey.Trim().ToLower().Equals("evaluation", StringComparison.InvariantCultureIgnoreCase)) { setUpPage(false, false, false, false, false, false, false, true, false, false, false, true, true); }
            else { setUpPage(false, false, false, false, false, false, false, true, false, false, false, false, true); }
        }

        /// <summary>
        /// Function sets up page for Grace Period is in license key period (Condition grace period 2) AND license key is NFR
        /// </summary>
        void SetPageForGPPeriodNFR()
        {
            // if evaluation key (NFR)
            setUpPage(false, false, false, false, false, false, false, false, true, false, false, false, false);
        }

        /// <summary>
        /// Function sets up page for Grace Period is expired (Condition grace period 3)
        /// </summary>
        void SetPageForExpiredGP()
        {
            // if evaluation key
            if (LicenseKey.Trim().ToLower().Equals("evaluation", StringComparison.InvariantCultureIgnoreCase)) { setUpPage(false, false, false, false, false, false, false, false, false, true, false, true, true); }
            else { setUpPage(false, false, false, false, false, false, false, false, false, true, false, false, true); }
        }

        /// <summary>
        /// Function sets up page for Grace Period is expired (Condition grace period 3) AND is NFR is true
        /// </summary>
        void SetPageForExpiredGPNFR()
        {
            // if evaluation key (NFR)
            setUpPage(false, false, false, false, false, false, false, false, false, false, true, false, false);
        }

        #endregion

        #region Ext eval and buy now functions

        /// <summary>
        /// Filled by string.Format, so any literal brace added to this script must be doubled. The
        /// slots are {0} the vendor URL, {1} the installation id, {2} the two-letter UI language,
        /// {3} the major product version and {4} the pf value from the registry.
        /// </summary>
        const string ExtEvalScript = @"
                <script language=JavaScript>
                    var win = window.open('{0}?page=exteval&iid={1}&pid=MAR&lid={2}&vid={3}&pfb={4}&src=1','open_window','menubar, toolbar, location, directories, status, scrollbars, resizable, dependent, width=640, height=480, left=0, top=0');
                    CloseWindow();
				</script>";

        const string _extendevallink = "http://www.vendor.example";

        /// <summary>
        /// Opens window for extend evaluation form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ExtendEvaluation(object sender, EventArgs e)
        {
            // Reads the vendor URL, installation id and pf value from registry data, then builds
            // the window-opening script and registers it for the response. Any failure is traced
            // and no script is sent.
            try
            {
                string url = string.Empty;
                string insId = string.Empty;
                int pf = 0;
                string version = string.Empty;
                bool advReg = false;
                bool expDateReached = false;

                EcomHelper ecom = new EcomHelper();
                ecom.GetRegistryData(false, out url, out insId, out pf, out advReg, out expDateReached);
                System.Diagnostics.Trace.WriteLine("INFO: Collecting registry data URL: " + url + ", instId: " + insId + ", pf: " + pf, _cat);
                using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    CSHelper csh = new CSHelper(this.Context);
                    // Keeps only the major part of the version, so "6.2.1" becomes "6".
                    version = csh.Other.ProductVersion.Split('.')[0];
                    System.Diagnostics.Trace.WriteLine("INFO: Product version: " + version, _cat);
                }

                string script = string.Format(ExtEvalScript, url, insId, System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, version, pf);
                // ASP.NET ignores a second registration with the same type and key, so at most one
                // such script is emitted per response.
                ClientScript.RegisterClientScriptBlock(typeof(string), "ExtEvalWindow", script);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: ExtendEvaluation - " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Same slots as ExtEvalScript, except that {4} is the license key and {5} is the pf value.
        /// </summary>
        const string BuyNowScript = @"
                <script language=JavaScript>
                    var win = window.open('{0}?page=shop&iid={1}&pid=MAR&lid={2}&vid={3}&key={4}&pfb={5}','open_window','menubar, toolbar, location, directories, status, scrollbars, resizable, dependent, width=640, height=480, left=0, top=0');
                    CloseWindow();
				</script>";

        private const string _buynowlink = "http://www.vendor.example";
        /// <summary>
        /// opens window for purchase key form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BuyNow(object sender, EventArgs e)
        {
            // Opens the shop window with the current key. When the registry enables it (advReg),
            // BuyNow also sends a CallHome report with the key, license state code, build,
            // installation id and running days. Errors in the report are caught on their own, so a
            // failed report does not stop the window script, which is already registered.
            try
            {
                string url = string.Empty;
                string insId = string.Empty;
                int pf = 0;
                string version = string.Empty;
                bool advReg = false;
                bool expDateReached = false;
                string build = string.Empty;
                string keyStr = string.Empty;
                string script = "";
                int chRes = -1;

                EcomHelper ecom = new EcomHelper();
                CSHelper csh = null;

                ecom.GetRegistryData(false, out url, out insId, out pf, out advReg, out expDateReached);
                System.Diagnostics.Trace.WriteLine("INFO: Collecting registry data URL: " + url + ", insId: " + insId + ", pf: " + pf + ", advR: " + advReg, _cat);
                using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                {
                    csh = new CSHelper(this.Context);
                    version = csh.Other.ProductVersion.Split('.')[0];
                    // The build number is read here rather than from the version string, and it is
                    // sent to CallHome below.
                    build = csh.Other.ProductBuild; // get build from a different function
                    System.Diagnostics.Trace.WriteLine("INFO: Product version: " + version + ", BuildNo: " + build, _cat);
                }

                // Get current license 
                CheckLicense();

                script = string.Format(BuyNowScript, url, insId, System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, version, LicenseKey, pf);
                ClientScript.RegisterClientScriptBlock(typeof(string), "BuyNowWindow", script);

                if (advReg)
                {
                    using (BradaTro.Ada.Security.AdaCallContext.Enter(false))
                    {
                        System.Diagnostics.Trace.WriteLine("INFO: CH", _cat);
                        // This overload returns the key string that CallHome.Send needs as its
                        // first argument.
                        ecom.GetRegistryData(out keyStr);
                        try
                        {
                            string lcid = System.Globalization.CultureInfo.CurrentUICulture.LCID.ToString();
                            CheckLicense();
                            // isEval and RunnningDays come from the cached CheckLicense state.
                            // Example: an expired grace period reports code 1 even though the key
                            // is not an evaluation key.
                            chRes = LANDETRO.Common.CallHome.Send(keyStr, "MAR6", LicenseKey, isEval, "1033", LANDETRO.Common.CallHome.CallHomeType.BuyNow, build, insId, RunnningDays);
                            System.Diagnostics.Trace.WriteLine("Call home returned code: " + chRes, _cat);
                        }
                        catch (Exception ee)
                        {
                            System.Diagnostics.Trace.WriteLine("Call home failed: " + ee.Message, _cat);
                        }
                    }
                }
                else
                {
                    // Without the registry setting, only the shop window opens and nothing is
                    // reported.
                    System.Diagnostics.Trace.WriteLine("Call home is disabled", _cat);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: BuyNow - " + ex.Message, _cat);
            }
        }

        #endregion
    }
}
