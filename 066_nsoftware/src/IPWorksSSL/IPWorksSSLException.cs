/*
 * Defines the library's serializable exception, which carries an integer code. The code defaults
 * to -1 and is saved and restored under the key "code". When the exception is built from the
 * internal ips62c23aw exception, the code is taken from that exception's cv field.
 */
using System;
using System.Runtime.Serialization;
using nsoftware.core;
using nsoftware.core.j2cs;

namespace nsoftware.IPWorksSSL
{
	[Serializable]
	public class IPWorksSSLException : SystemException
	{
		private int code = -1;

		protected IPWorksSSLException(SerializationInfo si, StreamingContext sc) : base(si, sc)
		{
			code = (int)si.GetValue("code", typeof(int));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("code", code);
		}

		public IPWorksSSLException()
		{
		}

		public IPWorksSSLException(string msg) : base(msg)
		{
		}

		/// <summary>
		/// If the cause is an ips62c23aw, its inner exception becomes the cause and its cv becomes
		/// the code. Any other cause is kept as given, and the code stays -1.
		/// </summary>
		public IPWorksSSLException(string msg, Exception e) : base(msg, e is ips62c23aw ? e.InnerException : e)
		{
			if (e is ips62c23aw)
			{
				code = ((ips62c23aw)e).cv;
			}
		}

		internal IPWorksSSLException(ips62c23aw e) : base(JavaString.toJava(e.be()), e.a())
		{
			code = e.cv;
		}

		public int Code
		{
			get
			{
				return code;
			}
		}
	}
}
