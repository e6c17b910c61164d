// Stands in for Redemption's native IRDOSession COM interface (Redemption.dll, a Windows-only
// MAPI wrapper that cannot be had here). MailConverter only keeps a pointer to the session; with
// MsgKit doing the conversion no session is ever opened, so the pointer stays null.
namespace Redemption
{
	/// <summary>
	/// Opaque native session type; never instantiated.
	/// </summary>
	public struct IRDOSession
	{
	}
}
