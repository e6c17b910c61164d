/*
 * A web service that sends an archived email to a recipient, either as the stored source or as an
 * .eml attachment inside a templated notification. A client first calls GetSendToken and passes
 * that token as key to each send call; a missing or expired token gives a SOAP client fault whose
 * text is KEY. Each send looks up the connection GUID among the configured databases, reads the
 * message and its source from the store in chunks, builds the outgoing mail, optionally adds a
 * ticket header, submits it and writes an audit entry. SetSeqCookie links the caller's sequence
 * GUID to a cache entry and a cookie before auditing starts.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

using BradaTro.Ada.Security;
using BradaTro.Exceptions;

using Store.Core;
using Store.Dal.Elements.Email;
using Store.Audit;

using ML.NS;
using BradaTro.TS;
using BradaTro.Utilities;

namespace BradaTro.WebServices {
	[WebService(Namespace="http://www.landetro.com/bradatro", Description="MailArchiver email send service")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
	public class Send : System.Web.Services.WebService {
		private const string _cat = "WSSend";

		private CS.CSLocalCache _settings;

		/// <summary>
		/// Reads the store settings inside a call context. A ConfigurationException falls back to
		/// GetSafeStore; any other failure is traced and rethrown. Each read goes back to
		/// _settings, and nothing is kept on the instance.
		/// </summary>
		private CS.CSDatabases StoreSettings {
			get {
				CS.CSDatabases cs;

				using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
					try {
						cs = _settings.Store;
					} catch (ConfigurationException ce) {
						Trace.WriteLine("Warning: get settings failed. Try cached. " + ce.Message, _cat);
						cs = _settings.GetSafeStore();
					} catch (Exception e) {
						Trace.WriteLine("Error: get settings failed. " + e.Message, _cat);
						throw;
					}
				}

				return cs;
			}
		}

		/// <summary>
		/// Same pattern as StoreSettings for the other settings group, with GetSafeOther as the
		/// fallback.
		/// </summary>
		private CS.CSOther OtherSettings {
			get {
				CS.CSOther cs;

				using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
					try {
						cs = _settings.Other;
					} catch (ConfigurationException ce) {
						Trace.WriteLine("Warning: get settings failed. Try cached. " + ce.Message, _cat);
						cs = _settings.GetSafeOther();
					} catch (Exception e) {
						Trace.WriteLine("Error: get settings failed. " + e.Message, _cat);
						throw;
					}
				}

				return cs;
			}
		}

		/// <summary>
		/// The cookie value is the cache key, pseq_ followed by the GUID. The cache entry maps that
		/// key back to the GUID string, has a ten-minute sliding expiry and is marked not removable
		/// under memory pressure.
		/// </summary>
		private void SetSeqCookie(Guid seqGuid) {
			Trace.WriteLine("Parent Sequence Guid: " + seqGuid, _cat);
			string cookieSeq = string.Format("pseq_{0}", seqGuid);

			Context.Cache.Remove(cookieSeq);
			Context.Cache.Insert(cookieSeq, seqGuid.ToString(), null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(10), CacheItemPriority.NotRemovable, null);

			HttpCookie ck = new HttpCookie("pticket", cookieSeq);
			bool found = false;

			// The name match ignores case. If the request already has a pticket cookie, that
			// cookie is replaced in the request collection so later code in this request sees the
			// new value; otherwise the cookie is added to the response.
			for (int i = 0; i < Context.Request.Cookies.Count; i++) {
				if (Context.Request.Cookies[i].Name.Equals("pticket", StringComparison.InvariantCultureIgnoreCase)) {
					found = true;
					break;
				}
			}

			if (found)
				Context.Request.Cookies.Set(ck);
			else
				Context.Response.Cookies.Add(ck);
		}

		public Send() {
			_settings = new CS.CSLocalCache();
		}

		[WebMethod(EnableSession=true, Description="Test connection")]
		public string Connect() {
			Trace.WriteLine("Connect", _cat);

			return string.Format("LANDETRO MailArchiver {0} build {1}", OtherSettings.ProductVersion, OtherSettings.ProductBuild);
		}

		[WebMethod(EnableSession=true, Description="Generate a token for a continuous send operation")]
		public Guid GetSendToken() {
			// The token is only a cache key, ST_ plus the GUID, holding a value of 1.
			// DateTime.MaxValue is the cache's no-absolute-expiration value, so only the
			// ten-minute sliding window applies and the token lapses after ten minutes without
			// use.
			Guid token = Guid.NewGuid();
			string key = "ST_" + token.ToString();

			Context.Cache.Insert(key, 1, null, DateTime.MaxValue, TimeSpan.FromMinutes(10), CacheItemPriority.AboveNormal, null);

			return token;
		}
		
		[WebMethod(EnableSession=true, Description="Restore email to mailbox in original format")]
		public void SendOriginal(string connectionGuid, int messageId, string recipientEmail, string key, Guid seqGuid) {
			string dbName = string.Empty;

			Trace.WriteLine("Send original email", _cat);

			// Rejects any call whose key has no live ST_ entry from GetSendToken; the fault
			// carries only the text KEY.
			if (Context.Cache["ST_" + key] == null) {
				Trace.WriteLine("Warning: key not found", _cat);
				throw new SoapException("KEY", SoapException.ClientFaultCode);
			}

			using (AdaCallContext ctx = AdaCallContext.Enter(false)) {
				bool cinfound = false;

				// Matches the caller's GUID string against the configured databases, ignoring
				// case, to get the database name used in the audit entry. An unknown GUID throws
				// before the try below, so it is not turned into the client SOAP fault.
				foreach (CS.Database databaseinfo in StoreSettings.Databases) {
					if (databaseinfo.Guid.Equals(connectionGuid, StringComparison.InvariantCultureIgnoreCase)) {
						dbName = databaseinfo.DatabaseName;
						cinfound = true;
						break;
					}
				}

				if (!cinfound) throw new ArgumentException("Invalid/invisible connection guid", "value");

				Trace.WriteLine(string.Format("Fill data. Connection:{0}, message:{1}", connectionGuid, messageId), _cat);

				string from = OtherSettings.AdminEmail;

				Trace.WriteLine("Send from: " + from, _cat);

				Message message = null;

				try {
					Trace.WriteLine("Connecting to Store", _cat);
					EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();
					// The cookie and cache entry are set before the audit wrapper is built from
					// the same Context.
					SetSeqCookie(seqGuid);

					using (AuditWrapper aw = new AuditWrapper(Context, null)) {
						message = retrieval.GetMessage(new Guid(connectionGuid), messageId);

						if (message == null) throw new ArgumentException("Email not found", "value");

						// Get source
						int rqChunkSize = 80 * 1024;
						// Later reads ask for 204,800 bytes while more than 81,920 remain, and for
						// exactly the rest otherwise.
						int bigChunkSize = 5 * 40 * 1024;
						byte[] source = null;
						int totalSize = rqChunkSize;
						Source sourceObj;

						// The first read asks for 81,920 bytes from offset 0. GetSourceStream
						// writes back through totalSize the value used below as the whole source
						// length, and sourceObj reports whether the stored source is compressed.
						source = retrieval.GetSourceStream(new Guid(connectionGuid), messageId, 0, ref totalSize, out sourceObj);

						Trace.WriteLine(string.Format("Size: {0}, compressed: {1}",
														totalSize,
														sourceObj.Compressed), _cat);

						// A missing, empty or zero-sized source is reported as not found, and the
						// catch below turns that into a client fault.
						if (source == null || totalSize == 0 || source.Length == 0) throw new ArgumentException("Email not found", "value");

						
						Trace.WriteLine("Creating MO", _cat);

						using (MessageObject input = new MessageObject(sourceObj.Compressed)) {
							MessageEnvelope me = new MessageEnvelope();
							me.Sender = from;
							me.AddRecipient(recipientEmail);

							Trace.WriteLine("Writing data", _cat);

							input.Write(source);

							// Example: a 307,200-byte source whose first read returns 81,920 bytes
							// leaves 225,280. The loop asks for 204,800 (offset becomes 286,720),
							// then for the last 20,480, which brings offset to 307,200 and
							// remaining to 0. Remaining is recomputed from the totalSize that each
							// read writes back.
							int remaining = totalSize - source.Length;
							int offset = source.Length;

							while (remaining > 0) {
								if (remaining > rqChunkSize)
									totalSize = bigChunkSize;
								else
									totalSize = remaining;

								source = retrieval.GetSourceStream(new Guid(connectionGuid), messageId, offset, ref totalSize, out sourceObj);

								if (source != null && source.Length > 0) {
									input.Write(source);
								}

								offset += source.Length;
								remaining = totalSize - offset;
							}

							Trace.WriteLine("Source added", _cat);

							input.Flush();
							// A new Message-ID is always set, so the resent mail never reuses the
							// archived one; the archived ID, when there is one, is kept in
							// X-Original-Message-ID.
							input["Message-ID"] = "<" + Guid.NewGuid().ToString() + "@mailarchiver>";
							if (message.InetMessageId != null)
								input["X-Original-Message-ID"] = message.InetMessageId;

							Trace.WriteLine("Get the ticket", _cat);

							string tc = "";

							// A ticket failure is only traced; the mail is still sent, just
							// without the ticket header.
							try {
								TicketService ts = TicketService.CreateInstance();
								tc = ts.CreateTicket();
								input["x-bradatro-ticket"] = tc;
							} catch (Exception e) {
								Trace.WriteLine("Warning: Cannot retrieve the ticket - " + e.Message, _cat);
							}

							Trace.WriteLine("Sending", _cat);

							// The audit entry is written only after Submit returns, so a failed
							// send leaves no forward record from this method.
							input.Submit(me);

							aw.LogDLPAction(AuditAction.Forward, new Guid(connectionGuid), dbName,
								message.InetMessageId, recipientEmail, true,
								new object[] { "id", messageId, "source", "webservice", "type", "original" }
							);

							Trace.WriteLine("Done", _cat);
						}
					}
				} catch (Exception e) {
					// Every failure inside, including not-found and send errors, is traced in full
					// and rethrown as a SOAP client fault that carries only the message.
					Trace.WriteLine("Error: " + e, _cat);
					throw new SoapException(e.Message, SoapException.ClientFaultCode);
				}
			}
		}

		[WebMethod(EnableSession=true, Description="Restore email to mailbox in envelope (original as attachment)")]
		public void SendEnveloped(string connectionGuid, int messageId, string recipientEmail, string key, Guid seqGuid) {
			// Same token check as SendOriginal. The rest is delegated with the ticket turned on
			// and no audit wrapper, so the internal method creates and disposes its own.
			if (Context.Cache["ST_" + key] == null) {
				Trace.WriteLine("Warning: key not found", _cat);
				throw new SoapException("KEY", SoapException.ClientFaultCode);
			}

			try {
				SetSeqCookie(seqGuid);
				SendEnvelopedInternal(connectionGuid, messageId, recipientEmail, true, null);
			} catch (Exception e) {
				// Every failure from the internal send, including an unknown connection GUID,
				// becomes a client fault here.
				throw new SoapException(e.Message, SoapException.ClientFaultCode);
			}
		}

        /// <summary>
        /// Shared enveloped send. When aw is supplied, the caller owns it and the entry goes
        /// through LogDBAction. When aw is null, a wrapper is created here, logged through
        /// LogDLPAction with source webservice, and disposed in the finally. attachTicket decides
        /// whether a ticket header is requested.
        /// </summary>
        public void SendEnvelopedInternal(string connectionGuid, int messageId, string recipientEmail, bool attachTicket, AuditWrapper aw)
        {
            string dbName = string.Empty;

            Trace.WriteLine("Send enveloped email", _cat);

            using (AdaCallContext ctx = AdaCallContext.Enter(false))
            {
                bool cinfound = false;

                foreach (CS.Database databaseinfo in StoreSettings.Databases)
                {
                    if (databaseinfo.Guid.Equals(connectionGuid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        dbName = databaseinfo.DatabaseName;
                        cinfound = true;
                        break;
                    }
                }

                if (!cinfound) throw new ArgumentException("Invalid/invisible connection guid", "value");

                Trace.WriteLine(string.Format("Fill data. Connection:{0}, message:{1}", connectionGuid, messageId), _cat);

                string from = OtherSettings.AdminEmail;

                Trace.WriteLine("Send from: " + from, _cat);

                Message message = null;
                AuditWrapper auditwrapper = null;

                try
                {
                    try
                    {
                        Trace.WriteLine("Connecting to Store", _cat);
                        EmailMessageRetrieval retrieval = EmailMessageRetrieval.CreateInstance();

                        if (aw == null)
                            auditwrapper = new AuditWrapper(Context, null);

                        message = retrieval.GetMessage(new Guid(connectionGuid), messageId);

                        if (message == null) throw new ArgumentException("Email not found", "value");

                        // Placeholders that ResolveTemplates replaces in the notification: the
                        // subject, and the user. The user is shown as display name with the
                        // primary email in brackets, or as the plain identity name when the
                        // current identity is not an AdaIdentity.
                        Hashtable stampVars = new Hashtable();
                        stampVars.Add("[SUBJECT]", message.Subject);
                        AdaIdentity idt = AdaHelper.CurrentUser.Identity as AdaIdentity;

                        if (idt == null)
                        {
                            stampVars.Add("[USER]", AdaHelper.CurrentUser.Identity.Name);
                        }
                        else
                        {
                            stampVars.Add("[USER]", string.Format("{0} [{1}]", idt.DisplayName, idt.PrimaryEmail));
                        }

                        // Get source
                        int rqChunkSize = 80 * 1024;
                        int bigChunkSize = 5 * 40 * 1024;
                        byte[] source = null;
                        int totalSize = rqChunkSize;
                        Source sourceObj;

                        source = retrieval.GetSourceStream(new Guid(connectionGuid), messageId, 0, ref totalSize, out sourceObj);

                        // The forward is audited as soon as the first chunk is read, before the
                        // empty-source check and before the notification is submitted.
                        if (aw != null)
                        {
                            aw.LogDBAction(AuditAction.Forward, new Guid(connectionGuid), dbName,
                                message.InetMessageId, recipientEmail, true,
                                new object[] { "id", messageId, "type", "enveloped" }
                            );
                        }
                        else
                        {
                            auditwrapper.LogDLPAction(AuditAction.Forward, new Guid(connectionGuid), dbName,
                                message.InetMessageId, recipientEmail, true,
                                new object[] { "id", messageId, "source", "webservice", "type", "enveloped" }
                            );
                        }

                        Trace.WriteLine(string.Format("Size: {0}, compressed: {1}",
                                                        totalSize,
                                                        sourceObj.Compressed), _cat);

                        if (source == null || totalSize == 0 || source.Length == 0) throw new ArgumentException("Email not found", "value");

                        using (NotificationObject notif = new NotificationObject("http://templates.landetro.com/mailarchiver/forwardemail"))
                        {
                            MessageEnvelope me = new MessageEnvelope();
                            me.Sender = from;
                            me.AddRecipient(recipientEmail);

                            Trace.WriteLine("Writing data", _cat);

                            // The source is added as a message/rfc822 attachment named from the
                            // message id and connection GUID, e.g. ma_42_ followed by the GUID and
                            // .eml. It is filled with the same chunk loop as SendOriginal and
                            // flushed before disposal.
                            using (AttachmentObject model = notif.AddAttachment("message/rfc822", "ma_" + messageId + "_" + connectionGuid + ".eml", sourceObj.Compressed))
                            {
                                model.Write(source);

                                int remaining = totalSize - source.Length;
                                int offset = source.Length;

                                while (remaining > 0)
                                {
                                    if (remaining > rqChunkSize)
                                        totalSize = bigChunkSize;
                                    else
                                        totalSize = remaining;

                                    source = retrieval.GetSourceStream(new Guid(connectionGuid), messageId, offset, ref totalSize, out sourceObj);

                                    if (source != null && source.Length > 0)
                                    {
                                        model.Write(source);
                                    }

                                    offset += source.Length;
                                    remaining = totalSize - offset;
                                }

                                Trace.WriteLine("Attachment added", _cat);

                                model.Flush();
                            }

                            if (attachTicket)
                            {
                                Trace.WriteLine("Get the ticket", _cat);

                                string tc = "";

                                try
                                {
                                    TicketService ts = TicketService.CreateInstance();
                                    tc = ts.CreateTicket();
                                    notif["x-bradatro-ticket"] = tc;
                                }
                                catch (Exception e)
                                {
                                    Trace.WriteLine("Warning: Cannot retrieve the ticket - " + e.Message, _cat);
                                }
                            }

                            Trace.WriteLine("Resolving template", _cat);

                            notif.ResolveTemplates(stampVars);

                            Trace.WriteLine("Sending", _cat);

                            notif.Submit(me);

                            Trace.WriteLine("Done", _cat);
                        }
                    }
                    catch (Exception e)
                    {
                        // Only the message is traced here; throw keeps the original exception and
                        // stack for the caller.
                        Trace.WriteLine("Error: " + e.Message, _cat);
                        throw;
                    }
                }
                finally
                {
                    // Only a wrapper created here is disposed; a caller's aw is left open.
                    if (auditwrapper != null) auditwrapper.Dispose();
                }
            }
            
        }
    }
}
