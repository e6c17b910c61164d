//------------------------------------------------------------------------------
// Designer half of auditing_configmanagement_printview: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

namespace BradaTro.Web {

    public partial class auditing_configmanagement_printview {

        /// <summary>
        /// StringsProvider1 control.
        /// </summary>
        protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        /// <summary>
        /// phErrorMsg control.
        /// </summary>
        protected global::System.Web.UI.WebControls.PlaceHolder phErrorMsg;

        /// <summary>
        /// lblErrorMsg control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblErrorMsg;

        /// <summary>
        /// Audit_configmanagement_searchresults1 control.
        /// </summary>
        protected global::BradaTro.Web.UserControls.audit_configurationmanagement_searchresults Audit_configmanagement_searchresults1;
    }
}
