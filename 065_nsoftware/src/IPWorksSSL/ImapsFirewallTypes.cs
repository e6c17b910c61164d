/*
 * Lists four firewall choices, from none through SOCKS5, valued 0 to 3.
 */
namespace nsoftware.IPWorksSSL {
	public enum ImapsFirewallTypes {
		fwNone = 0,
		fwTunnel = 1,
		fwSOCKS4 = 2,
		fwSOCKS5 = 3
	}
}
