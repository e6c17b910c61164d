namespace Mar5UI.UserControls
{
    public partial class audit_useraudittrail_searchresults
    {
        protected global::System.Web.UI.WebControls.PlaceHolder phScripts;
        protected global::System.Web.UI.WebControls.PlaceHolder phFilterSortingMenu;
        protected global::System.Web.UI.WebControls.PlaceHolder phAnimatedSortFilter;
        protected global::System.Web.UI.WebControls.Image imgStaticSortFilter;
        protected global::System.Web.UI.WebControls.PlaceHolder phAnimatedPrint;
        protected global::System.Web.UI.WebControls.Image imgStaticPrint;
        protected global::System.Web.UI.WebControls.ImageButton imgGrpByUser;
        protected global::System.Web.UI.WebControls.ImageButton imgGrpByDate;
        protected global::Telerik.WebControls.RadComboBox comboFilterList;
        protected global::Telerik.WebControls.RadComboBox comboFilterDateList;
        protected global::System.Web.UI.WebControls.PlaceHolder plhDateCondition;
        protected global::Telerik.WebControls.RadDatePicker txtDate;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl imgCalendar;
        protected global::Telerik.WebControls.RadComboBox comboFilterUser;
        protected global::Telerik.WebControls.RadComboBox comboFilterConfigSection;
        protected global::Telerik.WebControls.RadComboBox comboSortBy;
        protected global::Telerik.WebControls.RadComboBox comboOrder;
        protected global::System.Web.UI.WebControls.Button btnApplySortingFiltering;
        protected global::Telerik.WebControls.RadAjaxPanel RadAjaxPanelFiltering;
        protected global::Telerik.WebControls.RadGrid RadUserAuditTrailResultsGrid;
    }
}
