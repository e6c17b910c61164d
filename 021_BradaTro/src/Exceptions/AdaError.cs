/*
 * Error codes whose numbers become event IDs and whose names become localized message keys in
 * AdaException.
 */
namespace BradaTro.Exceptions;

public enum AdaError
{
    Empty = 0,
    Unknown = 7101,
    AuthenticationFailed = 7102,
    ConfigurationFailed = 7103,
    EncryptionFailed = 7104,
    DirectoryFailed = 7105
}
