using System.Collections.Generic;
using dtSearch.Engine;

namespace Search.Tests
{
	/// <summary>
	/// A data source shaped like the indexer's MessageSource: each message gives a DocName
	/// "docname_&lt;id&gt;", a body and DocFields in "*name\tvalue\t" / "**name\tvalue\t" form, and the
	/// DocId the engine gave is read back before the next document.
	/// </summary>
	internal sealed class MailSource : DataSource
	{
		internal sealed class Mail
		{
			internal int Id;
			internal string Subject;
			internal string Body;
			internal string Sender;
			internal long RecvDate;
			internal int Size;
		}

		private readonly List<Mail> mails;
		private int pos = -1;
		internal readonly Dictionary<int, int> DocIds = new Dictionary<int, int>();
		internal readonly List<int> Failed = new List<int>();

		internal MailSource(params Mail[] mails)
		{
			this.mails = new List<Mail>(mails);
		}

		public override bool Rewind()
		{
			pos = -1;
			DocIds.Clear();
			return true;
		}

		public override bool GetNextDoc()
		{
			if (pos >= 0)
			{
				if (WasDocError)
				{
					Failed.Add(mails[pos].Id);
				}
				else
				{
					DocIds[mails[pos].Id] = DocId;
				}
			}
			pos++;
			if (pos >= mails.Count)
			{
				return false;
			}
			Mail m = mails[pos];
			DocName = "docname_" + m.Id;
			DocDisplayName = m.Subject;
			DocText = m.Body;
			DocIsFile = false;
			DocFields = "**marcid\t" + m.Id + "\t*subject\t" + m.Subject + "\t**subjectd\t" + m.Subject
				+ "\t*sender\t" + m.Sender + "\t**recvdate\t" + m.RecvDate.ToString("0000000000")
				+ "\t*recvdated\t" + (m.RecvDate / 10).ToString("0000000000")
				+ "\t**msgsize\t" + m.Size.ToString("0000000000") + "\t";
			return true;
		}

		internal static Mail M(int id, string subject, string body, string sender, long recvDate, int size)
		{
			Mail m = new Mail();
			m.Id = id;
			m.Subject = subject;
			m.Body = body;
			m.Sender = sender;
			m.RecvDate = recvDate;
			m.Size = size;
			return m;
		}
	}
}
