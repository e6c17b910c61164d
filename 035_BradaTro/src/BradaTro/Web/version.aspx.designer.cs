//------------------------------------------------------------------------------
// Designer half of Version: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

namespace BradaTro.Web {

    public partial class Version {

        /// <summary>
        /// StringsProvider1 control.
        /// </summary>
        protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

        /// <summary>
        /// StringsProvider3 control.
        /// </summary>
        protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider3;

        /// <summary>
        /// txtBuild control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label txtBuild;

        /// <summary>
        /// txtVersion control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label txtVersion;

        /// <summary>
        /// plhRoot control.
        /// </summary>
        protected global::System.Web.UI.WebControls.PlaceHolder plhRoot;
    }
}
