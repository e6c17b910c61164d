using System;

namespace BradaTro.Ada.Services
{
	[Serializable]
	public enum ExLocationType
	{
		Mailbox,
		PublicFolder
	}
}
