/*
 * Lists four SSL start modes, automatic through none, valued 0 to 3.
 */
namespace nsoftware.IPWorksSSL {
	public enum ImapsSSLStartModes {
		sslAutomatic = 0,
		sslImplicit = 1,
		sslExplicit = 2,
		sslNone = 3
	}
}
