/*
 * Holds the trace category name that Worker and Compressor log under.
 */
namespace WELBETRA.Worker {
	class Globals {
		public static string CATEGORY = "Worker";
	}
}
