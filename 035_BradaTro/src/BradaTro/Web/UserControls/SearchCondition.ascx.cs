/*
 * Renders one search condition row: a field dropdown chooses which of four input panels (text,
 * date, size, folder) is shown. The row converts between those inputs and Search.Query option
 * objects. The FieldOption, RangeOption and FolderPath setters load an option into the inputs,
 * record the field in ViewState and refresh panel visibility. Their getters lazily build an option
 * from the inputs for the stored field and cache it for the request. DataBind must fill the
 * dropdowns before an option is loaded, and comboFields_SelectedIndexChanged carries typed text or
 * a date range over to a newly chosen field.
 */
using System;
using System.Configuration;
using System.Globalization;

using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace BradaTro.Web.UserControls
{
    public class SearchCondition : UserControl
    {
        #region Members

        private const string _cat = "searchcondition";

        protected DropDownList comboFields;
        protected PlaceHolder plhTextCondition;
        protected HtmlInputText txtText;
        protected HtmlGenericControl imgHelp;
        protected PlaceHolder plhFolderCondition;
        protected HtmlInputText txtFolder;
        protected HtmlGenericControl imgTree;
        protected PlaceHolder plhDateCondition;
        protected HtmlSelect comboDateCondition;
        protected Telerik.WebControls.RadDatePicker txtDate;
        protected HtmlGenericControl imgCalendar;
        protected PlaceHolder plhNumericCondition;
        protected DropDownList comboNumericCondition;
        protected HtmlInputText txtNumeric;
        protected LinkButton hlRemove;
        protected HtmlGenericControl imgRemove;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        /// <summary>
        /// Selects the input panel UpdatePannels shows; None shows no panel, and both folder kinds
        /// share one panel.
        /// </summary>
        public enum FieldType
        {
            None,
            Text,
            Date,
            Numeric,
            Folder,
            FolderSubFolder
        }

        /// <summary>
        /// The names of these values are the field dropdown's item values, which Enum.Parse reads
        /// back and ViewState stores.
        /// </summary>
        public enum SearchField
        {
            Subject,
            Sender,
            Recipient,
            SentDate,
            ReceivedDate,
            Size,
            MessageID,
            Body,
            Folder,
            FolderSubfolders
        }

        /// <summary>
        /// Held as long but set to int.MaxValue; the RangeOption setter treats a size range ending
        /// at or beyond it as a "greater than" condition.
        /// </summary>
        private long MaxMessageSize = int.MaxValue;

        /// <summary>
        /// Replaced in OnInit by the MaxSearchDate and MinSearchDate app settings when those are
        /// set; the RangeOption setter compares range ends against them to tell "before" and
        /// "after" from an exact day.
        /// </summary>
        private DateTime MaxMessageDate = DateTime.MaxValue;
        private DateTime MinMessageDate = DateTime.MinValue;
        /// <summary>
        /// Set only by the option setters within the current request and read by UpdatePannels; it
        /// is not kept in ViewState.
        /// </summary>
        private FieldType fieldType;
        /// <summary>
        /// Caches for the lazy getters; while a cache is null, the next read rebuilds it from the
        /// inputs.
        /// </summary>
        private global::Search.Query.FieldOpt fieldOption;
        private bool isFirstItem;
        private global::Search.Query.RangeFieldOpt rangeOption;
        private FolderOpt folderPath = null;

        /// <summary>
        /// Backed by ViewState so the flag survives postbacks; it reads false until first set.
        /// </summary>
        public bool IsFirstItem
        {
            get
            {
                if (ViewState["IsFirstItem"] != null)
                {
                    isFirstItem = (bool)ViewState["IsFirstItem"];
                }

                return isFirstItem;
            }
            set
            {
                ViewState["IsFirstItem"] = value;
                isFirstItem = value;
            }
        }

        /// <summary>
        /// The field this row represents, kept in ViewState across postbacks; it reads as Subject
        /// until first set.
        /// </summary>
        public SearchField StoredSearchFieldType
        {
            get
            {
                if (ViewState["type"] != null)
                {
                    return (SearchField)ViewState["type"];
                }

                return SearchField.Subject;
            }
            set
            {
                ViewState["type"] = value;
            }
        }

        public FolderOpt FolderPath
        {
            get
            {
                // Built only for the two folder fields, from the folder text box; passing true as
                // the second argument includes subfolders. Any other field leaves this null.
                if (folderPath == null)
                {
                    switch (StoredSearchFieldType)
                    {
                        case SearchField.Folder:
                            folderPath = new FolderOpt(txtFolder.Value);
                            break;
                        case SearchField.FolderSubfolders:
                            folderPath = new FolderOpt(txtFolder.Value, true);
                            break;
                    }
                }

                return folderPath;
            }
            set
            {
                folderPath = value;

                // Assigning null only clears the cache and leaves the inputs as they are.
                if (value == null) return;

                // boolSearchSubFolders chooses between the two folder dropdown entries and field
                // kinds.
                if (folderPath.boolSearchSubFolders)
                {
                    comboFields.SelectedValue = SearchField.FolderSubfolders.ToString();
                    StoredSearchFieldType = SearchField.FolderSubfolders;
                    fieldType = FieldType.FolderSubFolder;
                }
                else
                {
                    comboFields.SelectedValue = SearchField.Folder.ToString();
                    StoredSearchFieldType = SearchField.Folder;
                    fieldType = FieldType.Folder;
                }

                txtFolder.Value = folderPath.strFolderPath;
                UpdatePannels();
            }
        }

        public global::Search.Query.FieldOpt FieldOption
        {
            get
            {
                // Maps each text field to its query field name and takes the query from the text
                // box; date, size and folder fields leave this null.
                if (fieldOption == null)
                {
                    switch (StoredSearchFieldType)
                    {
                        case SearchField.Body:
                            fieldOption = new global::Search.Query.FieldOpt("body", "");
                            break;
                        case SearchField.MessageID:
                            fieldOption = new global::Search.Query.FieldOpt("msgid", "");
                            break;
                        case SearchField.Sender:
                            fieldOption = new global::Search.Query.FieldOpt("sender", "");
                            break;
                        case SearchField.Recipient:
                            fieldOption = new global::Search.Query.FieldOpt("to", "");
                            break;

                        case SearchField.Subject:
                            fieldOption = new global::Search.Query.FieldOpt("subject", "");
                            break;
                    }

                    if (fieldOption != null)
                    {
                        fieldOption.query = txtText.Value;
                    }
                }
                return fieldOption;
            }

            set
            {
                fieldOption = value;

                if (value == null) return;

                // Reverses the getter's name mapping. An unknown name leaves the dropdown and
                // stored field unchanged but still shows the text panel with the query.
                switch (fieldOption.fieldname)
                {
                    case "body":
                        comboFields.SelectedValue = SearchField.Body.ToString();
                        StoredSearchFieldType = SearchField.Body;
                        break;
                    case "subject":
                        comboFields.SelectedValue = SearchField.Subject.ToString();
                        StoredSearchFieldType = SearchField.Subject;
                        break;
                    case "sender":
                        comboFields.SelectedValue = SearchField.Sender.ToString();
                        StoredSearchFieldType = SearchField.Sender;
                        break;
                    case "to":
                        comboFields.SelectedValue = SearchField.Recipient.ToString();
                        StoredSearchFieldType = SearchField.Recipient;
                        break;
                    case "msgid":
                        comboFields.SelectedValue = SearchField.MessageID.ToString();
                        StoredSearchFieldType = SearchField.MessageID;
                        break;
                }

                fieldType = FieldType.Text;
                txtText.Value = fieldOption.query;

                UpdatePannels();
            }
        }

        public global::Search.Query.RangeFieldOpt RangeOption
        {
            get
            {
                // Dates start as tick 0 up to now, and size as 1024 up to MaxMessageSize; the
                // condition dropdowns below overwrite these, and a condition matching no case
                // keeps them.
                if (rangeOption == null)
                {
                    switch (StoredSearchFieldType)
                    {
                        case SearchField.SentDate:
                            rangeOption = new global::Search.Query.RangeFieldOpt("sentdate", 0, DateTime.Now.Ticks);
                            break;
                        case SearchField.ReceivedDate:
                            rangeOption = new global::Search.Query.RangeFieldOpt("recvdate", 0, DateTime.Now.Ticks);
                            break;
                        case SearchField.Size:
                            rangeOption = new global::Search.Query.RangeFieldOpt("msgsize", 1024, MaxMessageSize);
                            break;
                    }

                    if (rangeOption != null)
                    {
                        if (StoredSearchFieldType == SearchField.SentDate || StoredSearchFieldType == SearchField.ReceivedDate)
                        {
                            switch (comboDateCondition.Value)
                            {
                                // "=" covers the whole selected day: from its midnight to one
                                // millisecond before the next midnight.
                                case "=":
                                    rangeOption.start = txtDate.SelectedDate.Ticks;
                                    rangeOption.end = txtDate.SelectedDate.AddDays(1).AddMilliseconds(-1).Ticks;
                                    break;
                                // "<" ends one millisecond before the selected date, and ">"
                                // starts at the following day, so the chosen day belongs to
                                // neither.
                                case "<":
                                    rangeOption.start = 0;
                                    rangeOption.end = txtDate.SelectedDate.AddMilliseconds(-1).Ticks;
                                    break;
                                case ">":
                                    rangeOption.start = txtDate.SelectedDate.AddDays(1).Ticks;
                                    rangeOption.end = MaxMessageDate.Ticks;
                                    break;
                            }
                        }
                    }

                    if (rangeOption != null && StoredSearchFieldType == SearchField.Size)
                    {
                        int val;
                        // Text that is not a number parses to 0, and the box is rewritten with the
                        // parsed value.
                        int.TryParse(txtNumeric.Value, out val);
                        txtNumeric.Value = val.ToString();
                        // The number is taken as kilobytes, widened by half a kilobyte on each
                        // side. For 5, fromVal is 4608 and toVal is 5631, so "=" gives 4608..5631,
                        // "<" gives 0..4607 and ">" gives 5632..MaxMessageSize.
                        int fromVal = (int)Math.Round((val * 1024.0 - 512), MidpointRounding.AwayFromZero);
                        int toVal = (int)Math.Round((val * 1024.0 + 512 - 1), MidpointRounding.AwayFromZero);

                        switch (comboNumericCondition.SelectedValue)
                        {
                            case "=":
                                rangeOption.start = fromVal;
                                rangeOption.end = toVal;
                                break;
                            case "<":
                                rangeOption.start = 0;
                                rangeOption.end = fromVal - 1;
                                break;
                            case ">":
                                rangeOption.start = toVal + 1;
                                rangeOption.end = MaxMessageSize;
                                break;
                        }
                    }
                }
                return rangeOption;
            }

            set
            {
                rangeOption = value;

                // Assigning null only clears the cache and leaves the inputs as they are.
                if (value == null) return;

                switch (rangeOption.fieldname)
                {
                    case "sentdate":
                    case "recvdate":

                        fieldType = FieldType.Date;

                        // A range starting at or before MinMessageDate shows as "<" the day after
                        // its end, undoing the getter's minus one millisecond. A range reaching
                        // MaxMessageDate shows as ">" the day before its start. Any other range
                        // shows its start with "=".
                        if (rangeOption.start <= MinMessageDate.Ticks)
                        {
                            txtDate.SelectedDate = (new DateTime(rangeOption.end)).AddMilliseconds(1);
                            comboDateCondition.Value = "<";
                        }
                        else
                        {
                            if (rangeOption.end >= MaxMessageDate.Ticks)
                            {
                                txtDate.SelectedDate = (new DateTime(rangeOption.start)).AddDays(-1);
                                comboDateCondition.Value = ">";
                            }
                            else
                            {
                                txtDate.SelectedDate = new DateTime(rangeOption.start);
                                comboDateCondition.Value = "=";
                            }
                        }

                        if (rangeOption.fieldname == "sentdate")
                        {
                            comboFields.SelectedValue = SearchField.SentDate.ToString();
                            StoredSearchFieldType = SearchField.SentDate;
                        }
                        else
                        {
                            comboFields.SelectedValue = SearchField.ReceivedDate.ToString();
                            StoredSearchFieldType = SearchField.ReceivedDate;
                        }

                        break;
                    case "msgsize":

                        comboFields.SelectedValue = SearchField.Size.ToString();
                        StoredSearchFieldType = SearchField.Size;
                        fieldType = FieldType.Numeric;

                        // Reverses the getter's kilobyte arithmetic, so 5 KB round-trips. For "<",
                        // end 4607 / 1024 rounds to 4, plus 1 gives 5. For ">", start 5632 / 1024
                        // is 5.5, rounded away from zero to 6, minus 1 gives 5. For "=", start
                        // 4608 / 1024 is 4.5, rounded to 5.
                        if (rangeOption.start == 0)
                        {
                            txtNumeric.Value = ((int)Math.Round(rangeOption.end / 1024.0, MidpointRounding.AwayFromZero) + 1).ToString();
                            comboNumericCondition.SelectedValue = "<";
                        }
                        else if (rangeOption.end >= MaxMessageSize)
                        {
                            txtNumeric.Value =
                                ((int)Math.Round(rangeOption.start / 1024.0, MidpointRounding.AwayFromZero) - 1).
                                    ToString();
                            comboNumericCondition.SelectedValue = ">";
                        }
                        else
                        {
                            txtNumeric.Value = ((int)Math.Round(rangeOption.start / 1024.0, MidpointRounding.AwayFromZero)).ToString();
                            comboNumericCondition.SelectedValue = "=";
                        }
                        break;
                }

                UpdatePannels();
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The strings provider is initialised first, and the four icon tooltips are then looked up
        /// from it by control.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //lets get our string from the control
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();

            base.OnInit(e);

            imgRemove.Attributes["title"] = this.StringsProvider1.GetString(imgRemove, "");
            imgCalendar.Attributes["title"] = this.StringsProvider1.GetString(imgCalendar, "");
            imgHelp.Attributes["title"] = this.StringsProvider1.GetString(imgHelp, "");
            imgTree.Attributes["title"] = this.StringsProvider1.GetString(imgTree, "");

            global::ResourceHelper.Common.SetRADCalendarFastNavigationText(txtDate.Calendar);

            // Missing or empty settings keep the DateTime extremes; a value DateTime.Parse cannot
            // read throws during init.
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["MaxSearchDate"]))
            {
                MaxMessageDate = DateTime.Parse(ConfigurationManager.AppSettings["MaxSearchDate"]);
            }
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["MinSearchDate"]))
            {
                MinMessageDate = DateTime.Parse(ConfigurationManager.AppSettings["MinSearchDate"]);
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            //No Logic in here please
        }

        //update the dropdowns
        public override void  DataBind()
        {
            // Rebuilds all three dropdowns with localized labels. Field items carry SearchField
            // names, and condition items carry "=", "<" and ">", which the option getters and
            // setters switch on. Call this before loading an option so the setters find the items
            // they select.
            comboFields.Items.Clear();
            comboFields.Items.Add(new ListItem(StringsProvider1.GetString(comboFields, "Subject"),
                                                SearchField.Subject.ToString()));
            comboFields.Items.Add(new ListItem(StringsProvider1.GetString(comboFields, "Sender"),
                                                SearchField.Sender.ToString()));
            comboFields.Items.Add(new ListItem(StringsProvider1.GetString(comboFields, "Recipient"),
                                                SearchField.Recipient.ToString()));
            comboFields.Items.Add(new ListItem(StringsProvider1.GetString(comboFields, "SentDate"),
                                                SearchField.SentDate.ToString()));
            comboFields.Items.Add(new ListItem(StringsProvider1.GetString(comboFields, "ReceivedDate"),
                                                SearchField.ReceivedDate.ToString()));
            comboFields.Items.Add(new ListItem(StringsProvider1.GetString(comboFields, "Size"),
                                                SearchField.Size.ToString()));
            comboFields.Items.Add(new ListItem(StringsProvider1.GetString(comboFields, "MessageID"),
                                                SearchField.MessageID.ToString()));
            // The "WholeEmail" label is bound to the Body field.
            comboFields.Items.Add(new ListItem(StringsProvider1.GetString(comboFields, "WholeEmail"),
                                                SearchField.Body.ToString()));

            comboFields.Items.Add(new ListItem(StringsProvider1.GetString(comboFields, "Folder"),
                                                SearchField.Folder.ToString()));

            comboFields.Items.Add(new ListItem(StringsProvider1.GetString(comboFields, "FolderSubFolders"),
                                                SearchField.FolderSubfolders.ToString()));

            comboDateCondition.Items.Clear();

            comboDateCondition.Items.Add(new ListItem(StringsProvider1.GetString(comboDateCondition, "ISEXACTLY"), "="));
            comboDateCondition.Items.Add(new ListItem(StringsProvider1.GetString(comboDateCondition, "ISBEFORE"), "<"));
            comboDateCondition.Items.Add(new ListItem(StringsProvider1.GetString(comboDateCondition, "ISAFTER"), ">"));

            comboNumericCondition.Items.Clear();
            comboNumericCondition.Items.Add(new ListItem(StringsProvider1.GetString(comboNumericCondition, "ISEXACTLY"), "="));
            comboNumericCondition.Items.Add(new ListItem(StringsProvider1.GetString(comboNumericCondition, "ISSMALLERTHAN"), "<"));
            comboNumericCondition.Items.Add(new ListItem(StringsProvider1.GetString(comboNumericCondition, "ISGREATERTHAN"), ">"));

            base.DataBind();
        }

        protected void UpdatePannels()
        {
            // Hides all four panels, then shows only the one for fieldType.
            plhDateCondition.Visible = false;
            plhNumericCondition.Visible = false;
            plhTextCondition.Visible = false;
            plhFolderCondition.Visible = false;

            switch (fieldType)
            {
                case FieldType.Text:
                    plhTextCondition.Visible = true;
                    break;
                case FieldType.Date:
                    plhDateCondition.Visible = true;
                    break;
                case FieldType.Numeric:
                    plhNumericCondition.Visible = true;
                    break;
                case FieldType.Folder:
                    plhFolderCondition.Visible = true;
                    break;
                case FieldType.FolderSubFolder:
                    plhFolderCondition.Visible = true;
                    break;
            }
        }

        protected void comboFields_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Defaults to carry over: an empty query, and a range from tick 0 to today's midnight,
            // obtained by parsing today's short date string.
            string query = "";
            long startDate = 0;
            long endDate = DateTime.Parse(DateTime.Now.ToShortDateString()).Ticks;

            SearchField fieldType;

            // For a previous text field, reading FieldOption builds it from the text box, so the
            // typed text is captured before the options are cleared.
            if (FieldOption != null)
            {
                query = FieldOption.query;
            }

            switch (StoredSearchFieldType)
            {
                case SearchField.Subject:
                case SearchField.Sender:
                case SearchField.Recipient:
                case SearchField.MessageID:
                case SearchField.Body:
                case SearchField.Folder:
                case SearchField.FolderSubfolders:

                    if (FieldOption != null)
                    {
                        query = FieldOption.query;
                    }
                    break;
                case SearchField.SentDate:
                case SearchField.ReceivedDate:
                    // Builds the range from the date picker and condition of the previous date
                    // field, so the same range moves to the other date field.
                    if (RangeOption != null)
                    {
                        startDate = RangeOption.start;
                        endDate = RangeOption.end;
                    }

                    break;
            }

            // Clears both caches so the setters below start fresh; the null assignments return
            // before touching any control.
            FieldOption = null;
            RangeOption = null;

            fieldType = (SearchField)Enum.Parse(typeof(SearchField), comboFields.SelectedValue);

            switch (fieldType)
            {
                case SearchField.Body:

                    FieldOption = new global::Search.Query.FieldOpt("body", query);
                    break;
                case SearchField.MessageID:

                    FieldOption = new global::Search.Query.FieldOpt("msgid", query);
                    break;
                case SearchField.Sender:

                    FieldOption = new global::Search.Query.FieldOpt("sender", query);
                    break;
                case SearchField.Recipient:

                    FieldOption = new global::Search.Query.FieldOpt("to", query);
                    break;
                case SearchField.Subject:

                    FieldOption = new global::Search.Query.FieldOpt("subject", query);
                    break;
                case SearchField.SentDate:
                    // With no previous date range, the start is 0, which the setter shows as "<"
                    // just after today's midnight; a range from the other date field keeps its
                    // condition and date.
                    RangeOption = new global::Search.Query.RangeFieldOpt("sentdate", startDate, endDate);
                    break;
                case SearchField.ReceivedDate:
                    RangeOption = new global::Search.Query.RangeFieldOpt("recvdate", startDate, endDate);
                    break;
                case SearchField.Size:
                    // The setter shows this default as ">" 1024: 1049088 / 1024 is 1024.5, rounded
                    // away from zero to 1025, minus 1.
                    RangeOption = new global::Search.Query.RangeFieldOpt("msgsize", 1049088, MaxMessageSize);
                    break;
                case SearchField.Folder:
                    // The text query captured from the previous field becomes the folder path.
                    FolderPath = new FolderOpt(query, false);
                    break;
                case SearchField.FolderSubfolders:
                    FolderPath = new FolderOpt(query, true);
                    break;
            }

            // Records the newly selected field in ViewState so later reads of the lazy getters
            // build options for it.
            StoredSearchFieldType = (SearchField)Enum.Parse(typeof(SearchField), comboFields.SelectedValue);
        }




        #endregion
    }
}
