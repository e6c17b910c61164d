using System;
using System.Net;

namespace nsoftware.core.j2cs
{
	/// <summary>
	/// InetAddress
	/// </summary>
	internal class InetAddress
	{
		/// <summary>
		/// getByName
		/// </summary>
		/// <param name="host"></param>
		/// <returns></returns>
		internal static IPAddress getByName(JavaString host)
		{
			// test for blank
			JavaString hostToUse = (host.length() > 0 ? host : JavaString.fromJava( Dns.GetHostName()));

			//try real quick...
			IPAddress addr = fastGetByName(hostToUse);

			return addr;
		}


		private static IPAddress fastGetByName(JavaString host)
		{
			IPAddress addr;
			IPHostEntry h;

			try 
			{
				// A literal IP address is used as is, without any DNS lookup.
				addr = IPAddress.Parse(JavaString.toJava(host));
			}
			catch (Exception)//DNS name not IP
			{
				// resolve dns
				h = System.Net.Dns.Resolve(JavaString.toJava(host));
				
				// get address
				if (h.AddressList.Length > 0)
				{
					// Only the first address is used; the order is the one DNS returned.
					addr = h.AddressList[0];
				} 
				else
				{
					throw new UnknownHostException();
				}
			} 

			return addr;
		}


		/// <summary>
		/// Get local addr
		/// </summary>
		/// <returns></returns>
		internal static IPAddress getLocalAddress()
		{
			return getByName( JavaString.fromJava(""));
		}
	}
}
