using System;
using System.IO;
using Store.Dal.Elements;
using Store.Dal.Elements.Email;

namespace Store.Retention
{
    /// <summary>
    /// A message as the retention rules see it: its meta data, and its body either as a file (an
    /// envelope being archived) or as a reader (a message already in a store, read on demand).
    /// </summary>
    public class MessageDetails
    {
        private DetailedMessage message;
        private string body;
        private BodyType type;
        private StreamReader bodyStream;

        public MessageDetails()
        {
        }

        public MessageDetails(DetailedMessage message, string body, BodyType type, StreamReader bodyStream)
        {
            this.message = message;
            this.body = body;
            this.type = type;
            this.bodyStream = bodyStream;
        }

        public DetailedMessage Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// Path of the body file.
        /// </summary>
        public string Body
        {
            get { return body; }
            set { body = value; }
        }

        public BodyType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// The body read from the store; null until it is first needed.
        /// </summary>
        public StreamReader BodyStream
        {
            get { return bodyStream; }
            set { bodyStream = value; }
        }

        public Address[] AddressCollection
        {
            get { return message.AddressCollection; }
        }

        public Owner[] OwnerCollection
        {
            get { return message.OwnerCollection; }
        }

        public TagOwner[] TagCollection
        {
            get { return message.TagCollection; }
        }

        public DateTime SentDate
        {
            get { return message.SentDate; }
        }

        public int Size
        {
            get { return message.Size; }
        }

        public string Subject
        {
            get { return message.Subject; }
        }
    }
}
