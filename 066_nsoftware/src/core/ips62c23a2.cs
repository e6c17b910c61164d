/*
 * Runs an SMTP client on top of the ips62c23i base. Most public action methods pass an action code
 * to j and DoAction, which allow one action at a time. For each action, DoAction connects with
 * EHLO or HELO and optional AUTH LOGIN or CRAM-MD5, runs the command, and disconnects afterwards
 * unless the connection was already open or the action was a plain connect. SendMessage writes the
 * envelope, the RCPT TO lines, the headers built by u and the body either to the server or, while
 * queueStream is open, into a queue file. h records a message this way and renames the file to a
 * .queued name; z later replays each file the ips62c23ab filter lists over one connection through
 * SendQueuedFile. Progress and errors go to the optional ips62c23bg owner, and most of these
 * callbacks are skipped while cz is non-null.
 */
namespace nsoftware.core
{
	using System;
	using System.IO;
	
	using nsoftware.core.j2cs;
	internal class ips62c23a2 : ips62c23i
	{
		/// <summary>
		/// Bytes of "220", set in the static constructor; a2 matches a server response against them
		/// to recognise the greeting.
		/// </summary>
		protected internal static byte[] gv;

		/// <summary>
		/// Bytes of "250"; a2 treats a matching response as the acknowledgement of its HELO.
		/// </summary>
		protected internal static byte[] gw;

		/// <summary>
		/// Only the line terminator ips62c23bj.g; a2 answers a 250 with this empty line.
		/// </summary>
		protected internal static byte[] gx;

		/// <summary>
		/// Used for the From header and for MAIL FROM when returnPath is unset; SendMessage throws
		/// error 164 when sender.b() is 0.
		/// </summary>
		private nsoftware.core.j2cs.ips62c23f sender;

		/// <summary>
		/// Used for the To header, walked by ips62c23b5 for RCPT TO, and sent with EXPN and VRFY;
		/// Verify overwrites it with the server's reply line.
		/// </summary>
		private nsoftware.core.j2cs.ips62c23f sendTo;

		private nsoftware.core.j2cs.ips62c23f cc;

		/// <summary>
		/// Used only for RCPT TO and never written as a header; a rejected address here does not
		/// stop the send.
		/// </summary>
		private nsoftware.core.j2cs.ips62c23f bcc;

		private nsoftware.core.j2cs.ips62c23f replyTo;

		private nsoftware.core.j2cs.ips62c23f subject;

		/// <summary>
		/// Extra header text that u appends after the built headers, or returns alone when it
		/// passes the g test with the terminator.
		/// </summary>
		private nsoftware.core.j2cs.ips62c23f otherHeaders;

		private nsoftware.core.j2cs.ips62c23f messageText;

		/// <summary>
		/// Code of the running action, with 0 meaning idle; DoAction refuses a new action with
		/// error 166 while it is not 0, and the value 5 makes m pass each 2xx reply text to e.
		/// </summary>
		private int currentAction = 0;

		/// <summary>
		/// Passed to q.a and q.b whenever header or command text is built; h(int) stores values
		/// below 1 as 0.
		/// </summary>
		private int maxHeaderLength = 72;

		/// <summary>
		/// Name sent with EHLO or HELO; when heloName.b() is 0, Connect uses Dns.GetHostName
		/// instead.
		/// </summary>
		private nsoftware.core.j2cs.ips62c23f heloName = nsoftware.core.j2cs.ips62c23f.a("");

		/// <summary>
		/// Command that action 10 sends after connecting; set by l(command).
		/// </summary>
		private nsoftware.core.j2cs.ips62c23f rawCommand = nsoftware.core.j2cs.ips62c23f.a("");

		/// <summary>
		/// User and password are sent by AUTH LOGIN only when both have b() above zero, and by
		/// CRAM-MD5 whenever base.k is 1.
		/// </summary>
		private nsoftware.core.j2cs.ips62c23f user = nsoftware.core.j2cs.ips62c23f.a("");

		private nsoftware.core.j2cs.ips62c23f password = nsoftware.core.j2cs.ips62c23f.a("");

		/// <summary>
		/// When returnPath.b() is above zero, SendMessage uses it instead of sender for MAIL FROM.
		/// </summary>
		private nsoftware.core.j2cs.ips62c23f returnPath = nsoftware.core.j2cs.ips62c23f.a("");

		/// <summary>
		/// When true, Connect tries EHLO first and falls back to HELO if EHLO raises ips62c23aw.
		/// </summary>
		private bool useExtendedHello = true;

		/// <summary>
		/// Decides what happens to a queue file once it is sent: true renames it to .sent, false
		/// deletes it.
		/// </summary>
		private bool keepQueue = false;

		/// <summary>
		/// While non-null, commands and message data go into this file instead of to the server,
		/// and no replies are read; OpenQueueFile and CloseQueueFile set and clear it.
		/// </summary>
		private nsoftware.core.j2cs.ips62c23n queueStream;

		/// <summary>
		/// Caches messageText as encoded by q.d; aq fills it, while o and ResetFields clear it so
		/// the next aq encodes again.
		/// </summary>
		private byte[] messageBytes;

		/// <summary>
		/// Set by a2 once a 250 follows its HELO, so a later 220 returns true without a second
		/// HELO; Connect clears it before each connect.
		/// </summary>
		private bool greetingAcknowledged;

		private nsoftware.core.j2cs.ips62c23f dispositionNotificationTo = ips62c23bj.d;

		private nsoftware.core.j2cs.ips62c23f returnReceiptTo = ips62c23bj.d;

		/// <summary>
		/// Priority, importance and sensitivity codes 1 to 3 each add one header in u; 0 or any
		/// other value adds none.
		/// </summary>
		private int priority = 0;

		private int importance = 0;

		private int sensitivity = 0;

		/// <summary>
		/// Receives log, progress and error callbacks; it stays null when the constructor's owner
		/// is not an ips62c23bg, and then every callback is skipped.
		/// </summary>
		private ips62c23bg owner = null;

		/// <summary>
		/// Holds the Date value; ResetFields and each finished send write "*" here, which ay
		/// handles through its g("*") branch.
		/// </summary>
		private ips62c23b3 dateHeader = new ips62c23b3();

		/// <summary>
		/// Builds the Message-Id from sender in ai; SendMessage sets it to "*" after writing the
		/// headers, as it does for dateHeader.
		/// </summary>
		private ips62c23a messageIdGenerator = new ips62c23a();

