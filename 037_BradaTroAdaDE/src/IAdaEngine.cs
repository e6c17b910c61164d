/*
 * Declares lookups of people and groups by query, ID, name, email or name prefix, plus group
 * membership queries and password authentication that returns a string.
 */
namespace BradaTro.Ada.DE {
public interface IAdaEngine {
	Person[] FindPerson(string sQuery);
	Person OpenPerson(string sID);
	Group[] GetGroupsOfUser(Person person);
	Group[] FindGroup(string sQuery);
	Group OpenGroup(string sID);
	Person[] GetGroupMembers(Group group);
	Person[] ResolveEmail(string sEmail);
	Person ResolveUser(string sUserName);
	Group ResolveGroup(string sGroupName);
	/// <summary>
	/// Takes plain ID strings rather than Person or Group values.
	/// </summary>
	bool IsUserInGroup(string sUserID, string sGroupID);
	Person[] GetAccounts(string sStartsWith);
	Group[] GetGroups(string sStartsWith);
	string AuthenticateUser(string sUser, string sPassword);
}
}
