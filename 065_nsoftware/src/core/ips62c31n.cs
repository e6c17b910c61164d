/*
 * Runs an IMAP client session. Each public action method passes a numeric action code through j to
 * PerformAction. Under a lock, PerformAction refuses to start while another action is running, and
 * it connects and logs in first when cn() returns false. It then sends one or more tagged commands
 * through SendCommand, which writes the line and reads responses up to the tagged reply. Along the
 * way it hands untagged "*" lines to a parser chosen by currentAction and actionStage. The parsers
 * fill the mailbox and message fields read by the getters, and forward each result to jp when one
 * is set. PerformAction's finally block always sets currentAction back to 0 and rethrows any error
 * left in dx.
 */
using System;

namespace nsoftware.core
{
	/// <summary>
	/// Most fields serve as both inputs and outputs. Setters fill mailbox, messageSet, flags and
	/// criteria before an action, and the parsers overwrite the message fields as responses arrive.
	/// Values read after an action therefore describe the last response parsed.
	/// </summary>
	internal class ips62c31n : ips62c31bp
	{
		/// <summary>
		/// jp is set only when the owner is an ips62c31b6. Otherwise it stays null, and every event
		/// method at the end of the class then does nothing.
		/// </summary>
		public ips62c31n(object owner, object context) : base(owner, context)
		{
			if (owner is ips62c31b6)
			{
				jp = (ips62c31b6)owner;
			}
			base.d(ips62c31ac.k);
			// If any call in this block throws an ips62c31g, the calls after it in the block are
			// skipped. The two assignments after the try still run in every case.
			try
			{
				((ips62c31i)this).v(20000);
				base.o(20000);
				base.s(143);
			}
			catch (ips62c31g)
			{
			}
			base.j = true;
			base.n = 143;
		}

		/// <summary>
		/// After the base handling, state 0 passes null to q.f and state 1 passes ips62c31a.j. Any
		/// other state gets only the base handling.
		/// </summary>
		public override void t(int state)
		{
			base.t(state);
			if (state == 0)
			{
				((ips62c31ac)this).q.f((nsoftware.core.j2cs.ips62c31b)null);
			}
			else if (state == 1)
			{
				((ips62c31ac)this).q.f(ips62c31a.j);
			}
		}

