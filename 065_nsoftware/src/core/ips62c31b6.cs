using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Events of the IMAP engine, implemented by the Imaps component.
    /// </summary>
    internal interface ips62c31b6 {
        /// <summary>ConnectionStatus.</summary>
        void a(ips62c31b connectionEvent, int statusCode, ips62c31b description);
        /// <summary>EndTransfer.</summary>
        void a();
        /// <summary>Error.</summary>
        void a(int errorCode, ips62c31b description);
        /// <summary>MailboxACL.</summary>
        void a(ips62c31b mailbox, ips62c31b user, ips62c31b rights);
        /// <summary>MailboxList.</summary>
        void b(ips62c31b mailbox, ips62c31b separator, ips62c31b flags);
        /// <summary>MessageInfo.</summary>
        void a(ips62c31b messageId, ips62c31b subject, ips62c31b messageDate, ips62c31b from, ips62c31b flags, int size);
        /// <summary>MessagePart.</summary>
        void a(ips62c31b partId, int size, ips62c31b contentType, ips62c31b filename, ips62c31b contentEncoding, ips62c31b parameters, ips62c31b multipartMode);
        /// <summary>PITrail: direction 0 client, 1 server, 2 info.</summary>
        void b(int direction, ips62c31b message);
        /// <summary>StartTransfer.</summary>
        void b();
        /// <summary>Transfer.</summary>
        void a(long bytesTransferred, ips62c31b text);
    }
}
