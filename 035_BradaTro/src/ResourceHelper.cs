/*
 * Turns resource keys into localized text for pages and controls. Every lookup goes through
 * GetString, which creates, initializes and disposes a new StringsProvider on each call. None of
 * the properties cache their value, so each read queries the provider again. The nested MailHelper
 * and Common classes group keys by area. Common also sets localized captions and tooltips on
 * Telerik calendars and grids, and replaces empty strings with a localized not-available text.
 */
using System;
using Telerik.WebControls;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANDETRO.Common.Web.Localization ;
using BradaTro.Ada.Elements;
using BradaTro.Ada.Services;
using BradaTro.Web;

public static class ResourceHelper
{
   #region Common

    /// <summary>
    /// Each read-only text property below wraps one fixed key, and its value comes back from
    /// GetString on every read.
    /// </summary>
    public static string GetNoRecordsText
    {
        get
        {
            return ResourceHelper.GetString("/common_results.lblNoRecords");
        }
    }

    public static string GetCommonPolicyNoKeywords
    {
        get { return ResourceHelper.GetString("/common_policy..NoKewordsFound"); }
    }

    public static string GetCommonPolicyBtnDeleteToolTip
    {
        get { return ResourceHelper.GetString("/common_policy..DeleteTooltip"); }
    }

    public static string GetSortFilterTitle
    {
        get { return ResourceHelper.GetString("/common_auditing.SortFilter.Title"); }
    }

    public static string GetPrintPreviewTitle
    {
        get { return ResourceHelper.GetString("/common_auditing.PrintPreview.Title"); }
    }

    public static string GetFilterBy
    {
        get { return ResourceHelper.GetString("/common_auditing..FilterBy"); }
    }

    public static string GetSortBy
    {
        get { return ResourceHelper.GetString("/common_auditing..SortBy"); }
    }

    public static string GetApplySortingFiltering
    {
        get { return ResourceHelper.GetString("/common_auditing..ApplySortingFiltering"); }
    }

    /// <summary>
    /// The provider is created for this one call and is disposed by the using block once the string
    /// is returned; BeginInit and EndInit run first so it is ready for the lookup.
    /// </summary>
    public static string GetString(string key)
    {
        using (StringsProvider sp = new StringsProvider())
        {
            sp.BeginInit();
            sp.EndInit();
            return sp.GetString(key);
        }
    }

    /// <summary>
    /// Follows the same lifecycle as GetString(key), but passes the control together with the key
    /// to the provider's two-argument lookup.
    /// </summary>
    public static string GetString(Control control, string key)
    {
        using (StringsProvider sp = new StringsProvider())
        {
            sp.BeginInit();
            sp.EndInit();
            return sp.GetString(control, key);
        }
    }
   #endregion Common


    #region Combobox

    /// <summary>
    /// Replaces any existing items with one item per key, in array order, each showing its key's
    /// localized text; the items get text only, with no separate value. An empty array leaves the
    /// combo empty.
    /// </summary>
    public static void ComboAssignLocalisedStrings(RadComboBox combo, string[] arrItems)
    {
        combo.Items.Clear();
        for (int i = 0; i < arrItems.Length; i++)
        {
            combo.Items.Add(new RadComboBoxItem(GetString(arrItems[i])));
        }
    }
   #endregion Combobox

    public static class MailHelper
    {
        /// <summary>
        /// Message texts for mailbox existence checks, each fetched again on every read.
        /// </summary>
        public static string MailBoxDoesNotExists
        {
            get { return ResourceHelper.GetString("/MailHelper..MailBoxDoesNotExists"); }
        }
        public static string MailBoxAlreadyExists
        {
            get { return ResourceHelper.GetString("/MailHelper..MailBoxAlreadyExists"); }
        }
    }

    public static class Common
    {        
        #region CalendarLocalisations

