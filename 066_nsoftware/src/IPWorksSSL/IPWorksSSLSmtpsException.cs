/*
 * Specializes the library exception for SMTPS errors. Every constructor forwards to the base, so
 * the code field and its serialization are inherited unchanged.
 */
using System;
using System.Runtime.Serialization;
using nsoftware.core;

namespace nsoftware.IPWorksSSL
{
	[Serializable]
	public class IPWorksSSLSmtpsException : IPWorksSSLException
	{
		public IPWorksSSLSmtpsException()
		{
		}

		public IPWorksSSLSmtpsException(string msg) : base(msg)
		{
		}

		public IPWorksSSLSmtpsException(string msg, Exception e) : base(msg, e)
		{
		}

		protected IPWorksSSLSmtpsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Adds no state of its own, because the base class already stores the code.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		internal IPWorksSSLSmtpsException(ips62c23aw e) : base(e)
		{
		}
	}
}
