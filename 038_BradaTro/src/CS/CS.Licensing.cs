/*
 * Serializable holder for a license key and two DateTime stamps, EvalSent and EvalExpiredSent. The
 * copy constructor copies all three fields. The parameterless constructor leaves the key null and
 * both dates at DateTime.MinValue.
 */
using System;

namespace BradaTro.CS
{
	#region CSLicensing

	[Serializable]
	public class CSLicensing
	{
		string key;
		DateTime evalSent;
		DateTime evalExpiredSent;
		public CSLicensing()
		{

		}
		public CSLicensing(CSLicensing source)
		{
			key = source.key;
			evalExpiredSent = source.evalExpiredSent;
			evalSent = source.evalSent;
		}

		public string Key
		{
			get { return key; }
			set { key = value; }		
		}

		public DateTime EvalSent
		{
			get { return evalSent; }
			set { evalSent = value; }		
		}

		public DateTime EvalExpiredSent 
		{  
			get { return evalExpiredSent; }
			set { evalExpiredSent = value; }		
		}
	}


	#endregion

}
