/*
 * Serializable holder of one sender string and an ordered recipient list in which duplicates are
 * allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ML.NS
{
	[Serializable]
	public class MessageEnvelope
	{
		protected string m_sSender = "";
		protected System.Collections.ArrayList m_Recipients = new System.Collections.ArrayList(5);

		public MessageEnvelope()
		{
		}

		public string Sender
		{
			get{ return m_sSender; }
			set{ m_sSender = value; }
		}

		public string[] Recipients
		{
			// Builds a new string array on each read, so changing the returned array leaves the
			// stored list unchanged.
			get{ return (string[])m_Recipients.ToArray(typeof(string)); }
		}

	#region Methods
		public void AddRecipient(string sRecipient)
		{
			m_Recipients.Add(sRecipient);
		}

		public void ClearRecipients()
		{
			m_Recipients.Clear();
		}

		public void RemoveRecipient(string sRecipient)
		{
			// Removes only the first equal entry and ignores a value that is not present.
			m_Recipients.Remove(sRecipient);
		}

		public void RemoveRecipient(int iIndex)
		{
			// An index outside 0 to count minus one throws ArgumentOutOfRangeException.
			m_Recipients.RemoveAt(iIndex);
		}
	#endregion
	}
}
