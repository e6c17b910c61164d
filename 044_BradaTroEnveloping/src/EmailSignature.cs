using System;

namespace BradaTro.Enveloping
{
    /// <summary>
    /// Class to hold digital signature informations of an archived message
    /// </summary>
    [Serializable]
    public partial class EmailSignature
    {
        //Declare variables
        private byte[] _certificate;
        /// <summary>
        /// Byte arrays are written as Base64 text in the XML, and a null array leaves the element
        /// out.
        /// </summary>
        private byte[] _signature;

        /// <summary>
        /// Default constructor
        /// </summary>
        public EmailSignature()
        {

        }

        /// <summary>
        /// Sender's certificate
        /// </summary>
        public byte[] Certificate
        {
            get
            {
                return _certificate;
            }
            set
            {
                // The caller's array is kept, not copied, so later changes to it show up here.
                _certificate = value;
            }
        }

        /// <summary>
        /// Digital signature
        /// </summary>
        public byte[] Signature
        {
            get
            {
                return _signature;
            }
            set
            {
                // The caller's array is kept, not copied, so later changes to it show up here.
                _signature = value;
            }
        }
    }
}
