//------------------------------------------------------------------------------
// Designer half of Navigation: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

namespace BradaTro.Web {

    public partial class Navigation {

        /// <summary>
        /// RadTreeView1 control.
        /// </summary>
        protected global::Telerik.WebControls.RadTreeView RadTreeView1;

        /// <summary>
        /// StringsProvider1 control.
        /// </summary>
        protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        /// <summary>
        /// txtWelcomeUser control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label txtWelcomeUser;

        /// <summary>
        /// txtWelcomeUser2 control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label txtWelcomeUser2;
    }
}
