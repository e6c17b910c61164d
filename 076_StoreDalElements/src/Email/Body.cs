/*
 * Describes a message body by its BodyType and charset string.
 */
using System;

namespace Store.Dal.Elements.Email
{
	/// <summary>
	/// Summary description for Body.
	/// </summary>
	[Serializable]
	public class Body
	{
		private string charset;
		private BodyType bodyType;

		/// <summary>
		/// Starts as Empty and leaves Charset null.
		/// </summary>
		public Body()
		{
			bodyType=BodyType.Empty;
		}

		public BodyType Type
		{
			get
			{
				return bodyType;
			}
			set
			{
				bodyType=value;
			}
		}
		
		public string Charset
		{
			get
			{
				return charset;
			}
			set
			{
				charset=value;
			}
		}
		
		public Body(BodyType type,string charset)
		{
			this.bodyType=type;
			this.charset=charset;
		}
		/// <summary>
		/// Maps an extension string to a BodyType by exact, case-sensitive comparison: ".txt" gives
		/// Txt, ".htm" gives Html, and anything else (".html", ".TXT", null) stays Empty. Binary is
		/// never produced here.
		/// </summary>
		public Body(string bodyType,string charset)
		{
			this.bodyType=BodyType.Empty;
			if(bodyType==".txt")
				this.bodyType=BodyType.Txt;
			if(bodyType==".htm")
				this.bodyType=BodyType.Html;
			this.charset=charset;
		}
	}
	
	/// <summary>
	/// Type of the message body 
	/// </summary>
	[Serializable]
	public enum BodyType
	{
		Txt,Html,Empty,Binary
	}
}
