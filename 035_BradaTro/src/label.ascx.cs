/*
 * Wizard step that holds one retention label for a category. DisplayPage copies the host's labels
 * into the combo box, and ValidatePage rejects bad text. PersistData replaces the host's labels
 * with the combo text. InitPage must run first, because every other member goes through the stored
 * host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BradaTro.CS;

public class Pages_cat_labels : System.Web.UI.UserControl, ICategoryWizardPage {

    #region Variable Declaration

    private ICategoryHostPage hostPage;
	protected System.Web.UI.WebControls.Label lblTitle;
	protected System.Web.UI.WebControls.Label lblDescription;
	protected Telerik.WebControls.RadComboBox comboRetentionLabels;
	protected System.Web.UI.WebControls.Image imgError;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

	#endregion

	#region Page Events

	protected override void OnInit(EventArgs e)
	{
		((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

		base.OnInit(e);
	}
    protected void Page_Load(object sender, EventArgs e) {
        // Reset on every request, so the error icon shows only when ValidatePage fails later in
        // the same request.
        imgError.Visible = false;
        if (!this.Page.IsPostBack) {
			this.comboRetentionLabels.LoadingMessage = this.StringsProvider1.GetString("/cat_labels_ascx..Loading");
        }
    }

	protected void comboRetentionLabels_SelectedIndexChanged(object sender, EventArgs e)
	{
		this.hostPage.HideErrorMessage();
	}
    #endregion

    #region ICategoryWizardPage Members

    public void InitPage(ICategoryHostPage host) {
        hostPage = host;
    }

    public void DisplayPage() {
		List<CategorizationLabel> labels =hostPage.GetLabels();
		if(labels.Count>0 && labels!=null)
		{
			foreach(CategorizationLabel c in labels)
			{
				// Each pass overwrites Text, so with several labels the combo ends up showing the
				// last one's value.
				this.comboRetentionLabels.Text= c.Value;
			}			
		}
	}

    public bool ValidatePage() {
		bool validPage=true;

        // Blank or whitespace-only text fails. Text containing any character from
        // Path.GetInvalidFileNameChars (for example ':' or '*' on Windows) also fails.
        if (string.IsNullOrEmpty(comboRetentionLabels.Text.Trim()) || comboRetentionLabels.Text.IndexOfAny(Path.GetInvalidFileNameChars()) > -1) {
			validPage=false;
			this.hostPage.ShowErrorMessage(this.StringsProvider1.GetString("/cat_labels_ascx..InvalidLabelSpecified"));

            imgError.ImageUrl = Page.ResolveUrl("~/Img/exclamation.gif");
            imgError.Visible = true;
        }
        return validPage;
    }

    public void PersistData() {
        // Labels are cleared before validation, so a failing value leaves the host with no label
        // at all, not the previous one.
        hostPage.ClearLabels();

		if (ValidatePage())
		{
			CategorizationLabel label= new CategorizationLabel(comboRetentionLabels.Text);
			hostPage.AddLabel(label);
		}

    }
    #endregion
}
