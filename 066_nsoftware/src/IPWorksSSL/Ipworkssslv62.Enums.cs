using nsoftware.Sys.Internal.Private;

using System.ComponentModel;

namespace nsoftware.IPWorksSSL 
{
  /// <summary>The type of authentication to perform when AuthMechanism is amUserPassword (default).</summary>
  public enum SmtpsAuthMechanisms {
    /// <summary>User/Password authentication</summary>
    amUserPassword = 0,
    /// <summary>CRAM MD5</summary>
    amCRAMMD5 = 1
  }

  /// <summary>The type of firewall.</summary>
  public enum SmtpsFirewallTypes {
    /// <summary>No firewall is used.</summary>
    fwNone = 0,
    /// <summary>Send requests to the FirewallHost even for ports that are normally allowed (such as 80 for http).</summary>
    fwTunnel = 1,
    /// <summary>SOCKS version 4.</summary>
    fwSOCKS4 = 2,
    /// <summary>SOCKS version 5.</summary>
    fwSOCKS5 = 3
  }

  /// <summary>
  /// Message importance. The numeric values are public, so reordering members changes the meaning
  /// of stored or passed integers.
  /// </summary>
  public enum SmtpsImportances {
    /// <summary>Unspecified</summary>
    miUnspecified = 0,
    /// <summary>High</summary>
    miHigh = 1,
    /// <summary>Normal</summary>
    miNormal = 2,
    /// <summary>Low</summary>
    miLow = 3
  }

  /// <summary>The message priority to send.</summary>
  public enum SmtpsPriorities {
    /// <summary>Unspecified</summary>
    epUnspecified = 0,
    /// <summary>Normal</summary>
    epNormal = 1,
    /// <summary>Urgent</summary>
    epUrgent = 2,
    /// <summary>NonUrgent</summary>
    epNonUrgent = 3
  }

  /// <summary>The type of certificate store.</summary>
  public enum SmtpsSSLCertStoreTypes {
    /// <summary>The certificate store is a collection of certificates in the user's registry.</summary>
    sstUser = 0,
    /// <summary>The certificate store is a collection of certificates in the machine's registry.</summary>
    sstMachine = 1,
    /// <summary>The certificate store is a local file containing certificates.</summary>
    sstPFXFile = 2,
    /// <summary>The certificate store is a string representing a PFX or PKCS#12.</summary>
    sstPFXBlob = 3,
    /// <summary>The certificate store is the name of an in-memory certificate containing a PEM-encoded certificate and private key.</summary>
    sstPEMKey = 4
  }
  
  /// <summary>Determines how to initiate an encrypted channel.</summary>
  public enum SmtpsSSLStartModes {
    /// <summary>The component examines the port being connected to and automatically uses the correct mode.</summary>
    sslAutomatic = 0,
    /// <summary>Do SSL right at the start of the connection.</summary>
    sslImplicit = 1,
    /// <summary>Look for `START TLS`. Send the command to start the encryption negotiation.</summary>
    sslExplicit = 2,
    /// <summary>Do not do encryption at all.</summary>
    sslNone = 3
  }

  /// <summary>
  /// Message sensitivity. The same numbering rule applies: existing values must stay fixed.
  /// </summary>
  public enum SmtpsSensitivities {
    /// <summary>Unspecified</summary>
    esUnspecified = 0,
    /// <summary>Personal</summary>
    esPersonal = 1,
    /// <summary>Private</summary>
    esPrivate = 2,
    /// <summary>CompanyConfidential</summary>
    esCompanyConfidential = 3
  }
}

namespace nsoftware.Sys.Internal.Private
{
  /// <exclude />
  [EditorBrowsable(EditorBrowsableState.Never)]
  public enum SystemErrors
  {
    /// <summary>
    /// These values must equal the Windows system error codes, since they are compared with codes
    /// returned by native calls.
    /// </summary>
    ERROR_SUCCESS = 0,
    ERROR_GEN_FAILURE = 31,
    ERROR_BUFFER_OVERFLOW = 111,
    ERROR_INSUFFICIENT_BUFFER = 122,
    ERROR_MOD_NOT_FOUND = 126
  }
}
