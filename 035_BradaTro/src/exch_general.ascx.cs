/*
 * Edits a rule's name and enabled flag, which live on the host page's RuleConfig. The host must
 * call InitPage first, because every property and wizard method reads the stored host reference.
 * DisplayPage binds the controls, ValidatePage checks the typed name and reports failures through
 * the host, and PersistData copies the text box and check box back into RuleConfig. Page_Load
 * hides the error icon on each load, so it appears only in a request where validation fails.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANDETRO.Common.Web.Localization;
using System.IO;
using Search.Query;

public class Pages_exch_general : System.Web.UI.UserControl, IExchangeWizardPage {        
    private IExchangeHostPage hostPage = null;
    protected System.Web.UI.WebControls.Label lblTitle;
    protected System.Web.UI.WebControls.Label lblName;
    protected System.Web.UI.WebControls.TextBox txtName;
    protected System.Web.UI.WebControls.Image imgNameError;
    protected System.Web.UI.WebControls.Label lblExample;
    protected System.Web.UI.WebControls.CheckBox cbEnabled;
    protected System.Web.UI.WebControls.Label lblNote;
    protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
    /// <summary>
    /// The strings provider is initialized before base.OnInit raises Init, ahead of ValidatePage's
    /// GetString call.
    /// </summary>
    protected override void OnInit(EventArgs e) {            
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
        base.OnInit(e);
    }

    protected void Page_Load(object sender, System.EventArgs e) {
        this.imgNameError.Visible = false;           
    }        

    /// <summary>
    /// Reads and writes RuleConfig.Name directly, with none of ValidatePage's checks.
    /// </summary>
    public string Description {
        set {
            this.hostPage.RuleConfig.Name = value;
        }
        get {
            return hostPage.RuleConfig.Name;
        }
    }

    public bool Enabled {
        set {
            this.hostPage.RuleConfig.Enabled = value;
        }
        get {
            return hostPage.RuleConfig.Enabled;
        }
    }

    public string Guid {
        get {
            return hostPage.RuleConfig.Guid;
        }
    }

    #region IExchangeWizardPage Members

    public void InitPage(IExchangeHostPage host) {            
        this.hostPage = host;                     
    }

    public void DisplayPage() {            
        this.DataBind();            
    }

    /// <summary>
    /// For example, "   " fails as blank and "a;b" fails on ';'. On failure the text is left as
    /// typed.
    /// </summary>
    public bool ValidatePage() {            
        bool r = true;
        // Rejects a name that is blank after trimming, that contains ';' or '&', or whose
        // HTML-decoded form holds a character invalid in a file name. The decoded check catches an
        // entity such as "&#47;" that only turns into a bad character after decoding, although any
        // raw '&' already fails the earlier test.
        if (this.txtName.Text.Trim() == String.Empty || this.txtName.Text.IndexOfAny(new char[] { ';', '&' }) != -1 || (System.Web.HttpUtility.HtmlDecode(this.txtName.Text).IndexOfAny(Path.GetInvalidFileNameChars()) > -1)) {                
            r = false;
            this.hostPage.ShowErrorMessage(StringsProvider1.GetString("/exch_general_ascx..ErrorInvalidPolicyName"));                
            this.imgNameError.Visible = true;
        }
        return r;
    }

    public void PersistData() {            
        // The untrimmed text is stored. This method does not validate, so a bad name is saved
        // unless ValidatePage ran and returned true beforehand.
        this.hostPage.RuleConfig.Name = this.txtName.Text;
        this.hostPage.RuleConfig.Enabled = this.cbEnabled.Checked;                  
    }

    #endregion                                
}
