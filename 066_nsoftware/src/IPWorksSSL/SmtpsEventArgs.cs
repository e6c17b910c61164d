/*
 * Event-argument classes that carry data for the SMTPS component's events. Their fields are
 * internal, so library code fills them while handlers see them through properties. The empty
 * classes mark events that carry no data. Accept on the server-authentication arguments is the
 * only property with a setter, which lets a handler write a decision back into the arguments
 * object.
 */
using System;
using nsoftware.core.j2cs;

namespace nsoftware.IPWorksSSL
{
	public class SmtpsConnectionStatusEventArgs : EventArgs
	{
		internal string _ConnectionEvent;
		internal int _StatusCode;
		internal string _Description;

		public string ConnectionEvent
		{
			get
			{
				return _ConnectionEvent;
			}
		}

		public int StatusCode
		{
			get
			{
				return _StatusCode;
			}
		}

		public string Description
		{
			get
			{
				return _Description;
			}
		}
	}

	public class SmtpsEndTransferEventArgs : EventArgs
	{
	}

	public class SmtpsErrorEventArgs : EventArgs
	{
		internal int _ErrorCode;
		internal string _Description;

		public int ErrorCode
		{
			get
			{
				return _ErrorCode;
			}
		}

		public string Description
		{
			get
			{
				return _Description;
			}
		}
	}

	public class SmtpsExpandEventArgs : EventArgs
	{
		internal string _Address;

		public string Address
		{
			get
			{
				return _Address;
			}
		}
	}

	public class SmtpsPITrailEventArgs : EventArgs
	{
		internal int _Direction;
		internal string _Message;

		public int Direction
		{
			get
			{
				return _Direction;
			}
		}

		public string Message
		{
			get
			{
				return _Message;
			}
		}
	}

	public class SmtpsSSLServerAuthenticationEventArgs : EventArgs
	{
		internal byte[] _CertEncodedB;
		internal string _CertSubject;
		internal string _CertIssuer;
		internal string _Status;
		internal bool _Accept;

		public byte[] CertEncodedB
		{
			get
			{
				return _CertEncodedB;
			}
		}

		/// <summary>
		/// Computed on every read by passing CertEncodedB through HexUtil.bin2hex, so each call
		/// builds a new string rather than returning a stored one.
		/// </summary>
		public string CertEncoded
		{
			get
			{
				return HexUtil.bin2hex(CertEncodedB);
			}
		}

		public string CertSubject
		{
			get
			{
				return _CertSubject;
			}
		}

		public string CertIssuer
		{
			get
			{
				return _CertIssuer;
			}
		}

		public string Status
		{
			get
			{
				return _Status;
			}
		}

		/// <summary>
		/// The only writable member in these classes, which lets handler code change _Accept on the
		/// shared arguments object.
		/// </summary>
		public bool Accept
		{
			get
			{
				return _Accept;
			}
			set
			{
				_Accept = value;
			}
		}
	}

	public class SmtpsSSLStatusEventArgs : EventArgs
	{
		internal string _Message;

		public string Message
		{
			get
			{
				return _Message;
			}
		}
	}

	public class SmtpsStartTransferEventArgs : EventArgs
	{
	}

	public class SmtpsTransferEventArgs : EventArgs
	{
		internal long _BytesTransferred;

		public long BytesTransferred
		{
			get
			{
				return _BytesTransferred;
			}
		}
	}
}
