using System;

namespace Store.Dal
{
	/// <summary>
	/// Defines what disribuited(DTC) or Local(ThreadTransaction, EnterpriseService Role) 
	/// Transaction Type we are going to use for the transaction proj.
	/// </summary>
	public enum TransactionType
	{
		/// <summary>
		/// Distibuted is 0, so it is the default value for this enum.
		/// </summary>
		Distibuted = 0,
		Local,
		None
	}
}