		/// <summary>
		/// Handles four named settings here and passes any other name to base.ay. For each name,
		/// the branch where setting.a() is false stores setting.d() and returns ips62c31ac.d. The
		/// other branch returns the current value joined after ips62c31ac.d.
		/// </summary>
		protected internal override nsoftware.core.j2cs.ips62c31b ay(ips62c31p setting)
		{
			nsoftware.core.j2cs.ips62c31b result;
			if (setting.a(nsoftware.core.j2cs.ips62c31b.a("AutoDecodeParts")))
			{
				if (!setting.a())
				{
					// b(bool) makes partEncoding non-null for true and null for false, and bz
					// reports which one is in effect. aw and ParseTextResponse act on that state.
					b(setting.d());
					result = ips62c31ac.d;
				}
				else
				{
					result = nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(ips62c31ac.d) + bz());
				}
			}
			else if (setting.a(nsoftware.core.j2cs.ips62c31b.a("PrivateRetreiveUID")))
			{
				if (!setting.a())
				{
					// retrieveUid makes fetch actions ask for UID, and makes the fetch, header and
					// text parsers put the UID into messageNumber.
					retrieveUid = setting.d();
					result = ips62c31ac.d;
				}
				else
				{
					result = nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(ips62c31ac.d) + retrieveUid);
				}
			}
			else if (setting.a(nsoftware.core.j2cs.ips62c31b.a("PrivateUIDValidity")))
			{
				if (!setting.a())
				{
					// A non-null uidValidity turns on UIDVALIDITY capture in ParseSelectResponse
					// and its reset on SELECT. Storing null turns both off.
					uidValidity = nsoftware.core.j2cs.ips62c31b.a(setting.d() ? "" : null);
					result = ips62c31ac.d;
				}
				else
				{
					result = nsoftware.core.j2cs.ips62c31b.a(ips62c31ac.d, uidValidity);
				}
			}
			else if (setting.a(nsoftware.core.j2cs.ips62c31b.a("PrivateSimpleSearch")))
			{
				if (!setting.a())
				{
					// Storing this setting only returns ips62c31ac.d; there is nothing to keep.
					result = ips62c31ac.d;
				}
				else
				{
					// Reading this setting runs a SEARCH with the current criteria and returns its
					// result, instead of returning a stored value.
					result = SimpleSearch();
				}
			}
			else
			{
				result = base.ay(setting);
			}
			return result;
		}

		/// <summary>
		/// Action 10: APPEND of messageHeaders and messageText to mailbox with messageFlags, after
		/// the check that a mailbox is selected.
		/// </summary>
		public void ay()
		{
			this.j(10);
		}

		/// <summary>
		/// Action 12 sends CHECK and needs a selected mailbox.
		/// </summary>
		public void bf()
		{
			this.j(12);
		}

		/// <summary>
		/// Action 14 sends CLOSE and needs a selected mailbox.
		/// </summary>
		public void y()
		{
			this.j(14);
		}

		/// <summary>
		/// Action 2 connects when cn() returns false, then sends LOGIN or AUTHENTICATE CRAM-MD5.
		/// </summary>
		public void a2()
		{
			this.j(2);
		}

		/// <summary>
		/// Action 11 copies messageSet into mailbox. It sorts first when sortCriteria is set.
		/// </summary>
		public void a3()
		{
			this.j(11);
		}

		/// <summary>
		/// Action 6 sends CREATE for mailbox.
		/// </summary>
		public void bx()
		{
			this.j(6);
		}

		/// <summary>
		/// Action 7 sends DELETE for mailbox.
		/// </summary>
		public void be()
		{
			this.j(7);
		}

		/// <summary>
		/// Action 27 adds the \Deleted flag to messageSet. The messages are removed only by a later
		/// EXPUNGE or CLOSE.
		/// </summary>
		public void br()
		{
			this.j(27);
		}

		/// <summary>
		/// Action 32 sends DELETEACL for user on mailbox. aclUser keeps this value after the call.
		/// </summary>
		public void w(nsoftware.core.j2cs.ips62c31b user)
		{
			aclUser = user;
			this.j(32);
		}

		/// <summary>
		/// Action 31 sends GETACL. Each identifier and rights pair in the reply reaches c through
		/// ParseAclResponse.
		/// </summary>
		public void b5()
		{
			this.j(31);
		}

		/// <summary>
		/// Action 33 sends SETACL with user and rights joined by one space as the second argument.
		/// </summary>
		public void b(nsoftware.core.j2cs.ips62c31b user, nsoftware.core.j2cs.ips62c31b rights)
		{
			aclUser = user;
			aclRights = rights;
			this.j(33);
		}

		/// <summary>
		/// Setting simpleSearch makes action 9 stop after the SEARCH reply instead of fetching each
		/// hit. searchResult then holds the last untagged line, for example "* SEARCH 2 5 9". The
		/// text after its second space ("2 5 9") is returned, or ips62c31ac.d when either space
		/// lookup returns -1. The finally block clears the flag even when the action throws.
		/// </summary>
		private nsoftware.core.j2cs.ips62c31b SimpleSearch()
		{
			simpleSearch = true;
			try
			{
				bs();
				int position = searchResult.f(" ");
				if (position == -1)
				{
					return ips62c31ac.d;
				}
				position = searchResult.a(" ", position + 1);
				if (position == -1)
				{
					return ips62c31ac.d;
				}
				return nsoftware.core.j2cs.ips62c31b.a(searchResult.a(position + 1));
			}
			finally
			{
				simpleSearch = false;
			}
		}

		/// <summary>
		/// Action 3 sends LOGOUT only when cn() is true, then calls base.g(false).
		/// </summary>
		public void at()
		{
			this.j(3);
		}

		/// <summary>
		/// Action 5 sends EXAMINE. Like SELECT, it resets the counts and marks a mailbox as
		/// selected.
		/// </summary>
		public void ac()
		{
			this.j(5);
		}

		/// <summary>
		/// Action 13 sends EXPUNGE and needs a selected mailbox.
		/// </summary>
		public void ai()
		{
			this.j(13);
		}

		/// <summary>
		/// Action 20 fetches headers into messageHeaders, using BODY.PEEK[HEADER] when peek is set.
		/// </summary>
		public void b3()
		{
			this.j(20);
		}

		/// <summary>
		/// Action 19 fetches flags, date, size, envelope and body structure for messageSet.
		/// </summary>
		public void a7()
		{
			this.j(19);
		}

		/// <summary>
		/// With auto-decoding on, partEncoding is reset and action 19 runs first. Its body
		/// structure pass lets b(number, ...) record the encoding of the part matching partId.
		/// Action 22 then fetches that part and ParseTextResponse decodes it with that encoding.
		/// </summary>
		public void aw()
		{
			if (partEncoding != null)
			{
				partEncoding = ips62c31ac.d;
				this.j(19);
			}
			this.j(22);
		}

		/// <summary>
		/// Action 21 fetches message text, either the whole text or a byte range set by e and d.
		/// </summary>
		public void al()
		{
			this.j(21);
		}

		/// <summary>
		/// Action 0 calls s() directly and does not take the lock or check currentAction.
		/// </summary>
		public void bt()
		{
			this.j(0);
		}

		/// <summary>
		/// Action 15 sends LIST with an empty reference and mailbox as the pattern.
		/// </summary>
		public void az()
		{
			this.j(15);
		}

		/// <summary>
		/// Action 16 sends LSUB with an empty reference and mailbox as the pattern.
		/// </summary>
		public void bj()
		{
			this.j(16);
		}

		public nsoftware.core.j2cs.ips62c31b z(nsoftware.core.j2cs.ips62c31b value)
		{
			nsoftware.core.j2cs.ips62c31b result = ips62c31a0.a(value);
			return result;
		}

		/// <summary>
		/// Action 26 copies messageSet to mailbox and then flags the source messages \Deleted. Both
		/// steps run within one action.
		/// </summary>
		public void bc()
		{
			this.j(26);
		}

		/// <summary>
		/// Action 1 sends NOOP. Its untagged replies go to ParseSelectResponse, so counts and flags
		/// can change.
		/// </summary>
		public void a1()
		{
			this.j(1);
		}

		/// <summary>
		/// Action 8 renames mailbox to newName. mailbox itself is not changed afterwards.
		/// </summary>
		public void n(nsoftware.core.j2cs.ips62c31b newName)
		{
			newMailbox = newName;
			this.j(8);
		}

		/// <summary>
		/// Action 23 replaces the flags of messageSet with messageFlags.
		/// </summary>
		public void a8()
		{
			this.j(23);
		}

		/// <summary>
		/// Action 9 searches with searchCriteria and, unless simpleSearch is set, sends one FETCH
		/// FULL per number found.
		/// </summary>
		public void bs()
		{
			this.j(9);
		}

		/// <summary>
		/// Action 4 sends SELECT for mailbox.
		/// </summary>
		public void bw()
		{
			this.j(4);
		}

		/// <summary>
		/// Action 24 adds flags to messageSet; they are also kept in messageFlags.
		/// </summary>
		public void s(nsoftware.core.j2cs.ips62c31b flags)
		{
			messageFlags = flags;
			this.j(24);
		}

		public void ao()
		{
			this.j(17);
		}

		/// <summary>
		/// Action 25 removes messageFlags from messageSet.
		/// </summary>
		public void ah()
		{
			this.j(25);
		}

		public void bg()
		{
			this.j(18);
		}

		public bool au()
		{
			bool result = peek;
			return result;
		}

		public void a(bool value)
		{
			peek = value;
		}

		/// <summary>
		/// rangeStart is 1-based. Together with rangeEnd, it makes actions 21 and 22 fetch a
		/// partial body, as shown where fetchItems is built.
		/// </summary>
		public void e(int value)
		{
			rangeStart = value;
		}

		public int @as()
		{
			int result = rangeStart;
			return result;
		}

		/// <summary>
		/// rangeEnd is an inclusive 1-based end position. A value of 0 means no end was given.
		/// </summary>
		public void d(int value)
		{
			rangeEnd = value;
		}

		public int bq()
		{
			int result = rangeEnd;
			return result;
		}

		/// <summary>
		/// action 28 sends this text as-is after the tag; null becomes ips62c31ac.d.
		/// </summary>
		public void u(nsoftware.core.j2cs.ips62c31b value)
		{
			rawCommand = value != null ? value : ips62c31ac.d;
			this.j(28);
		}

		public nsoftware.core.j2cs.ips62c31b b6()
		{
			nsoftware.core.j2cs.ips62c31b result = mailbox;
			return result;
		}

		public void k(nsoftware.core.j2cs.ips62c31b value)
		{
			mailbox = value != null ? value : ips62c31ac.d;
		}

		public nsoftware.core.j2cs.ips62c31b by()
		{
			nsoftware.core.j2cs.ips62c31b result = mailboxFlags;
			return result;
		}

		public int bh()
		{
			int result = cu();
			return result;
		}

		public void l(int value)
		{
			base.s(value);
		}

		public nsoftware.core.j2cs.ips62c31b bk()
		{
			nsoftware.core.j2cs.ips62c31b result = r();
			return result;
		}

		public void x(nsoftware.core.j2cs.ips62c31b value)
		{
			ad(value);
		}

		/// <summary>
		/// Any exception while indexing bccList, such as an index past the end, gives an empty
		/// value instead of a throw. f and c below follow the same rule.
		/// </summary>
		public nsoftware.core.j2cs.ips62c31b h(int index)
		{
			try
			{
				return (nsoftware.core.j2cs.ips62c31b)bccList.b(index);
			}
			catch (System.Exception)
			{
				return nsoftware.core.j2cs.ips62c31b.a("");
			}
		}

		public nsoftware.core.j2cs.ips62c31b f(int index)
		{
			try
			{
				return (nsoftware.core.j2cs.ips62c31b)ccList.b(index);
			}
			catch (System.Exception)
			{
				return nsoftware.core.j2cs.ips62c31b.a("");
			}
		}

		public nsoftware.core.j2cs.ips62c31b bu()
		{
			nsoftware.core.j2cs.ips62c31b result = contentParameters;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b bv()
		{
			nsoftware.core.j2cs.ips62c31b result = contentType;
			return result;
		}

		public int bi()
		{
			int result = messageCount;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b bp()
		{
			nsoftware.core.j2cs.ips62c31b result = messageDate;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b a0()
		{
			nsoftware.core.j2cs.ips62c31b result = internalDate;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b bd()
		{
			nsoftware.core.j2cs.ips62c31b result = messageFlags;
			return result;
		}

		public void t(nsoftware.core.j2cs.ips62c31b value)
		{
			messageFlags = value != null ? value : ips62c31ac.d;
		}

		public nsoftware.core.j2cs.ips62c31b bb()
		{
			nsoftware.core.j2cs.ips62c31b result = messageFrom;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b b4()
		{
			nsoftware.core.j2cs.ips62c31b result = messageHeaders;
			return result;
		}

		public void r(nsoftware.core.j2cs.ips62c31b value)
		{
			messageHeaders = ips62c31a.c(value);
		}

		public nsoftware.core.j2cs.ips62c31b ar()
		{
			nsoftware.core.j2cs.ips62c31b result = messageNumber;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b b2()
		{
			nsoftware.core.j2cs.ips62c31b result = inReplyTo;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b ba()
		{
			nsoftware.core.j2cs.ips62c31b result = messageIdHeader;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b av()
		{
			nsoftware.core.j2cs.ips62c31b result = replyTo;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b ak()
		{
			nsoftware.core.j2cs.ips62c31b result = messageSender;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b ax()
		{
			nsoftware.core.j2cs.ips62c31b result = messageSet;
			return result;
		}

		public void q(nsoftware.core.j2cs.ips62c31b value)
		{
			messageSet = value != null ? value : ips62c31ac.d;
		}

		public int b0()
		{
			int result = messageSize;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b z()
		{
			nsoftware.core.j2cs.ips62c31b result = messageSubject;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b bm()
		{
			nsoftware.core.j2cs.ips62c31b result = messageText;
			return result;
		}

		public void y(nsoftware.core.j2cs.ips62c31b value)
		{
			messageText = value != null ? value : ips62c31ac.d;
		}

		public nsoftware.core.j2cs.ips62c31b c(int index)
		{
			try
			{
				return (nsoftware.core.j2cs.ips62c31b)toList.b(index);
			}
			catch (System.Exception)
			{
				return nsoftware.core.j2cs.ips62c31b.a("");
			}
		}

		/// <summary>
		/// Only null versus non-null matters here. The actual encoding is filled in later by
		/// b(number, ...) when the part matching partId is parsed.
		/// </summary>
		public void b(bool value)
		{
			partEncoding = value ? ips62c31ac.d : null;
		}

		public bool bz()
		{
			bool result = !(partEncoding == null);
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b bo()
		{
			nsoftware.core.j2cs.ips62c31b result = partId;
			return result;
		}

		public void l(nsoftware.core.j2cs.ips62c31b value)
		{
			partId = value != null ? value : ips62c31ac.d;
		}

		public nsoftware.core.j2cs.ips62c31b aq()
		{
			nsoftware.core.j2cs.ips62c31b result = password;
			return result;
		}

		public void v(nsoftware.core.j2cs.ips62c31b value)
		{
			password = value != null ? value : ips62c31ac.d;
		}

		public int am()
		{
			int result = recentCount;
			return result;
		}

		public nsoftware.core.j2cs.ips62c31b an()
		{
			nsoftware.core.j2cs.ips62c31b result = searchCriteria;
			return result;
		}

		public void m(nsoftware.core.j2cs.ips62c31b value)
		{
			searchCriteria = value != null ? value : ips62c31ac.d;
		}

		public nsoftware.core.j2cs.ips62c31b bn()
		{
			nsoftware.core.j2cs.ips62c31b result = sortCriteria;
			return result;
		}

		public void aa(nsoftware.core.j2cs.ips62c31b value)
		{
			sortCriteria = value != null ? value : ips62c31ac.d;
		}

		public bool a5()
		{
			bool result = useUid;
			return result;
		}

		public void c(bool value)
		{
			useUid = value;
		}

		public nsoftware.core.j2cs.ips62c31b af()
		{
			nsoftware.core.j2cs.ips62c31b result = user;
			return result;
		}

		/// <summary>
		/// For a user name with a space, such as Mail Admin, a quote mark is added at whichever end
		/// lacks one. LOGIN then sends it as one quoted argument.
		/// </summary>
		public void o(nsoftware.core.j2cs.ips62c31b value)
		{
			if (value.b(' ') > 0)
			{
				if (!value.g("\""))
				{
					value = nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("\""), value);
				}
				if (!value.b("\""))
				{
					value = nsoftware.core.j2cs.ips62c31b.a(value, nsoftware.core.j2cs.ips62c31b.a("\""));
				}
			}
			user = value != null ? value : ips62c31ac.d;
		}

		/// <summary>
		/// The first response only sets greetingReceived, places ht in reply[0] and returns false.
		/// Each later response returns true when ips62c31m.b compares it to hs as 0. Otherwise it
		/// reports error 311 with the response text through f and returns false.
		/// </summary>
		internal override bool u(byte[] response, bool last, byte[][] reply)
		{
			if (greetingReceived)
			{
				if (ips62c31m.b(response, hs) == 0)
				{
					return true;
				}
				f(new ips62c31d(311, nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("IMAP protocol error. "), ips62c31a.a(response)), nsoftware.core.j2cs.ips62c31b.a("."))));
			}
			else
			{
				greetingReceived = true;
				reply[0] = ht;
			}
			return false;
		}

		/// <summary>
		/// Joins an IMAP line and its literals into one value in base.f. Take "* 3 FETCH (BODY[]
		/// {120}": the text between { and the closing } is parsed, giving 120. The reader is
		/// switched through base.o and base.d for one read of that literal, then restored from cv()
		/// and ips62c31ac.k to read the rest of the line. This repeats while the newest piece still
		/// ends with "}", with ips62c31ac.g placed before each literal.
		/// </summary>
		internal override void v()
		{
			base.v();
			if (!base.f.b("}"))
			{
				return;
			}
			nsoftware.core.j2cs.ips62c31k buffer = new nsoftware.core.j2cs.ips62c31k(nsoftware.core.j2cs.ips62c31b.a(base.f));
			while (base.f.b("}"))
			{
				buffer.a(nsoftware.core.j2cs.ips62c31b.a(ips62c31ac.g));
				int literalLength = j(nsoftware.core.j2cs.ips62c31b.a(base.f.a(base.f.a('{') + 1, base.f.b() - 1)));
				int previousLength = cv();
				base.o(literalLength);
				base.d(ips62c31ac.b);
				base.v();
				buffer.a(nsoftware.core.j2cs.ips62c31b.a(base.f));
				base.d(ips62c31ac.k);
				base.o(previousLength);
				base.v();
				buffer.a(nsoftware.core.j2cs.ips62c31b.a(base.f));
			}
			base.f = buffer.a();
		}

		/// <summary>
		/// Text that is not a number, such as NIL, gives 0 instead of a FormatException.
		/// </summary>
		internal static int j(nsoftware.core.j2cs.ips62c31b value)
		{
			try
			{
				return int.Parse(nsoftware.core.j2cs.ips62c31b.a(value));
			}
			catch (System.FormatException)
			{
				return 0;
			}
		}

		/// <summary>
		/// Reads the parameter list as key and value pairs and returns the value after the first
		/// key that e accepts as NAME, or an empty value. For CHARSET us-ascii NAME report.txt, the
		/// result is report.txt.
		/// </summary>
		private nsoftware.core.j2cs.ips62c31b FindName(nsoftware.core.j2cs.ips62c31b parameters)
		{
			ips62c31bt tokenizer = new ips62c31bt(parameters);
			nsoftware.core.j2cs.ips62c31b key;
			nsoftware.core.j2cs.ips62c31b value;
			while (tokenizer.c())
			{
				key = tokenizer.b();
				value = tokenizer.b();
				if (key.e("NAME"))
				{
					nsoftware.core.j2cs.ips62c31b result = value;
					return result;
				}
			}
			return nsoftware.core.j2cs.ips62c31b.a("");
		}

		/// <summary>
		/// Skips the leading "*" and checks the next two tokens. A FLAGS line sets mailboxFlags; "*
		/// 12 EXISTS" sets messageCount to 12; "* 2 RECENT" sets recentCount to 2. An OK line is
		/// scanned for the UIDVALIDITY value only when capture is on.
		/// </summary>
		private void ParseSelectResponse()
		{
			ips62c31bt tokenizer = new ips62c31bt(base.f);
			tokenizer.b();
			nsoftware.core.j2cs.ips62c31b first = tokenizer.b();
			nsoftware.core.j2cs.ips62c31b second = tokenizer.b();
			if (first.e("FLAGS"))
			{
				mailboxFlags = second;
			}
			else if (second.e("EXISTS"))
			{
				messageCount = j(first);
			}
			else if (second.e("RECENT"))
			{
				recentCount = j(first);
			}
			else if (uidValidity != null && first.e("OK"))
			{
				// The value is the trimmed text after "uidvalidity" in base.f.c(), up to the next
				// "]". Without both markers, uidValidity is left as it is.
				int start = base.f.c().IndexOf("uidvalidity");
				if (start != -1)
				{
					start += "uidvalidity".Length;
					int end = base.f.a("]", start);
					if (end != -1)
					{
						uidValidity = nsoftware.core.j2cs.ips62c31b.a(base.f.a(start, end).Trim());
					}
				}
			}
		}

		/// <summary>
		/// Skips "*" and LIST or LSUB, then passes name, delimiter and flags to d in that order.
		/// The response lists them as flags, delimiter, name.
		/// </summary>
		private void ParseListResponse()
		{
			if (ParseSizeUpdate())
			{
				return;
			}
			ips62c31bt tokenizer = new ips62c31bt(base.f);
			tokenizer.b();
			tokenizer.b();
			nsoftware.core.j2cs.ips62c31b flags = tokenizer.b();
			nsoftware.core.j2cs.ips62c31b delimiter = tokenizer.b();
			nsoftware.core.j2cs.ips62c31b name = tokenizer.b();
			d(name, delimiter, flags);
		}

		/// <summary>
		/// Formats one IMAP address structure: personal name, source route, mailbox and host. The
		/// name is decoded by q.g and written first unless it is NIL. The route is dropped, and the
		/// result ends with &lt;mailbox@host&gt;.
		/// </summary>
		private nsoftware.core.j2cs.ips62c31b FormatAddress(nsoftware.core.j2cs.ips62c31b address)
		{
			ips62c31bt tokenizer = new ips62c31bt(address, true);
			nsoftware.core.j2cs.ips62c31k builder = new nsoftware.core.j2cs.ips62c31k();
			nsoftware.core.j2cs.ips62c31b personalName = tokenizer.b();
			if (!personalName.e("NIL"))
			{
				builder.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(((ips62c31ac)this).q.g(personalName), nsoftware.core.j2cs.ips62c31b.a(" "))));
			}
			tokenizer.b();
			builder.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("<"), tokenizer.b()), nsoftware.core.j2cs.ips62c31b.a("@")), tokenizer.b()), nsoftware.core.j2cs.ips62c31b.a(">"))));
			nsoftware.core.j2cs.ips62c31b result = builder.a();
			return result;
		}

		/// <summary>
		/// NIL or "()" gives an empty value. Otherwise each address is formatted and the results
		/// are joined with ", ".
		/// </summary>
		private nsoftware.core.j2cs.ips62c31b FormatAddressList(nsoftware.core.j2cs.ips62c31b list)
		{
			ips62c31bt tokenizer;
			nsoftware.core.j2cs.ips62c31b item;
			nsoftware.core.j2cs.ips62c31k builder;
			nsoftware.core.j2cs.ips62c31b result;
			if (list.e("NIL") || list.c("()"))
			{
				result = nsoftware.core.j2cs.ips62c31b.a("");
			}
			else
			{
				tokenizer = new ips62c31bt(list, true);
				item = tokenizer.a(false);
				builder = new nsoftware.core.j2cs.ips62c31k(nsoftware.core.j2cs.ips62c31b.a(FormatAddress(item)));
				while ((item = tokenizer.a(false)).b() > 0)
				{
					builder.a(", ").a(nsoftware.core.j2cs.ips62c31b.a(FormatAddress(item)));
				}
				result = builder.a();
			}
			return result;
		}

		/// <summary>
		/// Same input rules as FormatAddressList, but keeps each formatted address as its own
		/// entry, so the h, f and c getters can index them.
		/// </summary>
		private nsoftware.core.j2cs.ips62c31j ParseAddressList(nsoftware.core.j2cs.ips62c31b list)
		{
			nsoftware.core.j2cs.ips62c31j addresses = new nsoftware.core.j2cs.ips62c31j();
			ips62c31bt tokenizer;
			nsoftware.core.j2cs.ips62c31b item;
			nsoftware.core.j2cs.ips62c31j result;
			if (list.e("NIL") || list.c("()"))
			{
				result = addresses;
			}
			else
			{
				tokenizer = new ips62c31bt(list, true);
				item = tokenizer.a(false);
				addresses.a(FormatAddress(item));
				while ((item = tokenizer.a(false)).b() > 0)
				{
					addresses.a(FormatAddress(item));
				}
				result = addresses;
			}
			return result;
		}

		/// <summary>
		/// Reads the envelope fields in IMAP order: date, subject, from, sender, reply-to, to, cc,
		/// bcc, in-reply-to and message id. Scalar fields that are NIL become empty. The subject is
		/// decoded by q.g before that NIL check.
		/// </summary>
		private void ParseEnvelope(nsoftware.core.j2cs.ips62c31b envelope)
		{
			ips62c31bt tokenizer = new ips62c31bt(envelope, true);
			messageDate = tokenizer.b();
			if (messageDate.c("NIL"))
			{
				messageDate = nsoftware.core.j2cs.ips62c31b.a("");
			}
			messageSubject = ((ips62c31ac)this).q.g(tokenizer.b());
			if (messageSubject.c("NIL"))
			{
				messageSubject = nsoftware.core.j2cs.ips62c31b.a("");
			}
			messageFrom = FormatAddressList(tokenizer.a(false));
			messageSender = FormatAddressList(tokenizer.a(false));
			replyTo = FormatAddressList(tokenizer.a(false));
			toList = ParseAddressList(tokenizer.a(false));
			ccList = ParseAddressList(tokenizer.a(false));
			bccList = ParseAddressList(tokenizer.a(false));
			inReplyTo = tokenizer.b();
			if (inReplyTo.c("NIL"))
			{
				inReplyTo = nsoftware.core.j2cs.ips62c31b.a("");
			}
			messageIdHeader = tokenizer.b();
			if (messageIdHeader.c("NIL"))
			{
				messageIdHeader = nsoftware.core.j2cs.ips62c31b.a("");
			}
		}

		/// <summary>
		/// EXISTS and RECENT lines can arrive during any command. This updates the matching count
		/// from the number before the keyword and returns true, so the caller skips its own parsing
		/// of that line.
		/// </summary>
		private bool ParseSizeUpdate()
		{
			ips62c31bt tokenizer = new ips62c31bt(base.f);
			tokenizer.b();
			nsoftware.core.j2cs.ips62c31b count = tokenizer.b();
			nsoftware.core.j2cs.ips62c31b keyword = tokenizer.b();
			bool handled;
			if (keyword.e("EXISTS"))
			{
				messageCount = j(count);
				handled = true;
			}
			else if (keyword.e("RECENT"))
			{
				recentCount = j(count);
				handled = true;
			}
			else
			{
				handled = false;
			}
			return handled;
		}

		/// <summary>
		/// A structure whose first element starts with "(" is multipart. contentType becomes
		/// multipart/ plus the subtype, and the child parts are numbered 1, 2, 3 in order.
		/// Otherwise it is one part: type/subtype goes to contentType, then the parameters, then
		/// three skipped fields (id, description, encoding), then the size in messageSize.
		/// </summary>
		private void ParseBodyStructure(nsoftware.core.j2cs.ips62c31b structure)
		{
			ips62c31bt tokenizer = new ips62c31bt(structure, true);
			nsoftware.core.j2cs.ips62c31b part = tokenizer.a(false);
			if (part.g(nsoftware.core.j2cs.ips62c31b.a(hw)))
			{
				nsoftware.core.j2cs.ips62c31k subtypeBuilder = new nsoftware.core.j2cs.ips62c31k();
				ips62c31bt.a(tokenizer.a(), 0, subtypeBuilder);
				nsoftware.core.j2cs.ips62c31b subtype = subtypeBuilder.a();
				contentType = nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("multipart/"), subtype);
				int partNumber = 1;
				while (part.g(nsoftware.core.j2cs.ips62c31b.a(hw)))
				{
					ParseBodyPart(part, nsoftware.core.j2cs.ips62c31b.a("" + partNumber++), subtype);
					part = tokenizer.a(false);
				}
			}
			else
			{
				contentType = nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(part, nsoftware.core.j2cs.ips62c31b.a("/")), tokenizer.b());
				contentParameters = tokenizer.b();
				tokenizer.b();
				tokenizer.b();
				tokenizer.b();
				messageSize = j(tokenizer.b());
			}
		}

		/// <summary>
		/// Numbers nested parts with dotted paths: a multipart child of part 2 gives 2.1, 2.2 and
		/// so on. An empty number yields plain 1, 2. Each leaf goes to b with its type, file name,
		/// encoding, parameters and the enclosing multipart subtype.
		/// </summary>
		private void ParseBodyPart(nsoftware.core.j2cs.ips62c31b part, nsoftware.core.j2cs.ips62c31b number, nsoftware.core.j2cs.ips62c31b multipartSubtype)
		{
			ips62c31bt tokenizer = new ips62c31bt(part, true);
			nsoftware.core.j2cs.ips62c31b first = tokenizer.a(false);
			nsoftware.core.j2cs.ips62c31b prefix;
			if (first.g(nsoftware.core.j2cs.ips62c31b.a(hw)))
			{
				nsoftware.core.j2cs.ips62c31b subtype = tokenizer.a();
				int index = 1;
				while (first.g(nsoftware.core.j2cs.ips62c31b.a(hw)))
				{
					prefix = number.b() != 0 ? nsoftware.core.j2cs.ips62c31b.a(number, nsoftware.core.j2cs.ips62c31b.a(".")) : number;
					ParseBodyPart(first, nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(prefix) + index++), subtype);
					first = tokenizer.a(false);
				}
			}
			else
			{
				// The leaf fields come in IMAP order: type, subtype, parameters, id, description,
				// encoding and size. The id and description are skipped.
				nsoftware.core.j2cs.ips62c31b partType = nsoftware.core.j2cs.ips62c31b.a(first.c() + '/' + tokenizer.b().c());
				nsoftware.core.j2cs.ips62c31b parameters = tokenizer.b();
				tokenizer.b();
				tokenizer.b();
				nsoftware.core.j2cs.ips62c31b encoding = tokenizer.b();
				int size = j(tokenizer.b());
				if (partType.e("message/rfc822"))
				{
					// A message/rfc822 part is reported first. The envelope token is then skipped
					// so the embedded body structure can be read.
					a(number, size, partType, nsoftware.core.j2cs.ips62c31b.a(""), encoding, parameters, multipartSubtype);
					tokenizer.b();
					nsoftware.core.j2cs.ips62c31b embedded = tokenizer.a(false);
					if (embedded.b() != 0)
					{
						// An embedded single-part body, whose second character is not "(", gets
						// number.1 (for example 3.1). An embedded multipart keeps the number, so
						// its children become 3.1, 3.2.
						if (embedded.b() > 1 && embedded.b(1) != hw.b(0))
						{
							prefix = nsoftware.core.j2cs.ips62c31b.a(number, nsoftware.core.j2cs.ips62c31b.a(".1"));
						}
						else
						{
							prefix = number;
						}
						ParseBodyPart(embedded, prefix, nsoftware.core.j2cs.ips62c31b.a(""));
					}
				}
				else
				{
					nsoftware.core.j2cs.ips62c31b parameterList = nsoftware.core.j2cs.ips62c31b.a("");
					try
					{
						// Strips the outer parentheses from the parameters. Any exception, such as
						// a value too short to cut, leaves an empty list, and no file name is
						// found.
						parameterList = nsoftware.core.j2cs.ips62c31b.a(parameters.a(1, parameters.b() - 1));
					}
					catch (System.Exception)
					{
					}
					nsoftware.core.j2cs.ips62c31b fileName = FindName(parameterList);
					b(number, size, partType, fileName, encoding, parameters, multipartSubtype);
				}
			}
		}

		/// <summary>
		/// Clears every message field first, so values from an earlier message never carry into
		/// this one. This happens even when the line turns out to be a count update. A "* n FETCH
		/// (...)" line then sets messageNumber to n, which a UID item replaces when useUid or
		/// retrieveUid is set. The parsed summary is passed to a at the end.
		/// </summary>
		private void ParseFetchResponse()
		{
			messageSubject = nsoftware.core.j2cs.ips62c31b.a("");
			contentType = nsoftware.core.j2cs.ips62c31b.a("");
			contentParameters = nsoftware.core.j2cs.ips62c31b.a("");
			messageNumber = inReplyTo = nsoftware.core.j2cs.ips62c31b.a("");
			messageIdHeader = nsoftware.core.j2cs.ips62c31b.a("");
			messageFlags = nsoftware.core.j2cs.ips62c31b.a("");
			messageFrom = nsoftware.core.j2cs.ips62c31b.a("");
			messageSender = nsoftware.core.j2cs.ips62c31b.a("");
			replyTo = nsoftware.core.j2cs.ips62c31b.a("");
			messageDate = nsoftware.core.j2cs.ips62c31b.a("");
			internalDate = nsoftware.core.j2cs.ips62c31b.a("");
			messageText = nsoftware.core.j2cs.ips62c31b.a("");
			messageHeaders = nsoftware.core.j2cs.ips62c31b.a("");
			messageSize = 0;
			ccList = new nsoftware.core.j2cs.ips62c31j();
			bccList = new nsoftware.core.j2cs.ips62c31j();
			toList = new nsoftware.core.j2cs.ips62c31j();
			if (ParseSizeUpdate())
			{
				return;
			}
			ips62c31bt tokenizer = new ips62c31bt(base.f);
			tokenizer.b();
			messageNumber = tokenizer.b();
			tokenizer.b();
			tokenizer = new ips62c31bt(tokenizer.a(false), true);
			nsoftware.core.j2cs.ips62c31b name;
			nsoftware.core.j2cs.ips62c31b value;
			while ((name = tokenizer.b()).b() > 0)
			{
				value = tokenizer.a(false);
				if ((useUid || retrieveUid) && name.e("UID"))
				{
					messageNumber = value;
				}
				else if (name.e("FLAGS"))
				{
					messageFlags = value.c("NIL") ? ips62c31ac.d : value;
				}
				else if (name.e("INTERNALDATE"))
				{
					internalDate = value.c("NIL") ? ips62c31ac.d : value;
				}
				else if (name.e("RFC822.SIZE"))
				{
					messageSize = j(value);
				}
				else if (name.e("ENVELOPE"))
				{
					ParseEnvelope(value);
				}
				else if (name.e("BODY") || name.e("BODYSTRUCTURE"))
				{
					// actionStage 29 marks the per-hit fetches of a SEARCH. There the body
					// structure is skipped, so no part events are raised.
					if (actionStage != 29)
					{
						ParseBodyStructure(value);
					}
				}
			}
			a(messageNumber, messageSubject, messageDate, messageFrom, messageFlags, messageSize);
		}

		/// <summary>
		/// Skips "*", the number and FETCH, then walks the item list. Any item whose name starts
		/// with BODY or RFC822 fills messageHeaders through ips62c31a.c, the same conversion the r
		/// setter uses.
		/// </summary>
		private void ParseHeaderResponse()
		{
			if (ParseSizeUpdate())
			{
				return;
			}
			ips62c31bt tokenizer = new ips62c31bt(base.f);
			tokenizer.b();
			tokenizer.b();
			tokenizer.b();
			tokenizer = new ips62c31bt(tokenizer.a(false), true);
			nsoftware.core.j2cs.ips62c31b name;
			while ((name = nsoftware.core.j2cs.ips62c31b.a(tokenizer.b().e())).b() > 0)
			{
				nsoftware.core.j2cs.ips62c31b value = tokenizer.a(false);
				if (retrieveUid && name.c("UID"))
				{
					messageNumber = value;
				}
				else if (name.g("BODY") || name.g("RFC822"))
				{
					messageHeaders = ips62c31a.c(value);
				}
			}
		}

		/// <summary>
		/// Collects the item whose name starts with BODY or RFC822 as bytes, through q.e with
		/// ips62c31ac.g appended. It then raises b1, decodes by partEncoding, optionally writes the
		/// bytes out, and sets messageText before raising the text events.
		/// </summary>
		private void ParseTextResponse()
		{
			if (ParseSizeUpdate())
			{
				return;
			}
			ips62c31bt tokenizer = new ips62c31bt(base.f);
			tokenizer.b();
			tokenizer.b();
			tokenizer.b();
			tokenizer = new ips62c31bt(tokenizer.a(false), true);
			nsoftware.core.j2cs.ips62c31b name;
			nsoftware.core.j2cs.ips62c31b value;
			byte[] data = ips62c31ac.b;
			while ((name = nsoftware.core.j2cs.ips62c31b.a(tokenizer.b().e())).b() > 0)
			{
				value = tokenizer.a(false);
				if (retrieveUid && name.c("UID"))
				{
					messageNumber = value;
				}
				else if (name.g("BODY") || name.g("RFC822"))
				{
					data = ((ips62c31ac)this).q.e(nsoftware.core.j2cs.ips62c31b.a(value, ips62c31ac.g));
				}
			}
			messageText = ips62c31ac.d;
			b1();
			try
			{
				// A null or empty partEncoding leaves the data as fetched. quoted-printable and
				// base64 are decoded through ips62c31a.b with 2 and 1; 7bit, 8bit and binary pass
				// through unchanged.
				if (partEncoding != null && partEncoding.b() != 0)
				{
					if (partEncoding.e("quoted-printable"))
					{
						data = ips62c31a.b(2, data);
					}
					else if (partEncoding.e("base64"))
					{
						data = ips62c31a.b(1, data);
					}
					else if (!partEncoding.e("7bit") && !partEncoding.e("8bit") && !partEncoding.e("binary"))
					{
						// Any other encoding throws error 317. The catch reports it through ba and
						// stores it in dx, so PerformAction throws it after its cleanup and no
						// text events are raised.
						throw new ips62c31d(317, nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("Unknown content encoding. ["), partEncoding), nsoftware.core.j2cs.ips62c31b.a("].")));
					}
				}
			}
			catch (ips62c31g error)
			{
				ba(error);
				dx = error;
				return;
			}
			// The write runs only when base.g.b() is positive. A failure here is reported through
			// f and ba but does not stop the text from being parsed.
			if (base.g.b() > 0)
			{
				try
				{
					((ips62c31bp)this).a(0L);
					base.a(data, ips62c31ac.b);
				}
				catch (ips62c31g error)
				{
					f(error);
					ba(error);
				}
			}
			messageText = ((ips62c31ac)this).q.i(data);
			a(messageText.b(), messageText);
			bl();
			b9();
		}

		/// <summary>
		/// Skips "*" and ACL, reads the mailbox name, then raises c once for each identifier and
		/// rights pair that follows.
		/// </summary>
		private void ParseAclResponse()
		{
			if (ParseSizeUpdate())
			{
				return;
			}
			ips62c31bt tokenizer = new ips62c31bt(base.f);
			tokenizer.b();
			tokenizer.b();
			nsoftware.core.j2cs.ips62c31b mailboxName = tokenizer.b();
			nsoftware.core.j2cs.ips62c31b identifier = nsoftware.core.j2cs.ips62c31b.a("");
			nsoftware.core.j2cs.ips62c31b rights = nsoftware.core.j2cs.ips62c31b.a("");
			while (tokenizer.c())
			{
				identifier = tokenizer.b();
				rights = tokenizer.b();
				c(mailboxName, identifier, rights);
			}
		}

		/// <summary>
		/// Each call takes the next tag from commandTag, so tags keep rising across actions and
		/// reconnects. Empty arguments are sent as "" so the command keeps its arity. A literal
		/// adds the IMAP prefix {n} with n from literal.b(). For LOGIN, the logged copy shows
		/// ******** in place of the password.
		/// </summary>
		private void SendCommand(nsoftware.core.j2cs.ips62c31b command, nsoftware.core.j2cs.ips62c31b firstArgument, nsoftware.core.j2cs.ips62c31b secondArgument, nsoftware.core.j2cs.ips62c31b literal)
		{
			nsoftware.core.j2cs.ips62c31k line = new nsoftware.core.j2cs.ips62c31k();
			nsoftware.core.j2cs.ips62c31b tag;
			int tagNumber;
			commandTag = (tagNumber = commandTag + 1);
			tag = ips62c31a.a(tagNumber);
			line.a(nsoftware.core.j2cs.ips62c31b.a(tag)).a(' ');
			line.a(nsoftware.core.j2cs.ips62c31b.a(command));
			if (firstArgument != null)
			{
				line.a(" ").a(nsoftware.core.j2cs.ips62c31b.a(firstArgument.b() > 0 ? firstArgument : nsoftware.core.j2cs.ips62c31b.a("\"\"")));
			}
			if (secondArgument != null)
			{
				line.a(" ").a(nsoftware.core.j2cs.ips62c31b.a(secondArgument.b() > 0 ? secondArgument : nsoftware.core.j2cs.ips62c31b.a("\"\"")));
			}
			if (literal != null)
			{
				line.a(" {").a(literal.b()).a("}");
			}
			if (secondArgument != null && command.e("LOGIN"))
			{
				b(0, nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(tag) + " LOGIN " + nsoftware.core.j2cs.ips62c31b.a(firstArgument) + " ********"));
			}
			else
			{
				b(0, line.a());
			}
			c(line.a(), ips62c31ac.g);
			// The literal is logged, sent with ab, and followed by base.a(ips62c31ac.k) before the
			// response loop starts.
			if (literal != null)
			{
				b(1, base.f);
				b(0, literal);
				ab(literal);
				base.a(ips62c31ac.k);
			}
			// Logs the current line, acts on it, then reads the next one with v. The loop ends
			// only on "tag OK " or, for action 2, a "+" continuation; any other tagged reply
			// throws error 311.
			while (true)
			{
				b(1, base.f);
				if (base.f.g("*"))
				{
					// During a sort, "* SORT 5 3 9" becomes messageSet "5,3,9" through q. That
					// makes the sorted order the target of the action that follows.
					if (actionStage == 30)
					{
						q(nsoftware.core.j2cs.ips62c31b.a(base.f.g("* SORT ") ? base.f.a(7).Replace(' ', ',') : ""));
					}
					else
					{
						switch (currentAction)
						{
						case 1:
						case 4:
						case 5:
							ParseSelectResponse();
							break;
						case 9:
							if (actionStage == 29)
							{
								ParseFetchResponse();
								break;
							}
							searchResult = base.f;
							break;
						case 2:
						case 3:
						case 17:
						case 18:
							break;
						case 15:
						case 16:
							ParseListResponse();
							break;
						case 19:
							ParseFetchResponse();
							break;
						case 20:
							ParseHeaderResponse();
							break;
						case 21:
						case 22:
							ParseTextResponse();
							break;
						case 31:
							ParseAclResponse();
							break;
						default:
							break;
						}
					}
				}
				else if (base.f.g("+"))
				{
					// Only action 2 stops on "+", so the CRAM-MD5 code can answer the challenge.
					// Other actions keep reading after a "+" line.
					if (currentAction == 2)
					{
						break;
					}
				}
				else if (base.f.g(nsoftware.core.j2cs.ips62c31b.a(tag)))
				{
					if (base.f.g(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(tag, nsoftware.core.j2cs.ips62c31b.a(" OK ")))))
					{
						break;
					}
					throw new ips62c31d(311, nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("IMAP protocol error. "), base.f), nsoftware.core.j2cs.ips62c31b.a(".")));
				}
				v();
			}
		}

		private void SendCommand(nsoftware.core.j2cs.ips62c31b command)
		{
			SendCommand(command, (nsoftware.core.j2cs.ips62c31b)null, (nsoftware.core.j2cs.ips62c31b)null, (nsoftware.core.j2cs.ips62c31b)null);
		}

		private void SendCommand(nsoftware.core.j2cs.ips62c31b command, nsoftware.core.j2cs.ips62c31b firstArgument)
		{
			SendCommand(command, firstArgument, (nsoftware.core.j2cs.ips62c31b)null, (nsoftware.core.j2cs.ips62c31b)null);
		}

		private void SendCommand(nsoftware.core.j2cs.ips62c31b command, nsoftware.core.j2cs.ips62c31b firstArgument, nsoftware.core.j2cs.ips62c31b secondArgument)
		{
			SendCommand(command, firstArgument, secondArgument, (nsoftware.core.j2cs.ips62c31b)null);
		}

		/// <summary>
		/// mailboxSelected is set only after SELECT or EXAMINE succeed, and cleared each time
		/// action 2 opens a new connection.
		/// </summary>
		internal void aj()
		{
			if (!mailboxSelected)
			{
				throw new ips62c31d(314);
			}
		}

		/// <summary>
		/// When sortCriteria is set, SortMessages runs first and replaces messageSet with the
		/// server's order. An empty messageSet is then refused with error 315.
		/// </summary>
		private void CheckMessageSet()
		{
			if (sortCriteria.b() > 0)
			{
				SortMessages();
			}
			if (messageSet.b() == 0)
			{
				throw new ips62c31d(315, nsoftware.core.j2cs.ips62c31b.a("MessageSet cannot be empty for this Action."));
			}
		}

		/// <summary>
		/// \Seen becomes (\Seen); a value that already starts with "(" is sent unchanged.
		/// </summary>
		private nsoftware.core.j2cs.ips62c31b Parenthesize(nsoftware.core.j2cs.ips62c31b flags)
		{
			nsoftware.core.j2cs.ips62c31b result;
			if (flags.g(nsoftware.core.j2cs.ips62c31b.a(hw)))
			{
				result = flags;
			}
			else
			{
				result = nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(hw, flags), hx);
			}
			return result;
		}

		/// <summary>
		/// True while no action is running, because currentAction is 0 whenever the class is idle.
		/// </summary>
		public bool aa()
		{
			bool result = currentAction == 0;
			return result;
		}

		public void j(int action)
		{
			PerformAction(action);
		}

		/// <summary>
		/// Action 0 skips the lock. For any other action, a second action while one runs throws
		/// 312. The nested PerformAction(2) runs before currentAction is set, so it passes that
		/// check. It finishes inside the reentrant lock and resets currentAction to 0 before the
		/// outer action claims it. Actions 2 and 3 skip the automatic connect.
		/// </summary>
		private void PerformAction(int action)
		{
			object lockObject;
			if (action == 0)
			{
				s();
			}
			else
			{
				lock (lockObject = ((ips62c31ac)this).s)
				{
					if (currentAction != 0)
					{
						throw new ips62c31d(312);
					}
					x();
					if (!cn() && action != 2 && action != 3)
					{
						PerformAction(2);
					}
					currentAction = action;
					actionStage = 0;
				}
				try
				{
					ips62c31bt results;
					nsoftware.core.j2cs.ips62c31b number = nsoftware.core.j2cs.ips62c31b.a("");
					nsoftware.core.j2cs.ips62c31b fetchItems;
					nsoftware.core.j2cs.ips62c31b challenge;
					nsoftware.core.j2cs.ips62c31b response;
					nsoftware.core.j2cs.ips62c31b fetchCommand;
					nsoftware.core.j2cs.ips62c31b appendData;
					switch (action)
					{
					case 1:
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("NOOP"));
						break;
					case 2:
						if (!cn())
						{
							b(2, nsoftware.core.j2cs.ips62c31b.a("Connecting to IMAP server."));
							greetingReceived = false;
							mailboxSelected = false;
							ca();
							if (base.ax != 2)
							{
								v();
								b(1, base.f);
							}
						}
						// base.k 0 sends LOGIN with user and password. 1 runs CRAM-MD5: the
						// challenge after the first space of the "+" line is decoded, answered by
						// base.a with user and password, and sent on its own line. The reply must
						// then start with the tag and " OK ".
						switch (base.k)
						{
						case 0:
							SendCommand(nsoftware.core.j2cs.ips62c31b.a("LOGIN"), user, password);
							break;
						case 1:
							SendCommand(nsoftware.core.j2cs.ips62c31b.a("AUTHENTICATE CRAM-MD5"));
							challenge = nsoftware.core.j2cs.ips62c31b.a(base.f.a(base.f.f(" ") + 1));
							response = new nsoftware.core.j2cs.ips62c31b(base.a(ips62c31a.b(challenge), user, password));
							b(0, response);
							c(response, ips62c31ac.g);
							b(1, base.f);
							if (!base.f.g(commandTag + " OK "))
							{
								throw new ips62c31d(311, nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("IMAP protocol error. "), base.f), nsoftware.core.j2cs.ips62c31b.a(".")));
							}
							break;
						}
						break;
					case 3:
						if (cn())
						{
							SendCommand(nsoftware.core.j2cs.ips62c31b.a("LOGOUT"));
							b(2, nsoftware.core.j2cs.ips62c31b.a("Forcing disconnection from IMAP server."));
							base.g(false);
						}
						break;
					case 4:
					{
						mailboxFlags = nsoftware.core.j2cs.ips62c31b.a("");
						ips62c31n target = this;
						int count;
						recentCount = (count = 0);
						target.messageCount = count;
						// The UIDVALIDITY value is reset only while capture is on, so the old
						// value is not reported for the new mailbox.
						if (uidValidity != null)
						{
							uidValidity = ips62c31ac.d;
						}
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("SELECT"), ips62c31bt.a(mailbox));
						// SendCommand throws on a failed tagged reply, so mailboxSelected is set
						// only after the server accepts the SELECT.
						mailboxSelected = true;
						break;
					}
					case 5:
					{
						mailboxFlags = nsoftware.core.j2cs.ips62c31b.a("");
						ips62c31n target = this;
						int count;
						recentCount = (count = 0);
						target.messageCount = count;
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("EXAMINE"), ips62c31bt.a(mailbox));
						mailboxSelected = true;
						break;
					}
					case 6:
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("CREATE"), ips62c31bt.a(mailbox));
						break;
					case 7:
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("DELETE"), ips62c31bt.a(mailbox));
						break;
					case 8:
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("RENAME"), ips62c31bt.a(mailbox), ips62c31bt.a(newMailbox));
						break;
					case 9:
						aj();
						searchResult = nsoftware.core.j2cs.ips62c31b.a("");
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID SEARCH" : "SEARCH"), searchCriteria);
						if (simpleSearch)
						{
							break;
						}
						// The first two tokens of the last untagged line ("*" and SEARCH) are
						// skipped. Each remaining number then gets its own FETCH FULL, parsed
						// through ParseFetchResponse under actionStage 29.
						results = new ips62c31bt(searchResult);
						results.b();
						results.b();
						actionStage = 29;
						fetchCommand = nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID FETCH" : "FETCH");
						while ((number = results.b()).b() > 0)
						{
							SendCommand(fetchCommand, number, nsoftware.core.j2cs.ips62c31b.a("FULL"));
						}
						break;
					case 10:
						aj();
						// Headers and text are joined with ips62c31ac.g between them and sent as
						// the literal. The flag list is sent only when messageFlags is not empty.
						appendData = nsoftware.core.j2cs.ips62c31b.a(messageHeaders.b() > 0 ? nsoftware.core.j2cs.ips62c31b.a(messageHeaders, ips62c31ac.g) : ips62c31ac.d, messageText);
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("APPEND"), ips62c31bt.a(mailbox), messageFlags.b() > 0 ? Parenthesize(messageFlags) : null, appendData);
						break;
					case 11:
						aj();
						CheckMessageSet();
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID COPY" : "COPY"), messageSet, ips62c31bt.a(mailbox));
						break;
					case 26:
						aj();
						CheckMessageSet();
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID COPY" : "COPY"), messageSet, ips62c31bt.a(mailbox));
						// The copy must succeed first, because SendCommand throws before the STORE
						// line is sent.
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID STORE" : "STORE"), messageSet, nsoftware.core.j2cs.ips62c31b.a("+FLAGS (\\Deleted)"));
						break;
					case 27:
						aj();
						CheckMessageSet();
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID STORE" : "STORE"), messageSet, nsoftware.core.j2cs.ips62c31b.a("+FLAGS (\\Deleted)"));
						break;
					case 12:
						aj();
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("CHECK"));
						break;
					case 13:
						aj();
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("EXPUNGE"));
						break;
					case 14:
						aj();
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("CLOSE"));
						break;
					case 15:
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("LIST \"\""), ips62c31bt.a(mailbox));
						break;
					case 16:
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("LSUB \"\""), ips62c31bt.a(mailbox));
						break;
					case 17:
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("SUBSCRIBE"), ips62c31bt.a(mailbox));
						break;
					case 18:
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("UNSUBSCRIBE"), ips62c31bt.a(mailbox));
						break;
					case 19:
						aj();
						CheckMessageSet();
						// With retrieveUid, the items are listed explicitly so UID can be added;
						// otherwise the FULL macro is used.
						fetchItems = nsoftware.core.j2cs.ips62c31b.a(retrieveUid ? "(FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODY UID)" : "FULL");
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID FETCH" : "FETCH"), messageSet, fetchItems);
						break;
					case 20:
						aj();
						CheckMessageSet();
						fetchItems = nsoftware.core.j2cs.ips62c31b.a(peek ? "BODY.PEEK[HEADER]" : "RFC822.HEADER");
						if (retrieveUid)
						{
							fetchItems = nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("("), fetchItems), nsoftware.core.j2cs.ips62c31b.a(" UID")), nsoftware.core.j2cs.ips62c31b.a(")"));
						}
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID FETCH" : "FETCH"), messageSet, fetchItems);
						break;
					case 21:
						aj();
						CheckMessageSet();
						if (rangeStart > 0 || rangeEnd > 0)
						{
							// A 1-based inclusive range becomes an IMAP partial fetch. rangeStart
							// 1 and rangeEnd 100 give BODY.PEEK[]<0.100>; rangeStart 5 with
							// rangeEnd 0 gives BODY.PEEK[]<4.0>. This form always peeks, whatever
							// peek is set to.
							fetchItems = nsoftware.core.j2cs.ips62c31b.a("" + "BODY.PEEK[]<" + (rangeStart == 0 ? 0 : rangeStart - 1) + "." + (rangeEnd > 0 ? rangeEnd - rangeStart + 1 : 0) + ">");
						}
						else
						{
							fetchItems = nsoftware.core.j2cs.ips62c31b.a(peek ? "BODY.PEEK[TEXT]" : "RFC822.TEXT");
						}
						if (retrieveUid)
						{
							fetchItems = nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("("), fetchItems), nsoftware.core.j2cs.ips62c31b.a(" UID)"));
						}
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID FETCH" : "FETCH"), messageSet, fetchItems);
						break;
					case 22:
						aj();
						// A part fetch needs a partId and a range whose end is not before its
						// start.
						if (partId.b() == 0 || rangeEnd < rangeStart)
						{
							throw new ips62c31d(315, nsoftware.core.j2cs.ips62c31b.a("A valid PartId is required for this Action."));
						}
						// partId 2.1 without peek gives BODY[2.1]. With rangeStart 1 and rangeEnd
						// 500 it becomes BODY[2.1]<0.500>.
						fetchItems = nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("BODY" + (peek ? ".PEEK" : "") + "["), partId), nsoftware.core.j2cs.ips62c31b.a("]"));
						if (rangeStart > 0 || rangeEnd > 0)
						{
							nsoftware.core.j2cs.ips62c31b item = fetchItems;
							fetchItems = nsoftware.core.j2cs.ips62c31b.a(item, nsoftware.core.j2cs.ips62c31b.a("<" + (rangeStart == 0 ? 0 : rangeStart - 1) + "." + (rangeEnd > 0 ? rangeEnd - rangeStart + 1 : 0) + ">"));
						}
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID FETCH" : "FETCH"), messageSet, fetchItems);
						break;
					case 23:
						aj();
						CheckMessageSet();
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID STORE" : "STORE"), messageSet, nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("FLAGS "), Parenthesize(messageFlags)));
						break;
					case 24:
						aj();
						CheckMessageSet();
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID STORE" : "STORE"), messageSet, nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("+FLAGS "), Parenthesize(messageFlags)));
						break;
					case 25:
						aj();
						CheckMessageSet();
						SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID STORE" : "STORE"), messageSet, nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a("-FLAGS "), Parenthesize(messageFlags)));
						break;
					case 31:
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("GETACL"), ips62c31bt.a(mailbox));
						break;
					case 32:
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("DELETEACL"), ips62c31bt.a(mailbox), aclUser);
						break;
					case 33:
						SendCommand(nsoftware.core.j2cs.ips62c31b.a("SETACL"), ips62c31bt.a(mailbox), nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(aclUser, nsoftware.core.j2cs.ips62c31b.a(" ")), aclRights));
						break;
					case 28:
						SendCommand(rawCommand);
						break;
					}
				}
				catch (ips62c31g error)
				{
					f(error);
				}
				finally
				{
					// This cleanup runs whether the action succeeded or threw. It returns the
					// class to idle before dx is thrown, so the next action can start. When dx.b()
					// is 201, ((ips62c31i)this).a(false, false) runs first and its own errors are
					// ignored.
					lock (lockObject = ((ips62c31ac)this).s)
					{
						currentAction = 0;
						ap();
						actionStage = 0;
						if (dx != null)
						{
							if (dx.b() == 201)
							{
								try
								{
									((ips62c31i)this).a(false, false);
								}
								catch (ips62c31g)
								{
								}
							}
							throw dx;
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the SORT arguments: the criteria in parentheses, the charset from c8() or UTF-8,
		/// then messageSet, else searchCriteria, else ALL. For sortCriteria DATE with all three
		/// empty, the command is SORT (DATE) UTF-8 ALL. actionStage 30 sends the "* SORT" reply
		/// into messageSet. If SendCommand throws, PerformAction's finally clears the stage
		/// instead.
		/// </summary>
		private void SortMessages()
		{
			if (sortCriteria.b() > 0)
			{
				aj();
				searchResult = nsoftware.core.j2cs.ips62c31b.a("");
				nsoftware.core.j2cs.ips62c31b sortKey = nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(bn().g("(") ? "" : "("), sortCriteria), nsoftware.core.j2cs.ips62c31b.a(bn().b(")") ? "" : ")"));
				nsoftware.core.j2cs.ips62c31b charset = c8().b() > 0 ? c8() : nsoftware.core.j2cs.ips62c31b.a("UTF-8");
				nsoftware.core.j2cs.ips62c31b target = ax().b() > 0 ? messageSet : an().b() > 0 ? an() : nsoftware.core.j2cs.ips62c31b.a("ALL");
				actionStage = 30;
				SendCommand(nsoftware.core.j2cs.ips62c31b.a(useUid ? "UID SORT" : "SORT"), nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(sortKey, nsoftware.core.j2cs.ips62c31b.a(" ")), charset), nsoftware.core.j2cs.ips62c31b.a(" ")), target));
				actionStage = 0;
			}
		}

		/// <summary>
		/// With auto-decoding on, the part whose number equals partId has its encoding saved in
		/// partEncoding for ParseTextResponse. Every part is then forwarded through a.
		/// </summary>
		public void b(nsoftware.core.j2cs.ips62c31b number, int size, nsoftware.core.j2cs.ips62c31b type, nsoftware.core.j2cs.ips62c31b fileName, nsoftware.core.j2cs.ips62c31b encoding, nsoftware.core.j2cs.ips62c31b parameters, nsoftware.core.j2cs.ips62c31b multipartSubtype)
		{
			if (partId.c(nsoftware.core.j2cs.ips62c31b.a(number)) && partEncoding != null)
			{
				partEncoding = encoding;
			}
			a(number, size, type, fileName, encoding, parameters, multipartSubtype);
		}

		public override void w(nsoftware.core.j2cs.ips62c31b text, int code, nsoftware.core.j2cs.ips62c31b detail, nsoftware.core.j2cs.ips62c31b extra)
		{
			if (jp != null)
			{
				jp.a(text, code, detail);
			}
		}

		public virtual void b(int direction, nsoftware.core.j2cs.ips62c31b message)
		{
			if (jp != null)
			{
				jp.b(direction, message);
			}
		}

		public void c(nsoftware.core.j2cs.ips62c31b mailboxName, nsoftware.core.j2cs.ips62c31b identifier, nsoftware.core.j2cs.ips62c31b rights)
		{
			if (jp != null)
			{
				jp.a(mailboxName, identifier, rights);
			}
		}

		public virtual void d(nsoftware.core.j2cs.ips62c31b mailboxName, nsoftware.core.j2cs.ips62c31b delimiter, nsoftware.core.j2cs.ips62c31b flags)
		{
			if (jp != null)
			{
				jp.b(mailboxName, delimiter, flags);
			}
		}

		public virtual void a(nsoftware.core.j2cs.ips62c31b number, nsoftware.core.j2cs.ips62c31b subject, nsoftware.core.j2cs.ips62c31b date, nsoftware.core.j2cs.ips62c31b from, nsoftware.core.j2cs.ips62c31b flags, int size)
		{
			if (jp != null)
			{
				jp.a(number, subject, date, from, flags, size);
			}
		}

		public virtual void a(nsoftware.core.j2cs.ips62c31b number, int size, nsoftware.core.j2cs.ips62c31b type, nsoftware.core.j2cs.ips62c31b fileName, nsoftware.core.j2cs.ips62c31b encoding, nsoftware.core.j2cs.ips62c31b parameters, nsoftware.core.j2cs.ips62c31b multipartSubtype)
		{
			if (jp != null)
			{
				jp.a(number, size, type, fileName, encoding, parameters, multipartSubtype);
			}
		}

		public virtual void b1()
		{
			if (jp != null)
			{
				jp.b();
			}
		}

		public virtual void a(int length, nsoftware.core.j2cs.ips62c31b text)
		{
			if (jp != null)
			{
				jp.a((long)length, text);
			}
		}

		public virtual void bl()
		{
			if (jp != null)
			{
				jp.a();
			}
		}

		public override void ba(ips62c31g error)
		{
			if (jp != null)
			{
				jp.a(error.b(), error.bf());
			}
		}

		/// <summary>
		/// u compares each response after the greeting with these bytes; a result of 0 from
		/// ips62c31m.b accepts it.
		/// </summary>
		protected internal static byte[] hs = ips62c31a.a(nsoftware.core.j2cs.ips62c31b.a("0 OK"));

		/// <summary>
		/// u places this in reply[0] when the first response arrives.
		/// </summary>
		protected internal static byte[] ht = ips62c31a.a(nsoftware.core.j2cs.ips62c31b.a(nsoftware.core.j2cs.ips62c31b.a(""), ips62c31ac.g));

		internal static nsoftware.core.j2cs.ips62c31b hw = nsoftware.core.j2cs.ips62c31b.a("(");

		internal static nsoftware.core.j2cs.ips62c31b hx = nsoftware.core.j2cs.ips62c31b.a(")");

		/// <summary>
		/// During SEARCH, each untagged line overwrites this, so only the last one is kept for the
		/// fetch loop or SimpleSearch.
		/// </summary>
		private nsoftware.core.j2cs.ips62c31b searchResult;

		private int rangeStart;

		private int rangeEnd;

		private bool greetingReceived;

		/// <summary>
		/// Incremented before each command and never reset in this class, so tags stay unique for
		/// the life of the object.
		/// </summary>
		private int commandTag;

		private nsoftware.core.j2cs.ips62c31b aclUser = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b aclRights = nsoftware.core.j2cs.ips62c31b.a("");

		/// <summary>
		/// 0 means idle. While an action runs, this holds its code, which SendCommand uses to
		/// choose a parser for untagged lines.
		/// </summary>
		private int currentAction = 0;

		/// <summary>
		/// 29 marks per-hit fetches during SEARCH and 30 marks a SORT. Both are set back to 0 when
		/// the action or the sort ends.
		/// </summary>
		private int actionStage = 0;

		private nsoftware.core.j2cs.ips62c31b rawCommand = nsoftware.core.j2cs.ips62c31b.a("");

		/// <summary>
		/// The mailbox argument for SELECT, EXAMINE, CREATE, LIST and the other mailbox commands;
		/// it starts as Inbox.
		/// </summary>
		private nsoftware.core.j2cs.ips62c31b mailbox = nsoftware.core.j2cs.ips62c31b.a("Inbox");

		private nsoftware.core.j2cs.ips62c31b mailboxFlags = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31j toList = new nsoftware.core.j2cs.ips62c31j
		();

		private nsoftware.core.j2cs.ips62c31j ccList = new nsoftware.core.j2cs.ips62c31j
		();

		private nsoftware.core.j2cs.ips62c31j bccList = new nsoftware.core.j2cs.ips62c31j
		();

		private nsoftware.core.j2cs.ips62c31b contentParameters = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b contentType = nsoftware.core.j2cs.ips62c31b.a("");

		private int messageCount = 0;

		private nsoftware.core.j2cs.ips62c31b messageDate = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b internalDate = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b messageFlags = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b messageFrom = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b messageHeaders = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b messageNumber = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b inReplyTo = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b messageIdHeader = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b replyTo = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b messageSender = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b messageSet = nsoftware.core.j2cs.ips62c31b.a("");

		private int messageSize = 0;

		private nsoftware.core.j2cs.ips62c31b messageSubject = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b messageText = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b newMailbox = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b partId = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b password = nsoftware.core.j2cs.ips62c31b.a("");

		private int recentCount = 0;

		private nsoftware.core.j2cs.ips62c31b searchCriteria = nsoftware.core.j2cs.ips62c31b.a("");

		private nsoftware.core.j2cs.ips62c31b sortCriteria = nsoftware.core.j2cs.ips62c31b.a("");

		private bool useUid = false;

		private bool peek = false;

		private nsoftware.core.j2cs.ips62c31b user = nsoftware.core.j2cs.ips62c31b.a("");

		private bool mailboxSelected;

		private bool retrieveUid;

		/// <summary>
		/// null turns UIDVALIDITY capture off; any other value turns it on and holds the last
		/// captured value.
		/// </summary>
		private nsoftware.core.j2cs.ips62c31b uidValidity = null;

		private bool simpleSearch;

		/// <summary>
		/// null turns auto-decoding off. Otherwise this holds the encoding recorded for partId, or
		/// ips62c31ac.d until that part is parsed.
		/// </summary>
		private nsoftware.core.j2cs.ips62c31b partEncoding = null;

		private ips62c31g pendingError = null;

		/// <summary>
		/// Receives every event raised here. When it is null, the events are dropped.
		/// </summary>
		internal ips62c31b6 jp = null;
	}

}
