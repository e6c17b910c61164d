/*
 * Pairs an AdaLogicalCallContextData with a UTC expiry fixed at construction; IsDataValid turns
 * false only once UtcNow passes it, so equality still counts as valid.
 */
namespace BradaTro.Ada.Security
{
	using System;

	internal class AdaContextHolder 
	{
		private AdaLogicalCallContextData lccData;
		private DateTime expiryTS;

		public AdaContextHolder(AdaLogicalCallContextData data, TimeSpan expiration)
		{
			lccData=data;
			expiryTS = DateTime.UtcNow.Add(expiration);
		}

		public bool IsDataValid 
		{
			get
			{
				if (expiryTS<DateTime.UtcNow)
				{
					return false;
				}
				return true;
			}
		}

		public AdaLogicalCallContextData LccData
		{
			get
			{
				return lccData;
			}
		}
	}
}
