/*
 * Gives fixed names to five system status codes; the attribute hides the enum from editor
 * completion lists while leaving it fully usable in code.
 */
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Private {
	[EditorBrowsable(EditorBrowsableState.Never)]
	public enum SystemErrors {
		ERROR_SUCCESS                     = 0,
		ERROR_GEN_FAILURE                 = 31,
		ERROR_BUFFER_OVERFLOW             = 111,
		ERROR_INSUFFICIENT_BUFFER         = 122,
		ERROR_MOD_NOT_FOUND               = 126
	}
}