		/// <summary>
		/// Keeps owner only when it is an ips62c23bg. An ips62c23aw from t(5000) or s(25) is
		/// ignored so construction still completes, then ResetFields clears the message fields and
		/// n is set to 25.
		/// </summary>
		public ips62c23a2(System.Object owner, System.Object context) : base(owner, context) 
		{
			if (owner is ips62c23bg) 
			{
				this.owner = (ips62c23bg) owner;
			}
			base.d(ips62c23bj.ce);
			try 
			{
				((ips62c23e)this).t(5000);
				base.s(25);
			}
			catch (ips62c23aw) 
			{
			}
			this.ResetFields();
			base.n = 25;
		}

		/// <summary>
		/// Handles the KeepQueue, OtherHeaders, MaxHeaderLength, Hello and ReturnPath settings.
		/// When setting.a() is true it returns the current value as text; otherwise it stores the
		/// new value and returns ips62c23bj.d. Any other name goes to base.bk.
		/// </summary>
		protected internal override nsoftware.core.j2cs.ips62c23f bk(ips62c23af setting) 
		{
			if (setting.a(nsoftware.core.j2cs.ips62c23f.a("KeepQueue"))) 
			{
				if (setting.a()) 
				{
					return nsoftware.core.j2cs.ips62c23f.a(string.Concat(nsoftware.core.j2cs.ips62c23f.a(ips62c23bj.d), this.keepQueue));
				}
				this.keepQueue = setting.d();
			}
			else 
				if (setting.a(nsoftware.core.j2cs.ips62c23f.a("OtherHeaders"))) 
			{
				if (setting.a()) 
				{
					return this.at();
				}
				this.y(setting.f());
			}
			else 
				if (setting.a(nsoftware.core.j2cs.ips62c23f.a("MaxHeaderLength"))) 
			{
				if (setting.a()) 
				{
					return nsoftware.core.j2cs.ips62c23f.a(string.Concat(nsoftware.core.j2cs.ips62c23f.a(ips62c23bj.d), this.x()));
				}
				this.h(setting.b());
			}
			else 
				if (setting.a(nsoftware.core.j2cs.ips62c23f.a("Hello"))) 
			{
				if (setting.a()) 
				{
					return nsoftware.core.j2cs.ips62c23f.a(ips62c23bj.d, this.al());
				}
				this.ab(setting.c());
			}
			else 
				if (setting.a(nsoftware.core.j2cs.ips62c23f.a("ReturnPath"))) 
			{
				if (setting.a()) 
				{
					return this.returnPath;
				}
				this.returnPath = setting.c();
			}
			else 
			{
				return base.bk(setting);
			}
			return ips62c23bj.d;
		}

