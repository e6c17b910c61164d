/*
 * Acts as an interstitial page ahead of the audit print views. Page_Load maps the numeric prntPg
 * query value to one of eight print-view pages. It stores a window.open call for that page in
 * printingUrl, forwarding the whole incoming query string to it. Each invalid input is traced and
 * leaves printingUrl empty instead of failing the request: a missing, empty, non-numeric, zero,
 * negative or out-of-range value. The small getters return localized labels from the strings
 * provider that OnInit initialises.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace BradaTro.Web
{
    public class auditing_printpreview_warning : System.Web.UI.Page
    {
        
        #region Variables
        private const string _cat = "auditPP";
        private const string _subcat = "PVASPX";
        /// <summary>
        /// Empty until Page_Load fully validates prntPg; afterwards it holds a window.open script
        /// call for the chosen print view.
        /// </summary>
        public string printingUrl = "";
        #endregion

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            try
            {
                ///Initialize StringProvider
                StringsProvider1.BeginInit();
                StringsProvider1.EndInit();

                base.OnInit(e);
            }
            catch (Exception se)
            {
                System.Diagnostics.Trace.WriteLine("Error: While initialising page, Details: " + se.Message, _cat);
            }
        }


        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {   
                ///Get page to open from query string
                string strPrintViewPg = Request.QueryString["prntPg"];
                // Null means the key is absent; the empty check below handles prntPg present with
                // no value, and both cases are only traced.
                if (strPrintViewPg != null)
                {
                    if (strPrintViewPg != "")
                    {
                        // -1 stays when parsing fails, so a non-numeric value such as prntPg=abc
                        // leads to the 'smaller or equal to 0' branch, giving two trace lines.
                        int intPrintViewPg = -1;
                        try
                        {
                            intPrintViewPg = (int.Parse(strPrintViewPg));
                        }
                        catch (Exception se)
                        {
                            System.Diagnostics.Trace.WriteLine("Error: prntPg value could not be converted to INT in PageLoad()." +
                                "strPrintViewPg passed: " + strPrintViewPg + " [PVASPX]: " + se.Message, _cat);
                        }

                        if (intPrintViewPg > 0)
                        {
                            string strPageToOpen = "";
                            // The string is parsed a second time here; this succeeds, since
                            // reaching this point means the earlier parse already did.
                            switch (int.Parse(strPrintViewPg))
                            {
                                case 1: strPageToOpen = "auditing_accesscontrol_printview.aspx"; break;
                                case 2: strPageToOpen = "auditing_bulkimport_printview.aspx"; break;
                                case 3: strPageToOpen = "auditing_configmanagement_printview.aspx"; break;
                                case 4: strPageToOpen = "auditing_dataintegrity_printview.aspx"; break;
                                case 5: strPageToOpen = "auditing_dataleakageprevention_printview.aspx"; break;
                                case 6: strPageToOpen = "auditing_retentionpolicy_printview.aspx"; break;
                                case 7: strPageToOpen = "auditing_useraudittrailprintview.aspx"; break;
                                case 8: strPageToOpen = "auditing_archivedemails_printview.aspx"; break;
                                // Values above 8 land here, e.g. prntPg=9; the thrown exception is
                                // caught by the outer catch, so printingUrl stays empty.
                                default:
                                    System.Diagnostics.Trace.WriteLine("Error: prntPg value passed is invalid in PageLoad()." +
                                        "strPrintViewPg passed: " + strPrintViewPg + " [PVASPX]", _cat);
                                    throw new Exception("Invalid prntPg value passed");
                            }
                            String strJSChildWindow = "window.open('{0}', '_blank', 'toolbar=no, menubar=yes, status=yes, scrollbars=yes, resizable=yes')";
                            // Request.QueryString gives the full query text with prntPg included,
                            // so prntPg=2&filterchosen=1 opens
                            // auditing_bulkimport_printview.aspx?prntPg=2&filterchosen=1 and the
                            // print view sees every filter.
                            strPageToOpen += "?" + Request.QueryString;
                            // JavaScriptStringEncode escapes quotes and backslashes in the URL so
                            // it can sit inside the single-quoted first argument of window.open.
                            printingUrl = String.Format(strJSChildWindow, HttpUtility.JavaScriptStringEncode(strPageToOpen));
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("Error: prntPg value passed is smaller or equal to 0 in PageLoad()." +
                                "strPrintViewPg passed: " + strPrintViewPg + " [PVASPX]", _cat);
                        }
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Error: prntPg value is empty in querystring in method " +
                            "PageLoad().QueryString Passed: " + Request.QueryString + " [PVASPX]", _cat);
                    }
                }
                else
                {
                    
                    System.Diagnostics.Trace.WriteLine("Error: prntPg value is null in querystring in method PageLoad()." +
                        "Querystring Passed: " + Request.QueryString + " [PVASPX]", _cat);

                }
            }
            catch (Exception ex)
            {

                // Any exception, including the invalid-value one, ends here after tracing; the
                // page still renders, just without a print URL.
                System.Diagnostics.Trace.WriteLine("Error: An exception occure in PageLoad(). [PVASPX]: " + ex.Message, _cat);

            }
        }


        /// <summary>
        /// Looks up the 'Title' key for this page; the two getters below do the same for 'Back' and
        /// 'Continue'.
        /// </summary>
        protected string getPageTitle()
        {
            return StringsProvider1.GetString(this, "Title");
        }
        protected string getBackText()
        {
            return StringsProvider1.GetString(this, "Back");
        }
        protected string getContinueText()
        {
            return StringsProvider1.GetString(this, "Continue");
        }

    }
}
