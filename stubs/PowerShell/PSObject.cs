// Stand-in for System.Management.Automation (Windows PowerShell), which the Troubleshooter uses to run
// Exchange management cmdlets through the Exchange snap-in. Neither PowerShell 1/2 nor the Exchange
// snap-in exists here, so AddPSSnapIn fails as PowerShell does for a snap-in that is not installed,
// and the report says that the command could not be run.
using System.Collections.Generic;

namespace System.Management.Automation
{
	/// <summary>
	/// A result object of a command: its members by name.
	/// </summary>
	public class PSObject
	{
		private readonly List<PSMemberInfo> members = new List<PSMemberInfo>();

		public PSObject()
		{
		}

		/// <summary>
		/// Wraps an object, taking its public readable properties as members.
		/// </summary>
		public PSObject(object obj)
		{
			if (obj == null)
			{
				return;
			}
			foreach (System.Reflection.PropertyInfo p in obj.GetType().GetProperties())
			{
				if (p.CanRead && p.GetIndexParameters().Length == 0)
				{
					members.Add(new PSNoteProperty(p.Name, p.GetValue(obj, null)));
				}
			}
		}

		public IList<PSMemberInfo> Members
		{
			get { return members; }
		}
	}

	public abstract class PSMemberInfo
	{
		public abstract string Name { get; }
		public abstract object Value { get; set; }
	}

	public class PSNoteProperty : PSMemberInfo
	{
		private readonly string name;
		private object value;

		public PSNoteProperty(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		public override string Name
		{
			get { return name; }
		}

		public override object Value
		{
			get { return value; }
			set { this.value = value; }
		}
	}
}
