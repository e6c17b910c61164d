/*
 * Lists five certificate store kinds with fixed values 0 through 4.
 */
namespace nsoftware.IPWorksSSL {
	public enum ImapsSSLCertStoreTypes {
		sstUser = 0,
		sstMachine = 1,
		sstPFXFile = 2,
		sstPFXBlob = 3,
		sstPEMKey = 4
	}
}
