/*
 * Supplies retention label names to a Telerik RadComboBox that loads its items on demand. Each
 * items request merges the labels kept in session under "Labels" with the RETENTION tags read from
 * the store. It then adds the next page of at most 60 names and sets a localized status message on
 * the event arguments.
 */
namespace BradaTro.Web
{
    #region Using directives
    using LANDETRO.Common.Web.Localization;
    using BradaTro.Ada.Security;
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Telerik.WebControls;
    #endregion

    public partial class LabelsStreamer : Page
    {
        /// <summary>
        /// On Init
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // The strings provider is initialised before base.OnInit so the localized status texts
            // can be read during the items request.
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();
            base.OnInit(e);
        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void comboRetentionLabels_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            RadComboBox cmb = o as RadComboBox;

            if (o == null) return;

            // The call context is entered before any store access and disposed in the finally
            // block, even when the inner catch has already handled an error.
            AdaCallContext ctx = AdaCallContext.Enter(false);
            try
            {
                //Clear items first
                cmb.Items.Clear();

                try
                {
                    //Get all retention labels first
                    List<string> lstPolicies = Session["Labels"] as List<string>;
                    // When the session holds a list, this variable refers to that same list, so
                    // the tag values added below also remain in the session list.
                    if (lstPolicies == null) lstPolicies = new List<string>();

                    global::Store.Core.EmailMessageRetrieval emr = new global::Store.Core.EmailMessageRetrieval();
                    global::Store.Dal.Elements.Tag[] arrAll;
                    global::Store.Dal.Elements.TagsCollection outChildren;

                    //Audit view tags all
                    using (AuditWrapper aw = new AuditWrapper(Context, ViewState, false))
                    {
                        arrAll = emr.ListAllTags(null, "RETENTION", global::Store.Dal.Elements.TagType.None, out outChildren);
                    }

                    // Adds each tag value not already in the list and skips tags named SPAM in any
                    // letter case; new values are appended after the existing ones.
                    foreach (global::Store.Dal.Elements.Tag t in arrAll)
                        if (!lstPolicies.Contains(t.Value)
                            && !t.Name.Equals("SPAM", StringComparison.InvariantCultureIgnoreCase))
                            lstPolicies.Add(t.Value);

                    const int ItemsPerRequest = 60;
                    int itemOffset = e.NumberOfItems;
                    // For example, with 150 labels and 60 items already in the combo, indexes 60
                    // to 119 are added; the next request adds 120 to 149, because the end is
                    // capped by the list count.
                    int endOffset = Math.Min(itemOffset + ItemsPerRequest, lstPolicies.Count);

                    for (int i = itemOffset; i < endOffset; i++)
                    {
                        RadComboBoxItem item = new RadComboBoxItem(lstPolicies[i]);
                        cmb.Items.Add(item);
                    }

                    if (lstPolicies.Count > 0)
                        e.Message = string.Format(StringsProvider1.GetString(this, "FormatItems1OfXOutOFY"),
                            endOffset.ToString(), arrAll.Length.ToString());
                    else
                        e.Message = StringsProvider1.GetString(this, "NoMatch");
                }
                catch (Exception ex)
                {
                    e.Message = string.Format(StringsProvider1.GetString(this, "FORMATError"), ex.Message);
                }
            }
            finally { if (ctx != null) ctx.Dispose(); }
        }
    }
}
