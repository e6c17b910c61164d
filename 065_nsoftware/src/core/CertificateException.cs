using System;
using nsoftware.core.j2cs;

namespace nsoftware.core
{
#if NET_1_1
	[Serializable]
#endif
	internal class CertificateException: ips62c31g
	{
    	internal CertificateException(int k, ips62c31b l): base(k,l)
    	{
    	}

    	internal CertificateException(int k): base (k,null)
    	{
		}

		public override ips62c31b bf()
		{
			if (du == null)
			{
				switch (dt)
				{
					case 10270:
						du = ips62c31b.a("to implement");
						break;
					case 10271:
						du = ips62c31b.a("The certificate store could not be opened.");
						break;
					case 10272:
						du = ips62c31b.a("The certificate could not be found.");
						break;
					case 10273:
						du = ips62c31b.a("to implement");
						break;
					case 10274:
						du = ips62c31b.a("Can't get certificate chain");
						break;
					case 10275:
						du = ips62c31b.a("to implement");
						break;
					case 10276:
						du = ips62c31b.a("to implement");
						break;
					case 10283:
						du = ips62c31b.a("to implement");
						break;
					case 10284:
						du = ips62c31b.a("to implement");
						break;
					case 10279:
						du = ips62c31b.a("to implement");
						break;
					case 10280:
						du = ips62c31b.a("The certificate could not be decoded");
						break;
					case 10281:
						du = ips62c31b.a("Cannot find the security provider.");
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
