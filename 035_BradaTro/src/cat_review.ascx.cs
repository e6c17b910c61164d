/*
 * Acts as the read-only summary step of a category wizard and describes the rule being built from
 * data held by a host page. InitPage must run first, because DisplayPage, PopulateSummary and
 * ValidCondition all call the stored host. DisplayPage fetches the subject, body, sender and
 * recipient conditions into four lists. PopulateSummary then turns each non-empty list into a
 * caption and a summary label, and shows AND labels only between groups that have values.
 * DisplayPage also reveals lblAll when any condition matches everything, and lists the category
 * label values in quotes.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Text;


using BradaTro.CS;


public partial class Pages_cat_review : System.Web.UI.UserControl, ICategoryWizardPage
{
    /// <summary>
    /// Hold a reference to the host page so it can be used to control logic
    /// </summary>
    private ICategoryHostPage hostPage;

    /// <summary>
    /// Not main use of the page_init but is required by the RegisterBradaTro page in to 
    /// enable it to populate the title and description for the page.
    /// </summary>
    /// <param name="e">EventArgs</param>
    protected override void OnInit(EventArgs e)
    {
        // The strings provider is initialised before base.OnInit, so it is ready by the time
        // Page_Load, DisplayPage and PopulateSummary read localized strings from it.
        StringsProvider1.BeginInit();
        StringsProvider1.EndInit();            
        base.OnInit(e);
    }

    /// <summary>
    /// Assign values of summary labels
    /// </summary>
    /// <param name="sender">source</param>
    /// <param name="e">EventArgs</param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Label texts are set only on the first request, and postbacks leave the labels with the
        // text they already hold.
        if (!this.Page.IsPostBack)
        {
            // One localized AND string is shared by the three separator labels, which
            // PopulateSummary later shows or hides.
            string strAnd = StringsProvider1.GetString("/common_policy..AND");
            lbAnd.Text = strAnd;
            lbBodyAnd.Text = strAnd;
            lbSenderAnd.Text = strAnd;
            lbSubject.Text = StringsProvider1.GetString(@"/common_policy..SubjectContains");
            lbBody.Text = StringsProvider1.GetString(@"/common_policy..BodyContains");
        }
    }

    #region "ICategoryWizardPage implementation"
    /// <summary>
    /// Determines whether the condition matches any value (wildcard)
    /// </summary>
    /// <param name="condition">SimpleCondition object</param>
    /// <returns>True if the value of this condition is a wildcard, False otherwise</returns>
    private bool ValidCondition(SimpleCondition condition)
    {
        // Returns true only when the condition matches anything. Sender and recipient values must
        // equal "*@*", ignoring case. Subject and body keywords, as displayed by the host, must
        // equal "*" or "*@*". Any other property returns false. For example, a recipient of "*"
        // gives false, while a subject whose keyword is "*" gives true.
        bool valid = false;
        switch (condition.Property)
        {
            case PropertyType.Sender:
            case PropertyType.Recipient:
                if (condition.Value.Equals("*@*", StringComparison.
                    InvariantCultureIgnoreCase))
                    valid = true;
                break;
            case PropertyType.Subject:
            case PropertyType.Body:                
                {
                    // The comparison uses the host's display form of the value rather than the raw
                    // value, so hostPage must already be set.
                    if ((hostPage.DisplayKeyword(condition.Value).Equals("*", 
                        StringComparison.InvariantCultureIgnoreCase)) ||  
                        (hostPage.DisplayKeyword(condition.Value).Equals("*@*", 
                        StringComparison.InvariantCultureIgnoreCase)))
                        valid = true;
                }
                break;
        }
        return valid;
    }

    /// <summary>
    /// Each list holds the host's conditions for one property. DisplayPage replaces all four lists
    /// each time, and PopulateSummary reads their counts to decide which captions and AND labels to
    /// show.
    /// </summary>
    private List<SimpleCondition> listSubject = new List<SimpleCondition>();
    private List<SimpleCondition> listBody = new List<SimpleCondition>();
    private List<SimpleCondition> listSender = new List<SimpleCondition>();
    private List<SimpleCondition> listRecipient = new List<SimpleCondition>();

    /// <summary>
    /// Initialises the wizard page
    /// </summary>
    /// <param name="host">Reference to the host page</param>    
    public void InitPage(ICategoryHostPage host)
    {
        // Must be called before DisplayPage, because every host lookup in this control goes
        // through this field.
        hostPage = host;
    }

    #region "DisplayPage() methods"

    /// <summary>
    /// Displays the summary page
    /// </summary>
    public void DisplayPage()
    {
        // All four lists are filled before PopulateSummary runs, because its AND-label rules
        // compare counts across different groups.
        listSubject = hostPage.GetConditions(PropertyType.Subject);
        listBody = hostPage.GetConditions(PropertyType.Body);
        listSender = hostPage.GetConditions(PropertyType.Sender);
        listRecipient = hostPage.GetConditions(PropertyType.Recipient);
        PopulateSummary();

        // ValidCondition serves as the Exists predicate. The CSS visibility style keeps lblAll's
        // layout space even when it is hidden.
        if (listSubject.Exists(ValidCondition) || listBody.Exists(ValidCondition) || listSender.Exists(ValidCondition) || listRecipient.Exists(ValidCondition))
        {
            lblAll.Attributes.Add("style", "visibility:visible");
        }
        else
        {
            lblAll.Attributes.Add("style", "visibility:hidden");
        }

        List<CategorizationLabel> categorisationList = hostPage.GetLabels();
        StringBuilder sb = new StringBuilder();
        foreach (CategorizationLabel label in categorisationList)
        {
            sb.AppendFormat("'{0}', ", label.Value);
        }

        // Each label is appended as "'value', ", and TrimEnd strips the trailing comma and space.
        // Labels A and B give "'A', 'B'", and no labels give an empty string.
        this.lblConditions.Text = String.Format(
StringsProvider1.GetString("/cat_review_ascx..ConditionsFormat"),
sb.ToString().TrimEnd(new char[] { ',', ' ' }));
    }

    #region "DisplayPage() helper methods for retaining existing behaviour"

    /// <summary>
    /// Populates the summary
    /// </summary>
    private void PopulateSummary()
    {
        string strFormatQuote = StringsProvider1.GetString("/common_policy..FormatQuote");
        string strFormatOR = StringsProvider1.GetString("/common_policy..FormatOR");

        // An empty group hides both its caption and its summary, so no stale text from an earlier
        // call is shown.
        if (listSubject.Count == 0)
        {
            lbSubject.Visible = false;
            lbSubjectSummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < listSubject.Count; i++)
            {
                // The first value is wrapped with FormatQuote. Each later value is combined with
                // the text built so far through FormatOR, so three subjects a, b and c nest as
                // OR(OR(Quote(a), b), c).
                if (i == 0)
                {
                    lbSubject.Visible = true;
                    lbSubjectSummary.Text = String.Format(strFormatQuote,                                                         
                        hostPage.DisplayKeyword(listSubject[i].Value));
                }
                else
                {
                    lbSubjectSummary.Text = String.Format(strFormatOR, lbSubjectSummary.Text, 
                        hostPage.DisplayKeyword(listSubject[i].Value));
                }
            }
            lbSubjectSummary.Visible = true;
        }


        // The AND between subject and body appears only when both groups have at least one
        // condition.
        lbAnd.Visible = listBody.Count > 0 && listSubject.Count > 0;

        if (listBody.Count == 0)
        {
            lbBody.Visible = false;
            lbBodySummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < listBody.Count; i++)
            {
                if (i == 0)
                {
                    lbBody.Visible = true;
                    lbBodySummary.Text = String.Format(strFormatQuote, 
                        hostPage.DisplayKeyword(listBody[i].Value));
                }
                else
                {
                    lbBodySummary.Text = String.Format(strFormatOR, lbBodySummary.Text,                        
                        hostPage.DisplayKeyword(listBody[i].Value));
                }
            }
            lbBodySummary.Visible = true;
        }

        // This AND sits before the sender group. It appears when senders exist along with either
        // body or subject conditions. Subject plus sender gives true, and body alone gives false.
        lbBodyAnd.Visible = (listSender.Count > 0 && listBody.Count > 0)
            || (listSubject.Count > 0 && listSender.Count > 0);

        if (listSender.Count == 0)
        {
            lbSender.Visible = false;
            lbSenderSummary.Visible = false;
        }
        else
        {
            for (int i = 0; i < listSender.Count; i++)
            {
                if (i == 0)
                {
                    // The caption starts as SenderIs and switches to SenderIsEither once a second
                    // sender is reached. Senders are formatted through DisplayName instead of
                    // DisplayKeyword.
                    lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIs");
                    lbSender.Visible = true;
                    lbSenderSummary.Text = String.Format(strFormatQuote, 
                        hostPage.DisplayName(listSender[i].Value));
                }
                else
                {
                    lbSender.Text = StringsProvider1.GetString("/common_policy..SenderIsEither");
                    lbSenderSummary.Text = String.Format(strFormatOR, lbSenderSummary.Text, 
                        hostPage.DisplayName(listSender[i].Value));
                }
            }
            lbSenderSummary.Visible = true;
        }

        // This AND precedes the recipient group and appears when recipients exist together with
        // any earlier group.
        this.lbSenderAnd.Visible = (listSender.Count > 0 && listRecipient.Count > 0)
            || (listBody.Count > 0 && listRecipient.Count > 0)
            || (listSubject.Count > 0 && listRecipient.Count > 0);

        if (listRecipient.Count == 0)
        {
            lbRecipientSummary.Visible = false;
            lbRecipient.Visible = false;
        }
        else
        {

            for (int i = 0; i < listRecipient.Count; i++)
            {
                if (i == 0)
                {
                    lbRecipient.Text = StringsProvider1.GetString("/common_policy..RecipientIs");
                    lbRecipient.Visible = true;
                    lbRecipientSummary.Text = String.Format(strFormatQuote,
                        hostPage.DisplayName(listRecipient[i].Value));
                }
                else
                {
                    lbRecipient.Text = StringsProvider1.GetString("/common_policy..RecipientIsEither");
                    lbRecipientSummary.Text = String.Format(strFormatOR, lbRecipientSummary.Text,
                        hostPage.DisplayName(listRecipient[i].Value));
                }
            }
            lbRecipientSummary.Visible = true;
        }
    }
    #endregion


    /// <summary>
    /// Check if necessary controls are populated for this page
    /// </summary>
    /// <returns>True if this is a valid page, False otherwise</returns>
    public bool ValidatePage()
    {
        // No control on this step is checked, and the result is always true.
        return true;
    }

    /// <summary>
    /// Commit changes to the data being managed by the host
    /// </summary>
    public void PersistData()
    {
    }


}
#endregion
#endregion
