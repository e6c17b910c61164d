/*
 * Edits the body-keyword conditions of a category wizard page and shows a sentence summarizing all
 * its conditions. Keywords are held in listBody as LIKE conditions. Unless whole-word matching is
 * checked, each keyword is wrapped in asterisks, and toggling the box adds or strips those
 * asterisks on every entry. DisplayPage loads the list from the host and binds the grid once. The
 * add, delete and toggle handlers change the list and rebind it. PersistData rebuilds the host's
 * body conditions from the grid's data keys. PopulateSummary joins each condition group with
 * localized quote and OR formats.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;

using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.DirectoryServices;

using BradaTro.CS;
using LANDETRO.Common.Web.Localization;
using Telerik.WebControls;
using Ad = BradaTro.Ada;

/// <summary>
/// InitPage must be called before DisplayPage and every handler, because each of them reads
/// hostPage.
/// </summary>
public class Pages_cat_body : System.Web.UI.UserControl, ICategoryWizardPage
{
    protected Label lblTitle;
    protected Label lblDescription;
    protected TextBox txtBody;
    protected Button btnAdd;
    protected CheckBox cbWholeWords;
    protected Panel Panel2;
    protected RadGrid lstKeywords;
    protected Label lblApplyRetentionPolicyIf;
    protected Panel Panel1;
    protected Label lbSubject;
    protected Label lbSubjectSummary;
    protected Label lbAnd;
    protected Label lbBody;
    protected Label lbBodySummary;
    protected Label lbBodyAnd;
    protected Label lbSender;
    protected Label lbSenderSummary;
    protected Label lbSenderAnd;
    protected Label lbRecipient;
    protected Label lbRecipientSummary;
    protected StringsProvider StringsProvider1;

    private ICategoryHostPage hostPage;

    /// <summary>
    /// Starts empty on each request; DisplayPage replaces it with the host's body conditions, which
    /// the add, delete and toggle handlers then change and rebind.
    /// </summary>
    private List<SimpleCondition> listBody = new List<SimpleCondition>();
    /// <summary>
    /// Handlers are attached before base.OnInit, so they are in place before postback events are
    /// raised.
    /// </summary>
    protected override void OnInit( EventArgs e )
    {
        btnAdd.Click += new EventHandler( btnAdd_Click );
        cbWholeWords.CheckedChanged += new EventHandler( cbWholeWords_CheckedChanged );

        //Required for LANDETRO WebLocalization module
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
        
        base.OnInit( e );
    }
    protected void Page_Load( object sender, EventArgs e )
    {
        if ( !Page.IsPostBack )
        {
            // One localized AND string is shared by the three joining labels.
            String and = StringsProvider1.GetString( "/common_policy..AND" );
            lbAnd.Text = and;
            lbBodyAnd.Text = and;
            lbSenderAnd.Text = and;
            lbSubject.Text = StringsProvider1.GetString( "/common_policy..SubjectContains" );
            lbBody.Text = StringsProvider1.GetString( "/common_policy..BodyContains" );
            btnAdd.Text = StringsProvider1.GetString( "/common_policy..AddButton" );
            cbWholeWords.Text = StringsProvider1.GetString( "/common_policy..MatchWholeWordsCheckBox" );
            lblApplyRetentionPolicyIf.Text = StringsProvider1.GetString( "/common_policy..ApplyRetentionPolicyIf" );
        }
    }

    #region btnAdd_Click()

    protected void btnAdd_Click( object sender, EventArgs e )
    {
        bool status = true;

        String s = String.Empty;
        // Without whole words, the text is wrapped in asterisks, e.g. "invoice" becomes
        // "*invoice*"; with whole words it is kept as typed.
        if ( cbWholeWords.Checked )
        {
            s = txtBody.Text;
        }
        else
        {
            s = String.Format( "*{0}*", txtBody.Text );
        }

        // Empty text is rejected, and so is a case-insensitive match against any Value key already
        // in the grid, e.g. "*Invoice*" against "*invoice*"; both give the same error.
        if ( !String.IsNullOrEmpty( txtBody.Text ) )
        {
            GridItemCollection items = lstKeywords.Items;
            foreach ( GridItem item in items )
            {
                if ( ((Hashtable)lstKeywords.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString().Equals( s, StringComparison.InvariantCultureIgnoreCase ) )
                {
                    status = false;
                    break;
                }
            }
        }
        else
        {
            status = false;
        }

        if ( !status )
        {
            hostPage.ShowErrorMessage(StringsProvider1.GetString("/common_policy..ErrorInvalidKeyword"));
        }
        else
        {
            // The value is stored HTML-encoded, and the list is sorted with ValueComparer before
            // rebinding, so grid order follows the comparer rather than the order of adding.
            listBody.Add( new SimpleCondition( PropertyType.Body, OperatorType.LIKE, HttpUtility.HtmlEncode(s) ) );
            listBody.Sort( new ValueComparer() );
            lstKeywords.DataSource = listBody;
            lstKeywords.DataBind();

            // The summary is refreshed from the updated listBody before the input is cleared.
            PopulateSummary();

            txtBody.Text = String.Empty;
            hostPage.HideErrorMessage();
        }
    }

    #endregion

    #region lstKeywords_DeleteCommand()

    /// <summary>
    /// The grid row's ItemIndex is used directly as the listBody position, which relies on both
    /// sharing the same order; an index past the end of the list is ignored.
    /// </summary>
    protected void lstKeywords_DeleteCommand( Object source, Telerik.WebControls.GridCommandEventArgs e )
    {
        int index = e.Item.ItemIndex;

        if ( index < listBody.Count )
        {
            listBody.RemoveAt( index );
            lstKeywords.DataSource = listBody;
            lstKeywords.DataBind();

            PopulateSummary();
        }
    }
    #endregion

    #region cbWholeWords_CheckedChanged()

    /// <summary>
    /// Unchecking wraps every value in asterisks. Checking removes the first and last character of
    /// each value, e.g. "*tax*" becomes "tax".
    /// </summary>
    protected void cbWholeWords_CheckedChanged( Object sender, EventArgs e )
    {
        for ( int i = 0; i < listBody.Count; i++ )
        {
            if ( !cbWholeWords.Checked )
            {
                listBody[i].Value = String.Format( "*{0}*", listBody[i].Value );
            }
            else
            {
                listBody[i].Value = listBody[i].Value.Substring( 1, listBody[i].Value.Length - 2 );
            }
        }
        lstKeywords.DataSource = listBody;
        lstKeywords.DataBind();
        hostPage.HideErrorMessage();
    }
    #endregion

    #region InitPage()

    public void InitPage( ICategoryHostPage host )
    {
        hostPage = host;
    }
    #endregion

    #region DisplayPage()

    public void DisplayPage()
    {
        // Reloaded from the host on every display, so the handlers work on the host's current
        // conditions.
        listBody = hostPage.GetConditions( PropertyType.Body );

        // Required to load controls when returning from the next page.
        // At this point we know that data has been retrieved, but not loaded.
        if ( lstKeywords.Items.Count == 0 )
        {
            // Whole words is ticked when the list is empty and the host's BodyMatchAll is set, or
            // when any condition lacks surrounding asterisks; e.g. ["*a*", "b"] gives checked.
            cbWholeWords.Checked = ( listBody.Count == 0 && hostPage.BodyMatchAll ) || listBody.Exists( WholeWords );
            lstKeywords.DataSource = listBody;
            lstKeywords.DataBind();
        }
        PopulateSummary();
    }
    #endregion

    #region ValidatePage()

    public bool ValidatePage()
    {
        return true;
    }
    #endregion

    #region PersistData()

    public void PersistData()
    {
        // The host's body conditions are cleared and rebuilt only from the grid's Value data keys,
        // then the whole-word setting is saved alongside.
        hostPage.ClearConditions( PropertyType.Body );
        GridItemCollection items = lstKeywords.Items;
        foreach ( GridItem item in items )
        {
            hostPage.AddCondition( PropertyType.Body, OperatorType.LIKE, ((Hashtable)lstKeywords.MasterTableView.DataKeyValues[item.ItemIndex])["Value"].ToString() );
        }
        hostPage.BodyMatchAll = cbWholeWords.Checked;
    }
    #endregion

    #region WholeWords()

    /// <summary>
    /// Predicate for List.Exists: a value counts as whole-word unless it both starts and ends with
    /// an asterisk, so "*x" counts as whole-word.
    /// </summary>
    private static bool WholeWords( SimpleCondition condition )
    {
        if ( condition.Value.StartsWith( "*" ) && condition.Value.EndsWith( "*" ) )
        {
            return ( false );
        }
        else
        {
            return ( true );
        }
    }
    #endregion

    #region PopulateSummary()

    /// <summary>
    /// Subject, sender and recipient conditions come from the host, while body conditions come from
    /// listBody, so unsaved body edits show up here immediately.
    /// </summary>
    private void PopulateSummary()
    {
        // Get all the various types of conditions.
        List<SimpleCondition> subjects = hostPage.GetConditions( PropertyType.Subject );
        List<SimpleCondition> senders = hostPage.GetConditions( PropertyType.Sender );
        List<SimpleCondition> recipients = hostPage.GetConditions( PropertyType.Recipient );

        // FormatQuote formats the first value alone; FormatOR takes the text so far and the next
        // value, so values a, b, c nest as OR(OR(Quote(a), b), c).
        string applyResourceFormatQuote = StringsProvider1.GetString( "/common_policy..FormatQuote" );
        string applyResourceFormatOR = StringsProvider1.GetString( "/common_policy..FormatOR" );

        // Populate SUBJECT
        if ( subjects.Count == 0 )
        {
            lbSubject.Visible = false;
            lbSubjectSummary.Visible = false;
        }
        else
        {
            for ( int i = 0; i < subjects.Count; i++ )
            {
                if ( i == 0 )
                {
                    lbSubject.Visible = true;
                    // The host's DisplayKeyword turns each stored value into the text shown to the
                    // user.
                    lbSubjectSummary.Text = String.Format( applyResourceFormatQuote, hostPage.DisplayKeyword( subjects[i].Value ) );
                }
                else
                {
                    lbSubjectSummary.Text = String.Format( applyResourceFormatOR, lbSubjectSummary.Text, hostPage.DisplayKeyword( subjects[i].Value ) );
                }

            }
            lbSubjectSummary.Visible = true;
        }

        // Populate BODY
        lbAnd.Visible = listBody.Count > 0 && subjects.Count > 0;
        if ( listBody.Count == 0 )
        {
            lbBody.Visible = false;
            lbBodySummary.Visible = false;
        }
        else
        {
            for ( int i = 0; i < listBody.Count; i++ )
            {
                if ( i == 0 )
                {
                    lbBody.Visible = true;
                    lbBodySummary.Text = String.Format( applyResourceFormatQuote, hostPage.DisplayKeyword( listBody[i].Value ) );
                }
                else
                {
                    lbBodySummary.Text = String.Format( applyResourceFormatOR, lbBodySummary.Text, hostPage.DisplayKeyword( listBody[i].Value ) );
                }
            }
            lbBodySummary.Visible = true;
        }

        // Handle "And" Label before the sender conditions
        lbBodyAnd.Visible = ( senders.Count > 0 && listBody.Count > 0 ) || ( subjects.Count > 0 && senders.Count > 0 );

        // Populate FROM
        if ( senders.Count == 0 )
        {
            lbSender.Visible = false;
            lbSenderSummary.Visible = false;
        }
        else
        {
            for ( int i = 0; i < senders.Count; i++ )
            {
                if ( i == 0 )
                {
                    // The sender label switches to the "either" wording once a second sender
                    // appears; senders are shown through DisplayName rather than DisplayKeyword.
                    lbSender.Text = StringsProvider1.GetString( "/common_policy..SenderIs" );
                    lbSender.Visible = true;
                    lbSenderSummary.Text = String.Format( applyResourceFormatQuote, hostPage.DisplayName( senders[i].Value ) );
                }
                else
                {
                    lbSender.Text = StringsProvider1.GetString( "/common_policy..SenderIsEither" );
                    lbSenderSummary.Text = String.Format( applyResourceFormatOR, lbSenderSummary.Text, hostPage.DisplayName( senders[i].Value ) );
                }

            }
            lbSenderSummary.Visible = true;
        }

        // Handle Or "And" Label between Sender and Recipients
        lbSenderAnd.Visible = ( senders.Count > 0 && recipients.Count > 0 ) || 
                                ( listBody.Count > 0 && recipients.Count > 0 ) || 
                                ( subjects.Count > 0 && recipients.Count > 0 );

        // Populate TO
        if ( recipients.Count == 0 )
        {
            lbRecipientSummary.Visible = false;
            lbRecipient.Visible = false;
        }
        else
        {
            for ( int i = 0; i < recipients.Count; i++ )
            {
                if ( i == 0 )
                {
                    // Recipients follow the same pattern, switching to RecipientIsEither from the
                    // second entry onward.
                    lbRecipient.Text = StringsProvider1.GetString( "/common_policy..RecipientIs" );
                    lbRecipient.Visible = true;
                    lbRecipientSummary.Text = String.Format( applyResourceFormatQuote, hostPage.DisplayName( recipients[i].Value ) );
                }
                else
                {
                    lbRecipient.Text = StringsProvider1.GetString( "/common_policy..RecipientIsEither" );
                    lbRecipientSummary.Text = String.Format( applyResourceFormatOR, lbRecipientSummary.Text, hostPage.DisplayName( recipients[i].Value ) );
                }

            }
            lbRecipientSummary.Visible = true;
        }
    }
    #endregion

    #region GetKeyword()

    /// <summary>
    /// Casts the bound item to SimpleCondition, so any other type throws InvalidCastException, and
    /// returns the host's display form of its value.
    /// </summary>
    public string GetKeyword( object s )
    {
        SimpleCondition keyword = ( SimpleCondition ) s;
        return hostPage.DisplayKeyword( keyword.Value );
    }
    #endregion
}
