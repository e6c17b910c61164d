/*
 * Defines two authentication choices with explicit values 0 and 1.
 */
namespace nsoftware.IPWorksSSL {
	public enum ImapsAuthMechanisms {
		amUserPassword = 0,
		amCRAMMD5 = 1
	}
}
