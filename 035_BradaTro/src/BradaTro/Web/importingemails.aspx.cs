/*
 * Shows a help page about importing emails. OnInit initialises its three strings providers before
 * base.OnInit. Page_Load builds help links through CultureHelper, puts the manual link into the
 * localized 'more help' text and points the diagram image at the link built from its path
 * template.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BradaTro.Web.UserControls;
using BradaTro.Web.Code;

namespace BradaTro.Web
{
public class importingemails : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.Image imgTop;
    protected System.Web.UI.WebControls.Label lblTitle;
    protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
    protected System.Web.UI.WebControls.Label lblDescription;
    protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;
    protected System.Web.UI.WebControls.Image imgDiagram;
    protected System.Web.UI.WebControls.Label lblToImportEmails;
    protected System.Web.UI.WebControls.Label lblImportSteps;
    protected System.Web.UI.WebControls.Label lblMailArchiverAutomatically;
    protected System.Web.UI.WebControls.Label lblMailArchiverCanExtract;
    protected System.Web.UI.WebControls.Label lblExchangeMailbox;
    protected System.Web.UI.WebControls.Label lblPSTLocal;
    protected System.Web.UI.WebControls.Label lblPSTNetwork;
    protected System.Web.UI.WebControls.Label lblLANDETROMailArchiver2;
    protected System.Web.UI.WebControls.Label lblLANDETROMailEssentials;
    protected System.Web.UI.WebControls.Label lblForMoreHelp;
    protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

    protected override void OnInit(EventArgs e)
    {
        this.StringsProvider1.BeginInit();
        this.StringsProvider1.EndInit();
        this.StringsProvider2.BeginInit();
        this.StringsProvider2.EndInit();

        this.StringsProvider3.BeginInit();
        this.StringsProvider3.EndInit();

        base.OnInit(e);
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // Both path templates passed to getHelpLink carry a {0} slot; whatever link comes back is
        // used as is.
        CultureHelper ch = new CultureHelper(this.Context);
        string linkHelp = ch.getHelpLink("help/{0}/mar6manual-1-16.html");
        
        // The localized format string is expected to use {0} for the link; string.Format throws on
        // a higher index such as {1}, and nothing in this method catches that.
        lblForMoreHelp.Text = string.Format(this.StringsProvider1.GetString(this, "lblForMoreHelpFormat"), linkHelp);
        imgDiagram.ImageUrl = ch.getHelpLink("Img/IMPEXP_Diagram_{0}.gif");
    }
}
}
