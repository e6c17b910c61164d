// Stand-in for DsObjectPickerWrapper's ADObject (see ObjectPickerWrapper.cs): one picked
// directory object.
namespace DsObjectPickerWrapper
{
	public class ADObject
	{
		public string Name { get; set; }

		/// <summary>
		/// The user principal name (or what was typed), which callers look the user up by.
		/// </summary>
		public string UPN { get; set; }

		public string Mail { get; set; }
	}
}