        //All the Rad Calendars have the same Text assignment
        //(i.e. Ok, Cancel and Today), so we create a general
        //method
        public static void SetRADCalendarFastNavigationText(RadCalendar cal)
        {
            // Each caption is a separate GetString call, so three providers are created for each
            // calendar.
            cal.FastNavigationSettings.TodayButtonCaption = ResourceHelper.GetString("/Common..CalendarToday");
            cal.FastNavigationSettings.OkButtonCaption = ResourceHelper.GetString("/Common..CalendarOK");
            cal.FastNavigationSettings.CancelButtonCaption = ResourceHelper.GetString("/Common..CalendarCancel"); 
        }
        #endregion


        #region RadGrid

        //Assign the Grid's expand/collapse tooltips
        public static void SetGridExpandCollapseTT(RadGrid grd)
        {
            // Only the hierarchy expand and collapse tooltips are set; other grid texts stay as
            // they are.
            grd.HierarchySettings.ExpandTooltip = ResourceHelper.GetString("/Common..Expand");
            grd.HierarchySettings.CollapseTooltip = ResourceHelper.GetString("/Common..Collapse");
        }
        #endregion

        #region AboutBox privates

        /// <summary>
        /// Returned as the raw localized string; any formatting is left to the caller.
        /// </summary>
        public static string LANDETROMailArchiverVersionBuildFormat
        {
            get
            {
                return ResourceHelper.GetString("/Common..LANDETROMailArchiverVersionBuildFormat");
            }
        }
        #endregion

        /// <summary>
        /// Returns a string if it's valid, else returns the localized NA text
        /// </summary>
        /// <param name="str">An input string</param>
        /// <returns>LocalizeText if string is empty else text</returns>
        public static string SetNAifNullOrEmpty(string str)
        {
            string strOut;

            // IsNullOrEmpty treats only null and "" as missing: " " is returned unchanged, while
            // null gives the localized NA text.
            if (String.IsNullOrEmpty(str))
            {
                strOut = NA;
            }
            else
            {
                strOut = str;
            }

            return strOut;
        }

        #region GENERAL const

        /// <summary>
        /// SetNAifNullOrEmpty relies on this value, so changing this key changes how every empty
        /// value is shown.
        /// </summary>
        public static string NA
        {
            get { return ResourceHelper.GetString("/common..NA"); }
        }

        public static string Empty
        {
            get { return ResourceHelper.GetString("/common..Empty"); }
        }

        /// <summary>
        /// MBFormat, KBFormat and bytesFormat return the raw localized format strings; the caller
        /// does any formatting.
        /// </summary>
        public static string MBFormat
        {
            get { return ResourceHelper.GetString("/common..MBFormat"); }
        }

        public static string KBFormat
        {
            get { return ResourceHelper.GetString("/common..KBFormat"); }
        }

        public static string bytesFormat
        {
            get { return ResourceHelper.GetString("/common..bFormat"); }
        }

        /// <summary>
        /// Folder display names for sent items, inbox and deleted items, each looked up again on
        /// every read.
        /// </summary>
        public static string SentItems
        {
            get { return ResourceHelper.GetString("/Common..SentItems"); }
        }

        public static string Inbox
        {
            get { return ResourceHelper.GetString("/Common..Inbox"); }
        }

        public static string Deleted
        {
            get { return ResourceHelper.GetString("/Common..Deleted"); }
        }

        public static string DisplayNameFormat
        {
            get { return ResourceHelper.GetString("/common..DisplayNameFormat"); }
        }

        public static string ErrorFormat
        {
            get { return ResourceHelper.GetString("/common..ErrorFormat"); }
        }

        public static string ErrorUnknownFormat
        {
            get { return ResourceHelper.GetString("/common..ErrorUnknownFormat"); }
        }

        public static string InvalidID
        {
            get { return ResourceHelper.GetString("/common..InvalidID"); }
        }
        public static string ErrorInvalidConnectionGuid
        {
            get { return ResourceHelper.GetString("/common..ErrorInvalidConnectionGuid"); }
        }
        #endregion
    }
}
