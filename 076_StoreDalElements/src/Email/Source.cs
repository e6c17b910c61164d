/*
 * Serializable pair of a compressed flag and a signature string, both freely settable.
 */
using System;

namespace Store.Dal.Elements.Email
{
	/// <summary>
	/// Message's source data.
	/// </summary>
	[Serializable]
	public class Source
	{
		private bool compressed;
		private string signature;

		public bool Compressed
		{
			get
			{
				return compressed;
			}
			set
			{
				compressed=value;
			}
		}
		
		public string Signature
		{
			get
			{
				return signature;
			}
			set
			{
				signature = value;
			}
		}
		/// <summary>
		/// Signature stays null here.
		/// </summary>
		public Source()
		{
			compressed=false;
		}
		public Source(bool compressed, string signature)
		{
			this.compressed=compressed;
			this.signature=signature;
		}
	}
}
