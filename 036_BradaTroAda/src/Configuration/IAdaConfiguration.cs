using BradaTro.CS;
using BradaTro.Ada.Elements;

namespace BradaTro.Ada.Configuration
{
	/// <summary>
	/// Interface for AdaConfiguration implementation
	/// </summary>
	public interface IAdaConfiguration
	{
		/// <summary>
		/// get security key
		/// </summary>
		/// <returns>security key</returns>
		byte[] GetSecurityKey();

		/// <summary>
		/// get full access group guid
		/// </summary>
		/// <returns>guid of group that has full access to AD</returns>
		string GetFullAccessGroupGuid();

		/// <summary>
		/// get managed groups
		/// </summary>
		/// <param name="userGuid">userGuid requesting</param>
		/// <returns>array of guids of managed groups</returns>
		string[] GetManagedGroupsGuids(string userGuid);

        /// <summary>
        /// Returns the original users that userGuid has been mapped onto; empty when none apply.
        /// </summary>
        SimpleUser[] GetReMappedUsers(string userGuid);

		/// <summary>
		/// check if configuration data is reliable - if we don't know the mapping, but the mapping
		/// is will be obtained from the other party.
		/// </summary>
		/// <returns>true when data is reliable</returns>
		bool IsReliableData();

		/// <summary>
		/// Get Shared mailboxes for group
		/// </summary>
		/// <param name="group">group</param>
		/// <returns>list of shared mailboxes</returns>
		SimpleUser[] GetSharedMailboxes(string group);

		/// <summary>
		/// get list of sharing groups
		/// </summary>
		string[] GetSharingGroups();
	}
}
