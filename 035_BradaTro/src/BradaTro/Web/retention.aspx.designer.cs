//------------------------------------------------------------------------------
// Designer half of Retention: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

namespace BradaTro.Web {

    public partial class Retention {

        /// <summary>
        /// StringsProvider1 control.
        /// </summary>
        protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        /// <summary>
        /// StringsProvider2 control.
        /// </summary>
        protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider2;

        /// <summary>
        /// StringsProvider3 control.
        /// </summary>
        protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

        /// <summary>
        /// btnAdd control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnAdd;

        /// <summary>
        /// btnAddSPAMPolicy control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnAddSPAMPolicy;

        /// <summary>
        /// chkHoldRetention control.
        /// </summary>
        protected global::System.Web.UI.WebControls.CheckBox chkHoldRetention;

        /// <summary>
        /// gridRules control.
        /// </summary>
        protected global::Telerik.WebControls.RadGrid gridRules;

        /// <summary>
        /// postBackButton control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button postBackButton;
    }
}
