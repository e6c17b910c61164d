using System;
using System.Collections.Generic;

using BradaTro.Enveloping;

using Store.Dal.Elements;
using Store.Dal.Elements.Email;

namespace Store.Core
{
    /// <summary>
    /// Turns the envelope of an uploaded message (BradaTro.Enveloping) into the DAL's view of it.
    /// The two vocabularies share their names but not their numbers (the DAL's AddressType has
    /// Unknown inside the list), so values are carried over by name.
    /// </summary>
    internal static class EnvelopeConverter
    {
        internal static Store.Dal.Elements.Email.AddressType ToDal(BradaTro.Enveloping.AddressType type)
        {
            return (Store.Dal.Elements.Email.AddressType)Enum.Parse(typeof(Store.Dal.Elements.Email.AddressType), type.ToString());
        }

        internal static Store.Dal.Elements.Email.BodyType ToDal(BradaTro.Enveloping.BodyType type)
        {
            return (Store.Dal.Elements.Email.BodyType)Enum.Parse(typeof(Store.Dal.Elements.Email.BodyType), type.ToString());
        }

        internal static MessageDirection ToDal(EmailDirection direction)
        {
            return (MessageDirection)Enum.Parse(typeof(MessageDirection), direction.ToString());
        }

        /// <summary>
        /// The message's meta data: header, addresses, owners, attachments; a spam envelope gets
        /// the spam tag for everyone.
        /// </summary>
        internal static DetailedMessage ToMessage(Envelope envelope)
        {
            EmailHeader header = envelope.Header;
            DetailedMessage message = new DetailedMessage(0, header.ThreadIndex, header.ReceivedDate, DateTime.Now, header.MessageDate,
                header.Subject, header.ThreadSubject, header.MessageId, header.Size, header.Priority, header.Encrypted, header.Signed, 0);
            message.Direction = ToDal(header.Direction);

            List<Address> addresses = new List<Address>();
            if (header.Addresses != null)
            {
                for (int i = 0; i < header.Addresses.Count; i++)
                {
                    BradaTro.Enveloping.EmailAddress address = header.Addresses[i];
                    addresses.Add(new Address(address.DisplayName, address.Email, ToDal(address.Type)));
                }
            }
            message.AddressCollection = addresses.ToArray();

            List<Owner> owners = new List<Owner>();
            for (int i = 0; i < envelope.Owners.Count; i++)
            {
                EmailUser user = envelope.Owners[i];
                owners.Add(new Owner(user.Guid, user.UserName, user.IsPrimary, ToDal(user.Type)));
            }
            message.OwnerCollection = owners.ToArray();

            List<Attachment> attachments = new List<Attachment>();
            for (int i = 0; i < envelope.Attachments.Count; i++)
            {
                EmailAttachment attachment = envelope.Attachments[i];
                attachments.Add(new Attachment(attachment.Name, i, attachment.Size, attachment.ContentId, attachment.ContentLocation));
            }
            message.AttachmentCollection = attachments.ToArray();

            if (header.Spam)
            {
                message.TagCollection = new TagOwner[] { new TagOwner("EVERYONE", Tag.SpamTag) };
            }
            return message;
        }
    }
}
