/*
 * Pairs an email provider with the local time at which the pair was built; Age can be set again
 * later, but the provider cannot be replaced.
 */
using System;

namespace Store.Dal
{
	using Store.Dal;
	
	internal class DalProviderInfo
	{
		IDalEmailProvider dalProvider;
		DateTime age;
		
		public IDalEmailProvider DalProvider { 
			get {return this.dalProvider;} 
		}

		public DateTime Age { 
			get {return this.age;} 
			set {this.age = value;} 
		}

		public DalProviderInfo(IDalEmailProvider dalProvider){
			this.age = DateTime.Now;
			this.dalProvider = dalProvider;
		}
	}
}
