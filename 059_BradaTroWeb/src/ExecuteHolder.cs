/*
 * Carries a script string; the parameterless constructor leaves it null for serialization, the
 * other sets it.
 */
namespace BradaTro.Web
{
	public class ExecuteHolder
	{

		private string script = null;

		#region properties
		public string Script
		{
			get
			{
				return this.script;
			}
			set
			{
				this.script = value;
			}
		}
		#endregion

		public ExecuteHolder()
		{
			// Needed for serialization purposes
		}
		public ExecuteHolder(string script)
		{
			this.script = script;
		}
	}
}
