/*
 * Value type holding a group's ID, numeric token and two names.
 */
namespace BradaTro.Ada.DE
{
	public struct Group {
		public string ID;
		public int PrimaryGroupToken;
		public string GroupName;
		public string DisplayName;
	}
}
