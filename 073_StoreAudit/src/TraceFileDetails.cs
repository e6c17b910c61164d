/*
 * Pairs an audit id with a file name in a mutable holder, filled by the two-argument constructor
 * or the properties.
 */
using BradaTro.CS;
namespace Store.Audit
{
    internal class TraceFileDetails
    {
        string fileName;
        long auditId;

        /// <summary>
        /// Leaves the name null and the id zero.
        /// </summary>
        public TraceFileDetails()
        {

        }

        public TraceFileDetails(long auditId, string fileName)
        {
            this.fileName = fileName;
            this.auditId = auditId;
        }

        public long AuditId
        {
            get { return auditId; }
            set { auditId = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
    }
}
