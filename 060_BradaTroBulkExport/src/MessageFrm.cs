using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace BradaTroBulkExport
{
    /// <summary>
    /// Shows one archived message: the web application's mail view page (LocationUrl), fetched
    /// with the session cookies of the search (Cookie) and shown in a browser control.
    /// </summary>
    public class MessageFrm : Form
    {
        private const string CATEGORY = "BradaTroBulkExport";

        private Uri locationUrl;
        private CookieContainer cookie;
        private Guid seqGuid;
        private WebBrowser browser;

        public MessageFrm()
        {
            ClientSize = new Size(760, 560);
            StartPosition = FormStartPosition.CenterParent;
            Name = "MessageFrm";
            browser = new WebBrowser();
            browser.Dock = DockStyle.Fill;
            browser.AllowWebBrowserDrop = false;
            Controls.Add(browser);
            Load += new EventHandler(MessageFrm_Load);
        }

        public Uri LocationUrl
        {
            get { return locationUrl; }
            set { locationUrl = value; }
        }

        public CookieContainer Cookie
        {
            get { return cookie; }
            set { cookie = value; }
        }

        public Guid SeqGuid
        {
            get { return seqGuid; }
            set { seqGuid = value; }
        }

        private void MessageFrm_Load(object sender, EventArgs e)
        {
            Text = locationUrl == null ? string.Empty : locationUrl.ToString();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(locationUrl);
                request.CookieContainer = cookie;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Headers.Add("BulkExport", "NoRedirect");
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    browser.DocumentText = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: the message view failed: {0}", ex.Message), CATEGORY);
                browser.DocumentText = "<html><body>" + WebUtility.HtmlEncode(ex.Message) + "</body></html>";
            }
        }
    }
}
