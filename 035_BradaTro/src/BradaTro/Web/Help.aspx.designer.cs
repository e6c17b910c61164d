//------------------------------------------------------------------------------
// Designer half of Help: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

namespace BradaTro.Web {

    public partial class Help {

        /// <summary>
        /// HelpContentFrame control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl HelpContentFrame;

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
    }
}
