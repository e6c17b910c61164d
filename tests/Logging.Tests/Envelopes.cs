using System.Collections.Generic;
using BradaTro.CS;
using BradaTro.Enveloping;

namespace Logging.Tests
{
	/// <summary>
	/// Envelopes as the Enveloper writes them, reduced to what the filters look at.
	/// </summary>
	public static class Envelopes
	{
		public static Envelope New(EmailDirection direction, params string[] addresses)
		{
			Envelope envelope = new Envelope();
			envelope.Archive = true;
			envelope.Header = new EmailHeader();
			envelope.Header.Direction = direction;
			envelope.Body = new EmailBody();
			envelope.Body.File = "";
			envelope.Source = new EmailSource();
			envelope.Source.File = "";
			foreach (string address in addresses)
			{
				EmailAddress a = new EmailAddress();
				a.Email = address;
				a.Type = AddressType.To;
				envelope.Header.Addresses.Add(a);
			}
			return envelope;
		}

		public static Envelope WithOwner(this Envelope envelope, string guid, string address)
		{
			EmailUser user = new EmailUser();
			user.Guid = guid;
			user.EmailAddress = address;
			envelope.Owners.Add(user);
			return envelope;
		}

		public static Dictionary<string, Envelope> Batch(params Envelope[] envelopes)
		{
			Dictionary<string, Envelope> batch = new Dictionary<string, Envelope>();
			for (int i = 0; i < envelopes.Length; i++)
				batch["m" + i + ".envelope"] = envelopes[i];
			return batch;
		}

		public static CSArchiving Archiving(ExcludeMode mode, params ExcludeEntry[] entries)
		{
			CSArchiving archiving = new CSArchiving();
			archiving.ArchiveIncoming = true;
			archiving.ArchiveOutgoing = true;
			archiving.ArchiveInternal = true;
			archiving.Exclude.Mode = mode;
			foreach (ExcludeEntry entry in entries)
				archiving.Exclude.Entries.Add(entry);
			return archiving;
		}

		public static ExcludeEntry Entry(ExcludeEntryType type, string data)
		{
			ExcludeEntry entry = new ExcludeEntry();
			entry.Type = type;
			entry.Data = data;
			return entry;
		}
	}
}
