using System;
using nsoftware.core.j2cs;

namespace nsoftware.core
{
#if NET_1_1
	[Serializable]
#endif
	internal class CertificateSelectionException: CertificateException
	{
		internal CertificateSelectionException(int k, ips62c31b l): base(k,l)
    	{
    	}
		public override ips62c31b bf()
		{
			if (du == null)
			{
				switch (dt)
				{
					case 10144:
						du = ips62c31b.a("No certificate selected.  Please select a certificate first.");
						break;
					default:
						base.bf();
						break;
				}
			}
			return du;
		}
	}
}