		/// <summary>
		/// Chooses the reply to a server response. Responses matching gs or gt return false at
		/// once. A 220 gets a HELO in reply[0], or returns true if a 250 has already acknowledged
		/// one. A 250 marks the greeting acknowledged and replies with an empty line. Anything else
		/// is passed to f as error 161. Every path except the acknowledged 220 returns false.
		/// </summary>
		internal override bool a2(byte[] response, bool flag, byte[][] reply) 
		{
			nsoftware.core.j2cs.ips62c23f localHost;
			if (ips62c23bt.b(response, ips62c23i.gs) == 0 || ips62c23bt.b(response, ips62c23i.gt) == 0) 
			{
				return false;
			}
			if (ips62c23bt.b(response, ips62c23a2.gv) == 0) 
			{
				if (this.greetingAcknowledged) 
				{
					return true;
				}
				try 
				{
					// An IOException while building the HELO line goes to f instead of being
					// thrown, and reply[0] is left unset.
					localHost = nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23s.a().ToString());
					reply[0] = ips62c23a0.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("HELO "), localHost), ips62c23bj.g));
				}
				catch (IOException ex) 
				{
					this.f(new ips62c23aw((System.Exception) ex));
				}
			}
			else 
				if (ips62c23bt.b(response, ips62c23a2.gw) == 0) 
			{
				this.greetingAcknowledged = true;
				reply[0] = ips62c23a2.gx;
			}
			else 
			{
				this.f(new ips62c23p(161, nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("SMTP protocol error. "), ips62c23a0.a(response)), nsoftware.core.j2cs.ips62c23f.a("."))));
			}
			return false;
		}

		/// <summary>
		/// These wrappers each pass one action code to j: am 1 connects, aj 2 disconnects, s 5
		/// expands, a1 0, aa 4 resets fields, ab 3 sends with MAIL, ag 7 SAML, p 9 SEND, ar 8 SOML,
		/// and u 6 verifies.
		/// </summary>
		public void am()
		{
			this.j(1);
		}

		public void aj()
		{
			this.j(2);
		}

		/// <summary>
		/// Sets the address as sendTo first, because Expand sends EXPN with sendTo.
		/// </summary>
		public void s(nsoftware.core.j2cs.ips62c23f address)
		{
			this.w(address);
			this.j(5);
		}

		/// <summary>
		/// Code 0 makes DoAction call s() without the busy check, so it does not wait for a running
		/// action to finish.
		/// </summary>
		public void a1()
		{
			this.j(0);
		}

		/// <summary>
		/// Replays a queue directory: when directory.c() is true, every file the ips62c23ab filter
		/// lists is sent in list order over one connection. An empty list returns before
		/// connecting. Disconnect runs in finally, so a file that throws ends the loop and still
		/// closes the session.
		/// </summary>
		public void z(nsoftware.core.j2cs.ips62c23f queueDirectory)
		{
			nsoftware.core.j2cs.ips62c23l directory;
			nsoftware.core.j2cs.ips62c23f[] files;
			int index;
			lock (((ips62c23bj)this).s)
			{
				directory = new nsoftware.core.j2cs.ips62c23l(nsoftware.core.j2cs.ips62c23f.a(queueDirectory));
				// queueDirectory is replaced by directory.e(), and SendQueuedFile joins each file
				// name onto that form.
				queueDirectory = nsoftware.core.j2cs.ips62c23f.a(directory.e());
				if (directory.c())
				{
					files = directory.a((nsoftware.core.j2cs.ips62c23r) new ips62c23ab());
					if (files.Length == 0)
					{
						return ;
					}
					try
					{
						try
						{
							this.Connect();
							for (index = 0; index < files.Length; index++)
							{
								this.SendQueuedFile(queueDirectory, files[index]);
							}
						}
						catch (ips62c23aw ex)
						{
							throw ex;
						}
					}
					finally
					{
						this.Disconnect();
					}
				}
			}
		}

		/// <summary>
		/// Sends one file written by h. It renames the file to baseName.sending and replays the
		/// recorded lines through m up to and including the DATA line. It then streams the rest of
		/// the file as message data and calls m(null), which sends no command of its own but still
		/// checks the server's replies. The finally block renames or deletes the file according to
		/// the outcome.
		/// </summary>
		private void SendQueuedFile(nsoftware.core.j2cs.ips62c23f directory, nsoftware.core.j2cs.ips62c23f fileName)
		{
			nsoftware.core.j2cs.ips62c23l file;
			nsoftware.core.j2cs.ips62c23i reader;
			nsoftware.core.j2cs.ips62c23f path;
			nsoftware.core.j2cs.ips62c23f baseName;
			bool sent;
			nsoftware.core.j2cs.ips62c23f line;
			byte[] buffer;
			int count;
			lock (((ips62c23bj)this).s)
			{
				this.z();
				file = null;
				reader = null;
				// ips62c23l.a() is placed between directory and fileName unless
				// directory.b(ips62c23l.a()) is true.
				if (!directory.b(nsoftware.core.j2cs.ips62c23l.a()))
				{
					directory = nsoftware.core.j2cs.ips62c23f.a(directory, nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23l.a()));
				}
				path = nsoftware.core.j2cs.ips62c23f.a(directory, fileName);
				// baseName is path up to path.d("."); if d gives the index of the dot in
				// q/msg.queued, baseName is q/msg, and the .sending, .sent and .failed names are
				// built from it.
				baseName = nsoftware.core.j2cs.ips62c23f.a(path.a(0, path.d(".")));
				sent = false;
				try
				{
					try
					{
						file = new nsoftware.core.j2cs.ips62c23l(nsoftware.core.j2cs.ips62c23f.a(path));
						if (!file.a(new nsoftware.core.j2cs.ips62c23l(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(baseName, nsoftware.core.j2cs.ips62c23f.a(".sending"))))))
						{
							throw new ips62c23k(306, nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Could not create file \""), baseName), nsoftware.core.j2cs.ips62c23f.a(".sending\".")));
						}
						file = new nsoftware.core.j2cs.ips62c23l(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(baseName, nsoftware.core.j2cs.ips62c23f.a(".sending"))));
						reader = new nsoftware.core.j2cs.ips62c23i(nsoftware.core.j2cs.ips62c23f.a(file.e()), nsoftware.core.j2cs.ips62c23f.a("r"));
						// RSET clears any earlier transaction on the shared connection before the
						// recorded envelope is replayed.
						this.m(nsoftware.core.j2cs.ips62c23f.a("RSET"));
						line = nsoftware.core.j2cs.ips62c23f.a("");
						// Each line goes through m, so every reply is checked. The loop ends after
						// the line for which c("DATA") holds, or at a line whose b() is 0.
						while ((line = nsoftware.core.j2cs.ips62c23f.a(reader.b())).b() > 0)
						{
							this.m(line);
							if (line.c("DATA"))
							{
								break;
							}
						}
						// The buffer size comes from bx(); a negative value throws
						// OverflowException in the checked uint cast.
						buffer = new byte[(int) checked((uint) this.bx())];
						count = 0;
						this.ae();
						// The remaining bytes, which hold the headers, body and closing "." that
						// SendMessage recorded, are sent with mode 2 between the ae and a5
						// callbacks.
						while ((count = reader.af(buffer, 0, buffer.Length)) > 0)
						{
							this.a(buffer, 0, count, 2);
						}
						this.a5();
						this.m(null);
						sent = true;
					}
					catch (IOException)
					{
						// An IOException becomes error 305; the finally block below still runs and
						// renames the file to .failed.
						throw new ips62c23k(305, nsoftware.core.j2cs.ips62c23f.a("Could not read file."));
					}
				}
				finally
				{
					try
					{
						if (reader != null)
						{
							reader.a();
						}
					}
					catch (IOException)
					{
					}
					// Runs whether or not the send worked. If the .sending rename itself failed,
					// file still refers to the original path, so that file is the one renamed to
					// .failed. A failed rename or delete here throws 306 or 304 in place of any
					// exception already in flight.
					if (sent)
					{
						if (this.keepQueue)
						{
							if (!file.a(new nsoftware.core.j2cs.ips62c23l(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(baseName, nsoftware.core.j2cs.ips62c23f.a(".sent"))))))
							{
								throw new ips62c23k(306, nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Could not create file \""), baseName), nsoftware.core.j2cs.ips62c23f.a(".sent\".")));
							}
						}
						else 
							if (!file.d())
						{
							throw new ips62c23k(304, nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Could not delete file \""), baseName), nsoftware.core.j2cs.ips62c23f.a(".sending\".")));
						}
					}
					else 
						if (!file.a(new nsoftware.core.j2cs.ips62c23l(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(baseName, nsoftware.core.j2cs.ips62c23f.a(".failed"))))))
					{
						throw new ips62c23k(306, nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Could not create file \""), baseName), nsoftware.core.j2cs.ips62c23f.a(".failed\".")));
					}
				}
			}
		}

		/// <summary>
		/// Records the current message into a queue file rather than sending it. It opens
		/// queueStream at the path, runs action 3 so SendMessage writes the whole transaction into
		/// the file, and closes the file. It then renames the file to baseName.queued, and while
		/// that fails it tries baseName_0.queued, baseName_1.queued and so on through
		/// baseName_9999.queued.
		/// </summary>
		public nsoftware.core.j2cs.ips62c23f h(nsoftware.core.j2cs.ips62c23f queueDirectory)
		{
			nsoftware.core.j2cs.ips62c23l file;
			nsoftware.core.j2cs.ips62c23f path;
			nsoftware.core.j2cs.ips62c23f baseName;
			int attempt;
			nsoftware.core.j2cs.ips62c23f result;
			lock (((ips62c23bj)this).s)
			{
				file = null;
				file = nsoftware.core.j2cs.ips62c23l.a(nsoftware.core.j2cs.ips62c23f.a(queueDirectory));
				path = nsoftware.core.j2cs.ips62c23f.a(file.e());
				try
				{
					// CloseQueueFile runs in finally, so queueStream is null again even if the
					// send throws, and later actions use the server.
					this.OpenQueueFile(path);
					this.ab();
				}
				finally
				{
					this.CloseQueueFile();
				}
				baseName = nsoftware.core.j2cs.ips62c23f.a(path.a(0, path.d(".")));
				attempt = 0;
				while (!file.a(new nsoftware.core.j2cs.ips62c23l(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(baseName, nsoftware.core.j2cs.ips62c23f.a(".queued"))))) && attempt < 10000)
				{
					baseName = nsoftware.core.j2cs.ips62c23f.a(string.Concat(path.a(0, path.d(".")), "_", attempt++));
				}
				result = nsoftware.core.j2cs.ips62c23f.a(file.e());
			}
			return result;
		}

		public void aa()
		{
			this.j(4);
		}

		public virtual void ab()
		{
			this.j(3);
		}

		public void ag()
		{
			this.j(7);
		}

		public void p()
		{
			this.j(9);
		}

		public void ar()
		{
			this.j(8);
		}

		public void u(nsoftware.core.j2cs.ips62c23f address)
		{
			this.w(address);
			this.j(6);
		}

		/// <summary>
		/// Same as a(command, null): the command is sent to the server and its reply lines are
		/// checked.
		/// </summary>
		internal void m(nsoftware.core.j2cs.ips62c23f command)
		{
			this.a(command, (nsoftware.core.j2cs.ips62c23n) null);
		}

		/// <summary>
		/// A non-null command is logged with direction 0. With a queue file, the command and
		/// terminator are written there as bytes, with failures raised as error 304. Otherwise b
		/// sends the command, and each pass logs base.f with direction 1 and checks it by SMTP
		/// reply class before bd() runs for the next line.
		/// </summary>
		internal void a(nsoftware.core.j2cs.ips62c23f command, nsoftware.core.j2cs.ips62c23n queueFile)
		{
			if (command != null)
			{
				this.a(0, command);
			}
			if (queueFile != null)
			{
				try
				{
					queueFile.a(ips62c23a0.b(nsoftware.core.j2cs.ips62c23f.a(command, ips62c23bj.g)));
				}
				catch (IOException ex)
				{
					throw new ips62c23k(304, nsoftware.core.j2cs.ips62c23f.a(ex.Message));
				}
			}
			else 
			{
				this.b(command, ips62c23bj.g);
				bool failed = false;
				while (true)
				{
					this.a(1, base.f);
					int length = base.f.b();
					bool moreLines = false;
					if (length > 0)
					{
						// A reply starting with '1' keeps reading and '3' ends the reply. A reply
						// starting with '2' continues only when its fourth character is '-':
						// "250-SIZE" continues, "250 OK" ends. Any other start, or a line with b()
						// of 0, throws error 161 with the line's text.
						switch (base.f.b(0))
						{
							case '1':
								moreLines = true;
								break;

							case '2':
								if (length > 3)
								{
									// During EXPN each 2xx line is reported through e as
									// base.f.a(4), the text after the code and separator.
									if (this.currentAction == 5)
									{
										this.e(nsoftware.core.j2cs.ips62c23f.a(base.f.a(4)));
									}
									moreLines = base.f.b(3) == '-';
								}
								break;

							case '3':
								break;

							default:
								failed = true;
								break;
						}
					}
					else 
					{
						failed = true;
					}
					if (failed)
					{
						throw new ips62c23aw(161, nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("SMTP protocol error. "), base.f), nsoftware.core.j2cs.ips62c23f.a(".")));
					}
					if (!moreLines)
					{
						break;
					}
					this.bd();
				}
			}
		}

		private nsoftware.core.j2cs.ips62c23f ExtractAddress(nsoftware.core.j2cs.ips62c23f address)
		{
			int start = address.b('<') + 1;
			int end = address.b('>');
			if (end == -1)
			{
				end = address.b();
			}
			if (end - start > 256)
			{
				end = start + 256;
			}
			nsoftware.core.j2cs.ips62c23f result = nsoftware.core.j2cs.ips62c23f.a(address.a(start, end));
			return result;
		}

		/// <summary>
		/// Builds the header block. When otherHeaders passes the g test with the terminator,
		/// otherHeaders.a(2) is returned alone. Otherwise it appends, in this order: To, From, an
		/// optional Content-Type, Subject, Reply-To, Date, Message-Id, Cc, the two receipt headers,
		/// the priority, importance and sensitivity lines, and otherHeaders. Every line except the
		/// last ends with the terminator.
		/// </summary>
		public nsoftware.core.j2cs.ips62c23f u()
		{
			nsoftware.core.j2cs.ips62c23g headers;
			int contentTypeIndex;
			nsoftware.core.j2cs.ips62c23f result;
			if (this.otherHeaders.g(nsoftware.core.j2cs.ips62c23f.a(ips62c23bj.g)))
			{
				result = nsoftware.core.j2cs.ips62c23f.a(this.otherHeaders.a(2));
			}
			else 
			{
				headers = new nsoftware.core.j2cs.ips62c23g();
				if (this.sendTo.b() > 0)
				{
					headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(((ips62c23bj)this).q.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("To: "), this.sendTo), this.maxHeaderLength), ips62c23bj.g)));
				}
				if (this.sender.b() > 0)
				{
					headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(((ips62c23bj)this).q.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("From: "), this.sender), this.maxHeaderLength), ips62c23bj.g)));
				}
				// Content-Type text/plain with q.c() as charset is added only when q.c() has b()
				// above zero. It is skipped when the first "content-type:" found in
				// otherHeaders.c() sits at index 0 or directly after a terminator.
				if (((ips62c23bj)this).q.c().b() > 0)
				{
					contentTypeIndex = this.otherHeaders.c().IndexOf("content-type:");
					if (contentTypeIndex == -1 || contentTypeIndex > 0 && this.otherHeaders.a(nsoftware.core.j2cs.ips62c23f.a(ips62c23bj.g), contentTypeIndex) + 2 != contentTypeIndex)
					{
						headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(((ips62c23bj)this).q.b(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Content-Type: text/plain; charset="), ((ips62c23bj)this).q.c()), this.maxHeaderLength), ips62c23bj.g)));
					}
				}
				if (this.subject.b() > 0)
				{
					headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(((ips62c23bj)this).q.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Subject: "), this.subject), this.maxHeaderLength), ips62c23bj.g)));
				}
				if (this.replyTo.b() > 0)
				{
					headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(((ips62c23bj)this).q.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Reply-To: "), this.replyTo), this.maxHeaderLength), ips62c23bj.g)));
				}
				headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(((ips62c23bj)this).q.b(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Date: "), this.ay()), this.maxHeaderLength), ips62c23bj.g)));
				headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(((ips62c23bj)this).q.b(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Message-Id: <"), this.ai()), nsoftware.core.j2cs.ips62c23f.a(">")), this.maxHeaderLength), ips62c23bj.g)));
				if (this.cc.b() > 0)
				{
					headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(((ips62c23bj)this).q.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Cc: "), this.cc), this.maxHeaderLength), ips62c23bj.g)));
				}
				// The two receipt headers skip q.a and q.b, so maxHeaderLength does not apply to
				// them.
				if (this.dispositionNotificationTo.b() > 0)
				{
					headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Disposition-Notification-To: "), this.dispositionNotificationTo), ips62c23bj.g)));
				}
				if (this.returnReceiptTo.b() > 0)
				{
					headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Return-Receipt-To: "), this.returnReceiptTo), ips62c23bj.g)));
				}
				switch (this.priority)
				{
					case 1:
					{
						headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Priority: Normal"), ips62c23bj.g)));
						break;
					}

					case 2:
					{
						headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Priority: Urgent"), ips62c23bj.g)));
						break;
					}

					case 3:
					{
						headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Priority: Non-Urgent"), ips62c23bj.g)));
						break;
					}
				}
				switch (this.importance)
				{
					case 1:
					{
						headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Importance: High"), ips62c23bj.g)));
						break;
					}

					case 2:
					{
						headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Importance: Normal"), ips62c23bj.g)));
						break;
					}

					case 3:
					{
						headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Importance: Low"), ips62c23bj.g)));
						break;
					}
				}
				switch (this.sensitivity)
				{
					case 1:
					{
						headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Sensitivity: Personal"), ips62c23bj.g)));
						break;
					}

					case 2:
					{
						headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Sensitivity: Private"), ips62c23bj.g)));
						break;
					}

					case 3:
					{
						headers.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("Sensitivity: Company-Confidential"), ips62c23bj.g)));
						break;
					}
				}
				if (this.otherHeaders.b() > 0)
				{
					headers.a(nsoftware.core.j2cs.ips62c23f.a(this.otherHeaders));
				}
				result = headers.a();
			}
			return result;
		}

		/// <summary>
		/// Runs one mail transaction, live or into queueStream. sender and sendTo must have b()
		/// above zero, or errors 164 and 165 are thrown. RSET is sent only when no queue file is
		/// open. Then come the given verb with FROM and the extracted return path or sender, one
		/// RCPT TO per address in sendTo, cc and bcc, DATA, the headers, the body and the closing
		/// ".".
		/// </summary>
		private void SendMessage(nsoftware.core.j2cs.ips62c23f command)
		{
			nsoftware.core.j2cs.ips62c23m recipients;
			if (this.sender.b() == 0)
			{
				throw new ips62c23p(164);
			}
			if (this.sendTo.b() == 0)
			{
				throw new ips62c23p(165);
			}
			if (this.queueStream == null)
			{
				this.m(nsoftware.core.j2cs.ips62c23f.a("RSET"));
			}
			this.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(command, nsoftware.core.j2cs.ips62c23f.a(" FROM: <")), this.ExtractAddress(this.returnPath.b() > 0 ? this.returnPath : this.sender)), nsoftware.core.j2cs.ips62c23f.a(">")), this.queueStream);
			recipients = new ips62c23b5(this.sendTo);
			while (recipients.bd())
			{
				this.a(nsoftware.core.j2cs.ips62c23f.a(string.Concat("RCPT TO: <", recipients.bc(), ">")), this.queueStream);
			}
			recipients = new ips62c23b5(this.cc);
			while (recipients.bd())
			{
				this.a(nsoftware.core.j2cs.ips62c23f.a(string.Concat("RCPT TO: <", recipients.bc(), ">")), this.queueStream);
			}
			recipients = new ips62c23b5(this.bcc);
			while (recipients.bd())
			{
				// A rejected Bcc recipient is skipped so the message still goes to the rest; a
				// rejected To or Cc recipient aborts the send.
				try
				{
					this.a(nsoftware.core.j2cs.ips62c23f.a(string.Concat("RCPT TO: <", recipients.bc(), ">")), this.queueStream);
				}
				catch (ips62c23aw)
				{
				}
			}
			this.a(nsoftware.core.j2cs.ips62c23f.a("DATA"), this.queueStream);
			base.a(nsoftware.core.j2cs.ips62c23f.a(this.u(), ips62c23bj.g), (nsoftware.core.j2cs.ips62c23k) this.queueStream);
			// Both are set to "*" once the headers are written, the same state ResetFields leaves
			// them in.
			this.dateHeader.b(nsoftware.core.j2cs.ips62c23f.a("*"));
			this.messageIdGenerator.a(nsoftware.core.j2cs.ips62c23f.a("*"));
			byte[] text = this.aq();
			// An empty body is skipped. Otherwise l is reset to 0 and the bytes go through
			// ips62c23bt and ips62c23a0.a(buffer).d() with mode 2, between the ae and a5
			// callbacks.
			if (text.Length > 0)
			{
				base.l = 0L;
				this.ae();
				ips62c23bt buffer = new ips62c23bt().a(text);
				this.a(ips62c23a0.a(buffer).d(), 2, (nsoftware.core.j2cs.ips62c23k) this.queueStream);
				this.a5();
			}
			// When base.h.b() is above zero, ips62c23i.d is sent after the body in the same way.
			if (base.h.b() > 0)
			{
				base.l = 0L;
				this.ae();
				this.a(ips62c23i.d, 2, this.queueStream);
				this.a5();
			}
			// A terminator and then the "." line end DATA; the "." goes through a(command,
			// queueFile), so its reply is checked on a live connection.
			base.a(ips62c23bj.g, (nsoftware.core.j2cs.ips62c23k) this.queueStream);
			this.a(nsoftware.core.j2cs.ips62c23f.a("."), this.queueStream);
		}

		/// <summary>
		/// Maps action codes to the verb SendMessage uses: 3 MAIL, 7 SAML, 8 SOML and 9 SEND. Other
		/// codes do nothing.
		/// </summary>
		private void SendByAction(int action)
		{
			int selected = action;
			switch (selected)
			{
				case 8:
				{
					this.SendMessage(nsoftware.core.j2cs.ips62c23f.a("SOML"));
					break;
				}

				case 7:
				{
					this.SendMessage(nsoftware.core.j2cs.ips62c23f.a("SAML"));
					break;
				}

				case 9:
				{
					this.SendMessage(nsoftware.core.j2cs.ips62c23f.a("SEND"));
					break;
				}

				case 3:
				{
					this.SendMessage(nsoftware.core.j2cs.ips62c23f.a("MAIL"));
					break;
				}
			}
		}

		private void Expand()
		{
			// currentAction is 5 here, so m passes each 2xx line of the EXPN reply to e.
			this.m(((ips62c23bj)this).q.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("EXPN "), this.sendTo), this.maxHeaderLength));
		}

		private void Verify()
		{
			this.m(((ips62c23bj)this).q.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("VRFY "), this.sendTo), this.maxHeaderLength));
			// sendTo takes base.f, the last reply line m handled, so az returns the server's
			// answer after a verify.
			this.sendTo = base.f;
		}

		/// <summary>
		/// Clears every address, text and receipt field, plus base.h, to ips62c23bj.d. It drops the
		/// cached body bytes, puts "*" in dateHeader and sets the three level codes to 0. user,
		/// password, heloName and the Message-Id generator are left unchanged.
		/// </summary>
		private void ResetFields()
		{
			this.sender = this.sendTo = this.cc = this.bcc = this.replyTo = this.subject = this.otherHeaders = this.messageText = base.h = this.returnReceiptTo = this.dispositionNotificationTo = this.returnPath = ips62c23bj.d;
			this.messageBytes = null;
			this.dateHeader.b(nsoftware.core.j2cs.ips62c23f.a("*"));
			this.sensitivity = this.importance = this.priority = 0;
		}

		/// <summary>
		/// Does nothing while br() is true. Otherwise it picks the local name, calls ba() and reads
		/// the greeting with m(null) unless ax is 2, then sends EHLO or HELO. It authenticates
		/// according to base.k: 0 runs AUTH LOGIN with user and password, each passed through an
		/// ips62c23ao encoder, and 1 runs CRAM-MD5. Any ips62c23aw disconnects before it is
		/// rethrown.
		/// </summary>
		private void Connect()
		{
			if (!this.br())
			{
				nsoftware.core.j2cs.ips62c23f localName = this.heloName;
				if (this.heloName.b() == 0)
				{
					try
					{
						localName = nsoftware.core.j2cs.ips62c23f.a(System.Net.Dns.GetHostName());
					}
					catch (nsoftware.core.j2cs.ips62c23h ex)
					{
						throw new ips62c23aw((System.Exception) ex);
					}
				}
				this.a(2, nsoftware.core.j2cs.ips62c23f.a("Connecting to mail server."));
				this.greetingAcknowledged = false;
				this.ba();
				try
				{
					if (base.ax != 2)
					{
						this.m(null);
					}
					bool useHelo = true;
					if (this.useExtendedHello)
					{
						try
						{
							this.m(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("EHLO "), localName));
							// useHelo becomes false only when EHLO got through m without an
							// exception.
							useHelo = false;
						}
						catch (ips62c23aw)
						{
						}
					}
					if (useHelo)
					{
						this.m(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a("HELO "), localName));
					}
					ips62c23ao encoder = new ips62c23ao(null, ((ips62c23bj)this).s);
					encoder.dl = 1;
					switch (base.k)
					{
						case 0:
						{
							if (this.user.b() > 0 && this.password.b() > 0)
							{
								this.m(nsoftware.core.j2cs.ips62c23f.a("AUTH LOGIN"));
								encoder.a(ips62c23a0.b(this.user));
								encoder.e(4);
								this.m(ips62c23a0.a(encoder.w()));
								encoder.a(ips62c23a0.b(this.password));
								encoder.e(4);
								this.m(ips62c23a0.a(encoder.w()));
							}
							break;
						}

						case 1:
						{
							this.m(nsoftware.core.j2cs.ips62c23f.a("AUTH CRAM-MD5"));
							// The challenge is the reply text after base.f.f(" "); the answer is
							// built by a(challenge bytes, user, password).
							nsoftware.core.j2cs.ips62c23f challenge = nsoftware.core.j2cs.ips62c23f.a(base.f.a(base.f.f(" ") + 1));
							nsoftware.core.j2cs.ips62c23f answer = new nsoftware.core.j2cs.ips62c23f(this.a(ips62c23a0.b(challenge), this.user, this.password));
							this.m(answer);
							break;
						}
					}
				}
				catch (ips62c23aw ex)
				{
					this.Disconnect();
					throw ex;
				}
			}
		}

		/// <summary>
		/// Only while br() is true: logs, sends QUIT and calls d(false). Exceptions from either
		/// step are swallowed, so a refused QUIT still closes the connection.
		/// </summary>
		private void Disconnect()
		{
			if (this.br())
			{
				try
				{
					this.a(2, nsoftware.core.j2cs.ips62c23f.a("Forcing disconnection from SMTP server."));
					this.m(nsoftware.core.j2cs.ips62c23f.a("QUIT"));
				}
				catch (System.Exception)
				{
				}
				try
				{
					base.d(false);
				}
				catch (System.Exception)
				{
				}
			}
		}

		public bool w()
		{
			bool idle = this.currentAction == 0;
			return idle;
		}

		public void j(int action)
		{
			this.DoAction(action);
		}

		/// <summary>
		/// Code 0 calls s() without taking the lock. Any other code is refused with error 166 while
		/// an action runs; otherwise it is recorded, run and followed by cleanup. An ips62c23aw
		/// from the action is passed to f, and then the finally block handles disconnecting and cz.
		/// </summary>
		private void DoAction(int action)
		{
			if (action == 0)
			{
				this.s();
			}
			else 
			{
				lock (((ips62c23bj)this).s)
				{
					if (this.currentAction != 0)
					{
						throw new ips62c23p(166);
					}
					this.z();
					this.currentAction = action;
				}
				// Decided before the action runs. Two ab() calls on a closed connection each open
				// and close a session, while am() first keeps one session for both.
				bool stayConnected = this.br() || action == 1;
				try
				{
					try
					{
						int selected = action;
						switch (selected)
						{
							case 3:
							case 7:
							case 8:
							case 9:
							{
								// With a queue file open, the transaction is only recorded and no
								// connection is made.
								if (this.queueStream == null)
								{
									this.Connect();
								}
								this.SendByAction(action);
								break;
							}

							case 1:
							{
								this.Connect();
								break;
							}

							case 2:
							{
								this.Disconnect();
								break;
							}

							case 4:
							{
								this.ResetFields();
								break;
							}

							case 5:
							{
								this.Connect();
								this.Expand();
								break;
							}

							case 6:
							{
								this.Connect();
								this.Verify();
								break;
							}

							case 10:
							{
								this.Connect();
								if (this.rawCommand.b() > 0)
								{
									this.m(this.rawCommand);
								}
								break;
							}
						}
					}
					catch (ips62c23aw ex)
					{
						this.f(ex);
					}
				}
				finally
				{
					// When cz is non-null it is thrown here, after the disconnect; for code 201,
					// a(false, true) is tried first. currentAction returns to 0 and ao() runs in
					// every case.
					if (!stayConnected)
					{
						this.Disconnect();
					}
					lock (((ips62c23bj)this).s)
					{
						try
						{
							if ((System.Object) this.cz != null)
							{
								if (this.cz.b() == 201)
								{
									try
									{
										base.a(false, true);
									}
									catch (ips62c23aw)
									{
									}
								}
								throw this.cz;
							}
						}
						finally
						{
							this.currentAction = 0;
							this.ao();
						}
					}
				}
			}
		}

		/// <summary>
		/// As in the other string setters, null is stored as ips62c23bj.d, so the b() calls on
		/// these fields never see null.
		/// </summary>
		public void v(nsoftware.core.j2cs.ips62c23f value)
		{
			this.user = value != null ? value : ips62c23bj.d;
		}

		public nsoftware.core.j2cs.ips62c23f a4()
		{
			nsoftware.core.j2cs.ips62c23f result = this.user;
			return result;
		}

		public void x(nsoftware.core.j2cs.ips62c23f value)
		{
			this.password = value != null ? value : ips62c23bj.d;
		}

		public nsoftware.core.j2cs.ips62c23f ah()
		{
			nsoftware.core.j2cs.ips62c23f result = this.password;
			return result;
		}

		public nsoftware.core.j2cs.ips62c23f au()
		{
			nsoftware.core.j2cs.ips62c23f result = this.r();
			return result;
		}

		public void g(nsoftware.core.j2cs.ips62c23f value)
		{
			try
			{
				this.af(value);
			}
			catch (ips62c23aw ex)
			{
				throw ex;
			}
		}

		public int a0()
		{
			int result = this.by();
			return result;
		}

		/// <summary>
		/// Passes the value to base s, as the constructor does with 25.
		/// </summary>
		public void l(int value)
		{
			base.s(value);
		}

		public nsoftware.core.j2cs.ips62c23f av()
		{
			nsoftware.core.j2cs.ips62c23f result = this.sender;
			return result;
		}

		public void f(nsoftware.core.j2cs.ips62c23f value)
		{
			this.sender = value != null ? value : ips62c23bj.d;
		}

		public nsoftware.core.j2cs.ips62c23f az()
		{
			nsoftware.core.j2cs.ips62c23f result = this.sendTo;
			return result;
		}

		public void w(nsoftware.core.j2cs.ips62c23f value)
		{
			this.sendTo = value != null ? value : ips62c23bj.d;
		}

		public nsoftware.core.j2cs.ips62c23f ap()
		{
			nsoftware.core.j2cs.ips62c23f result = this.cc;
			return result;
		}

		public void aa(nsoftware.core.j2cs.ips62c23f value)
		{
			this.cc = value != null ? value : ips62c23bj.d;
		}

		public nsoftware.core.j2cs.ips62c23f a2()
		{
			nsoftware.core.j2cs.ips62c23f result = this.bcc;
			return result;
		}

		public void r(nsoftware.core.j2cs.ips62c23f value)
		{
			this.bcc = value != null ? value : ips62c23bj.d;
		}

		public nsoftware.core.j2cs.ips62c23f @as()
		{
			nsoftware.core.j2cs.ips62c23f result = this.replyTo;
			return result;
		}

		public void i(nsoftware.core.j2cs.ips62c23f value)
		{
			this.replyTo = value != null ? value : ips62c23bj.d;
		}

		/// <summary>
		/// A Date value for which g("*") holds is returned as date.a(1); any other value is
		/// returned unchanged.
		/// </summary>
		public nsoftware.core.j2cs.ips62c23f ay()
		{
			nsoftware.core.j2cs.ips62c23f date = this.dateHeader.a();
			nsoftware.core.j2cs.ips62c23f result;
			if (date.g("*"))
			{
				result = nsoftware.core.j2cs.ips62c23f.a(date.a(1));
			}
			else 
			{
				result = date;
			}
			return result;
		}

		public void q(nsoftware.core.j2cs.ips62c23f value)
		{
			this.dateHeader.b(value);
		}

		/// <summary>
		/// Returns subject as q.a formats it with maxHeaderLength, not the stored text.
		/// </summary>
		public nsoftware.core.j2cs.ips62c23f ax()
		{
			nsoftware.core.j2cs.ips62c23f result = ((ips62c23bj)this).q.a(this.subject, this.maxHeaderLength);
			return result;
		}

		public void j(nsoftware.core.j2cs.ips62c23f value)
		{
			this.subject = value != null ? value : ips62c23bj.d;
		}

		public nsoftware.core.j2cs.ips62c23f ac()
		{
			nsoftware.core.j2cs.ips62c23f result = this.at();
			return result;
		}

		public void t(nsoftware.core.j2cs.ips62c23f value)
		{
			this.y(value);
		}

		protected internal nsoftware.core.j2cs.ips62c23f at()
		{
			nsoftware.core.j2cs.ips62c23f result = this.otherHeaders;
			return result;
		}

		protected internal void y(nsoftware.core.j2cs.ips62c23f value)
		{
			// The value is passed through ips62c23i.a before it is stored.
			this.otherHeaders = ips62c23i.a(value);
		}

		/// <summary>
		/// Encodes messageText with q.d once and caches the result. If encoding throws ips62c23aw,
		/// the cache holds ips62c23bj.b, so the error does not come back until o clears the cache.
		/// </summary>
		internal byte[] aq()
		{
			if (this.messageBytes == null)
			{
				try
				{
					this.messageBytes = ((ips62c23bj)this).q.d(this.messageText);
				}
				catch (ips62c23aw)
				{
					this.messageBytes = ips62c23bj.b;
				}
			}
			byte[] result = this.messageBytes;
			return result;
		}

		/// <summary>
		/// Converts the cached body bytes back to text with ips62c23a0.a.
		/// </summary>
		public nsoftware.core.j2cs.ips62c23f aw()
		{
			nsoftware.core.j2cs.ips62c23f result = ips62c23a0.a(this.aq());
			return result;
		}

		public void o(nsoftware.core.j2cs.ips62c23f value)
		{
			this.messageText = value != null ? value : ips62c23bj.d;
			this.messageBytes = null;
		}

		public nsoftware.core.j2cs.ips62c23f al()
		{
			nsoftware.core.j2cs.ips62c23f result = this.heloName;
			return result;
		}

		public void ab(nsoftware.core.j2cs.ips62c23f value)
		{
			this.heloName = value != null ? value : ips62c23bj.d;
		}

		public int x()
		{
			int result = this.maxHeaderLength;
			return result;
		}

		/// <summary>
		/// Values of 0 or less are stored as 0.
		/// </summary>
		public void h(int value)
		{
			this.maxHeaderLength = value > 0 ? value : 0;
		}

		/// <summary>
		/// Runs action 10 directly through DoAction, with the same busy check and disconnect
		/// handling as the other actions.
		/// </summary>
		public void l(nsoftware.core.j2cs.ips62c23f command)
		{
			this.rawCommand = command != null ? command : ips62c23bj.d;
			this.DoAction(10);
		}

		public bool an()
		{
			bool result = this.useExtendedHello;
			return result;
		}

		public void a(bool value)
		{
			this.useExtendedHello = value;
		}

		/// <summary>
		/// Closes any open queue file first, so only one is open at a time; an IOException while
		/// opening becomes error 303.
		/// </summary>
		private void OpenQueueFile(nsoftware.core.j2cs.ips62c23f path)
		{
			lock (((ips62c23bj)this).s)
			{
				try
				{
					this.CloseQueueFile();
					this.queueStream = new nsoftware.core.j2cs.ips62c23n(nsoftware.core.j2cs.ips62c23f.a(path));
				}
				catch (IOException ex)
				{
					throw new ips62c23k(303, nsoftware.core.j2cs.ips62c23f.a(ex.Message));
				}
			}
		}

		/// <summary>
		/// queueStream is set to null in finally even when d() throws, and later sends rely on that
		/// to go back to the server.
		/// </summary>
		private void CloseQueueFile()
		{
			lock (((ips62c23bj)this).s)
			{
				if (this.queueStream != null)
				{
					try
					{
						try
						{
							this.queueStream.d();
						}
						catch (IOException)
						{
						}
					}
					finally
					{
						this.queueStream = null;
					}
				}
			}
		}

		public void f(int value)
		{
			this.priority = value;
		}

		public int a6()
		{
			int result = this.priority;
			return result;
		}

		public void d(int value)
		{
			this.sensitivity = value;
		}

		public int a3()
		{
			int result = this.sensitivity;
			return result;
		}

		public nsoftware.core.j2cs.ips62c23f a7()
		{
			nsoftware.core.j2cs.ips62c23f result = this.dispositionNotificationTo;
			return result;
		}

		public void n(nsoftware.core.j2cs.ips62c23f value)
		{
			// Receipt addresses are passed through ips62c23a0.c before they are stored.
			this.dispositionNotificationTo = ips62c23a0.c(value);
		}

		public int ak()
		{
			int result = this.importance;
			return result;
		}

		public void e(int value)
		{
			this.importance = value;
		}

		public nsoftware.core.j2cs.ips62c23f ai()
		{
			// The id is built from the current sender; a result for which g("*") holds is returned
			// as messageId.a(1).
			nsoftware.core.j2cs.ips62c23f messageId = this.messageIdGenerator.b(this.sender);
			nsoftware.core.j2cs.ips62c23f result;
			if (messageId.g("*"))
			{
				result = nsoftware.core.j2cs.ips62c23f.a(messageId.a(1));
			}
			else 
			{
				result = messageId;
			}
			return result;
		}

		public void ac(nsoftware.core.j2cs.ips62c23f value)
		{
			this.messageIdGenerator.a(value);
		}

		public nsoftware.core.j2cs.ips62c23f af()
		{
			nsoftware.core.j2cs.ips62c23f result = this.returnReceiptTo;
			return result;
		}

		public void k(nsoftware.core.j2cs.ips62c23f value)
		{
			this.returnReceiptTo = ips62c23a0.c(value);
		}

		/// <summary>
		/// Passes the event name, status and description to owner; details is not passed on.
		/// </summary>
		public override void a3(nsoftware.core.j2cs.ips62c23f eventName, int statusCode, nsoftware.core.j2cs.ips62c23f description, nsoftware.core.j2cs.ips62c23f details)
		{
			if (this.owner != null)
			{
				this.owner.a(eventName, statusCode, description);
			}
		}

		/// <summary>
		/// Status 0 logs a message with direction 2; any other status reports error 162 through a7.
		/// a5 below does the same for disconnection.
		/// </summary>
		public override void a4(int statusCode, nsoftware.core.j2cs.ips62c23f description)
		{
			if (statusCode == 0)
			{
				this.a(2, nsoftware.core.j2cs.ips62c23f.a("Connected."));
			}
			else 
			{
				this.a7(new ips62c23p(162));
			}
		}

		public override void a5(int statusCode, nsoftware.core.j2cs.ips62c23f description)
		{
			if (statusCode == 0)
			{
				this.a(2, nsoftware.core.j2cs.ips62c23f.a("Disconnected."));
			}
			else 
			{
				this.a7(new ips62c23p(162));
			}
		}

		/// <summary>
		/// Log callback: skipped when cz is non-null or owner is null, as are e, ae, a6 and a5.
		/// </summary>
		public virtual void a(int direction, nsoftware.core.j2cs.ips62c23f message)
		{
			lock (((ips62c23bj)this).s)
			{
				if ((System.Object) this.cz == null && this.owner != null)
				{
					this.owner.b(direction, message);
				}
			}
		}

		public virtual void e(nsoftware.core.j2cs.ips62c23f address)
		{
			lock (((ips62c23bj)this).s)
			{
				if ((System.Object) this.cz == null && this.owner != null)
				{
					this.owner.a(address);
				}
			}
		}

		public virtual void ae()
		{
			lock (((ips62c23bj)this).s)
			{
				if ((System.Object) this.cz == null && this.owner != null)
				{
					this.owner.b();
				}
			}
		}

		public override void a6(long bytesTransferred, byte[] data)
		{
			if ((System.Object) this.cz == null && this.owner != null)
			{
				this.owner.a(bytesTransferred);
			}
		}

		public virtual void a5()
		{
			lock (((ips62c23bj)this).s)
			{
				if ((System.Object) this.cz == null && this.owner != null)
				{
					this.owner.a();
				}
			}
		}

		/// <summary>
		/// Passes error.b() and error.be() to owner, even while cz is non-null.
		/// </summary>
		public override void a7(ips62c23aw error)
		{
			if (this.owner != null)
			{
				this.owner.a(error.b(), error.be());
			}
		}

		/// <summary>
		/// Builds the reply prefixes and the empty reply line that a2 uses.
		/// </summary>
		static ips62c23a2()
		{
			gv = ips62c23a0.a(nsoftware.core.j2cs.ips62c23f.a("220"));
			gw = ips62c23a0.a(nsoftware.core.j2cs.ips62c23f.a("250"));
			gx = ips62c23a0.a(nsoftware.core.j2cs.ips62c23f.a(nsoftware.core.j2cs.ips62c23f.a(""), ips62c23bj.g));
		}
	}
}
