//------------------------------------------------------------------------------
// Designer half of LabelsStreamer: the markup that declared these controls is not in the repository;
// the fields are the ones the code-behind uses, typed from that use.
//------------------------------------------------------------------------------

namespace BradaTro.Web {

    public partial class LabelsStreamer {

        /// <summary>
        /// StringsProvider1 control.
        /// </summary>
        protected global::LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
    }
}
