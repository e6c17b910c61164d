// Stand-in for DsObjectPickerWrapper's ADObject (see ObjectPickerWrapper.cs): one picked
// directory object.
namespace DsObjectPickerWrapper
{
	public class ADObject
	{
		public string Name { get; set; }

		/// <summary>
		/// The user's directory path (ldap://host:port/DN), which callers open the user's entry by.
		/// </summary>
		public string UPN { get; set; }

		/// <summary>
		/// The user's distinguished name.
		/// </summary>
		public string Mail { get; set; }
	}
}
