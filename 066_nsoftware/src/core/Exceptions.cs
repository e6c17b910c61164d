/*
 * Certificate exceptions that turn a numeric error code into message text on first request and
 * cache it in the inherited cw field; the subclass checks its own code first and passes every
 * other code up the chain.
 */
using nsoftware.core;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    class CertificateException : ips62c23aw {
        internal CertificateException(int code, ips62c23f message) : base(code, message)
        {
        }

        /// <summary>
        /// Passing a null message leaves cw empty, so be() later derives the text from the code.
        /// </summary>
        internal CertificateException(int code) : base(code, null)
        {
        }

        public override ips62c23f be() {
			// A message supplied at construction is kept; the switch runs only while cw is still
			// null.
			if (cw == null)
			{
				switch (cv) {
					case 10270:
						cw = ips62c23f.a("to implement");
						break;
					case 10271:
						cw = ips62c23f.a("The certificate store could not be opened.");
						break;
					case 10272:
						cw = ips62c23f.a("The certificate could not be found.");
						break;
					case 10273:
						cw = ips62c23f.a("to implement");
						break;
					case 10274:
						cw = ips62c23f.a("Can't get certificate chain");
						break;
					case 10275:
						cw = ips62c23f.a("to implement");
						break;
					case 10276:
						cw = ips62c23f.a("to implement");
						break;
					case 10283:
						cw = ips62c23f.a("to implement");
						break;
					case 10284:
						cw = ips62c23f.a("to implement");
						break;
					case 10279:
						cw = ips62c23f.a("to implement");
						break;
					case 10280:
						cw = ips62c23f.a("The certificate could not be decoded");
						break;
					case 10281:
						cw = ips62c23f.a("Cannot find the security provider.");
						break;
					default:
						// The return value is discarded; the method returns whatever cw holds
						// after the base call.
						base.be();
						break;
				}
			}
			return cw;
        }
    }

    class CertificateNotSelectedException : CertificateException {
        internal CertificateNotSelectedException(int code, ips62c23f message) : base(code, message)
        {
        }

        public override ips62c23f be() {
			if (cw == null)
			{
				switch (cv) {
					case 10144:
						cw = ips62c23f.a("No certificate selected.  Please select a certificate first.");
						break;
					default:
						// For example, code 10272 falls through to here and gets the not-found
						// text from CertificateException.
						base.be();
						break;
				}
			}
			return cw;
        }
    }
}
