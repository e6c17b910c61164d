using System;
using System.Text;
using System.Runtime.InteropServices;

namespace LANDETRO.Licensing
{
	/// <summary>
	/// The key and product ID are fixed at construction; nothing here checks them until a member is
	/// read.
	/// </summary>
	public class Decoder
	{
		private string key;
		private int productId;
		
		public Decoder (string key, int productId)
		{	
			this.key = key;
			this.productId = productId;
		}
		
		public bool IsValid
		{
			get
			{
				// Validity is judged only by the call failing: any negative code means invalid,
				// while zero or positive means valid, whatever the unlimited answer itself is.
				if (PInvoke.gfikey_process2(key, productId, (int)Functions.isunlimited, 0, 0, null, null, 0) < 0)
					return false;				
				
				return true;
			}
		}
		
		/// <summary>
		/// Returns the number of users
		///	Will throw an exception if there is an error with the key provided
		/// </summary>
		public int Users
		{
			get
			{
				// Every getter makes a fresh native call on each read, so repeated reads repeat
				// the decode.
				int ret = PInvoke.gfikey_process2(key, productId, (int)Functions.getnum, 0, 0, null, null, 0);
				
				if (ret < 0)
					throw new ApplicationException("Decoder failed");

				return ret;
			}
		}
		
		/// <summary>
		/// Returns true if the product key is an evaluation
		/// </summary>
		public bool IsEvaluation
		{
			get
			{
				// The flag to test goes in iparam1; a non-zero result means the flag is set, so
				// any positive value counts as true.
				int ret = PInvoke.gfikey_process2(key, productId, (int)Functions.isflagset, (int)Flags.evaluation, 0, null, null, 0);
				
				if (ret < 0)
					throw new ApplicationException("Decoder failed");
					
				return ret != 0;
			}
		}
		
		/// <summary>
		/// Returns the valid evaluation period
		/// </summary>
		public int EvalPeriod
		{
			get
			{
				int ret = PInvoke.gfikey_process2(key, productId, (int)Functions.getevalperiod, 0, 0, null, null, 0);
				
				if (ret < 0)
					throw new ApplicationException("Decoder failed");

				return ret;
			}
		}

		/// <summary>
		/// Returns true if the key is Unlimited
		/// </summary>
		public bool IsUnlimited
		{
			get
			{
				int ret = PInvoke.gfikey_process2(key, productId, (int)Functions.isunlimited, 0, 0, null, null, 0);
				
				if (ret < 0)
					throw new ApplicationException("Decoder failed");

                return ret != 0;
			}
		}
		
		/// <summary>
		///	Checks to see if the user count is valid
		/// </summary>
		public bool CheckUsers(int dwusers)
		{
			// The info type goes in iparam1 and the count to test in iparam2; zero means the count
			// is not allowed, and a negative code throws instead of returning false.
			int ret = PInvoke.gfikey_process2(key, productId, (int)Functions.check, (int)InfoTypes.users, dwusers, null, null, 0);
			
			if (ret < 0)
				throw new ApplicationException("Decoder failed");

			return ret != 0;
		}
		
		/// <summary>
		/// Returns true if the key is NFR
		/// </summary>
		public bool IsNFR
		{
			get
			{
				int ret = PInvoke.gfikey_process2(key, productId, (int)Functions.fnc_isnfr, 0, 0, null, null, 0);
				
				if (ret < 0)
					throw new ApplicationException("Decoder failed");
					
				return ret != 0;
			}
		}
	}

	/// <summary>
	/// Strings are marshalled as ANSI and the call uses cdecl, so the native export must match both
	/// or the stack and text will be corrupted.
	/// </summary>
	internal class PInvoke
	{
		[DllImport("fmcmn_rc.dll", EntryPoint = "gfikey_process2", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int gfikey_process2
		(
			string p_strkey,                // The key itself
			int iproductid,                 // The product ID we are decoding
			int ifunction,                  // See below
			int iparam1,                    // See below
			int iparam2,                    // See below
			string p_strparam,              // See below
			System.Text.StringBuilder lpreturnedstring,   // See below
			int ireturnedstringsize         // See below
		);        
	}
	
	/// <summary>
	/// Every failure code is negative, which is why callers treat any result below zero as an error
	/// rather than comparing against a single value.
	/// </summary>
	public enum ErrorCodes
	{
		error = -1,
		decodeerror = -2,
		invalidkey = -3,
		functionfailed = -4,
		invalidparams = -5,
		invalidfunction = -6
	}
	
	public enum InfoTypes
	{									
		users = 0, 							//	Number of users
		lines = 1, 							//	Number of lines
		sites = 2,
		smsusers = 3,
		servers = 4,
		workstations = 5,
		computers = 6,
		mailboxes = 7,
		edition = 8,
		upgmonths = 9,
	    ips = 10,
	}
	
	public enum Functions
	{									
		noop = 0,
		isflagset = 1,			// In : flag type, Out : non-0 if flag set
		getevalperiod = 2,		// In : 0, Out : Evaluation period
		ismcenabled = 3,		// In : 0, Out :  >0 if enabled, 0 otherwise
		ismcexpired = 4,		// In : 0, Out :  >0 if enabled, 0 otherwise
		getmcmonths = 5,		// In : 0, Out : Number of months MC active
		getpurchaseyear = 6,	// In : 0, Out : Purchase year
		getpurchasemonth = 7,	// In : 0, Out : Purchase month
		getpurchaseday = 8,		// In : 0, Out : Purchase day
		isunlimited = 9,		// In : 0, Out : non-0 if unlimited
		getnum = 10,			// In : 0, Out : depends on type
		check = 11,				// In : type and num, Out : non-0 if valid
        fnc_str_getguid = 12,   // Returns the key's UID
        fnc_isnfr = 13,          // Is key NFR
	}
	
	public enum Flags
	{
		evaluation = 1
	}
}
