/*
 * Issues and checks tickets and keeps them in Tickets.xml under a configuration directory,
 * rewriting the whole file after each change. Init must run first: it creates an empty file if
 * none exists and loads the collection, and CreateTicket and VerifyTicket throw a TicketException
 * while the collection is null. CreateTicket adds a new ticket and saves. VerifyTicket drops
 * expired tickets while looking for a match, optionally removes the match, and saves only when
 * something was removed. The object has an infinite remoting lifetime, and the first instance
 * constructed is kept as the shared one.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Security.Permissions;
using ML.Remoting;
using BradaTro.Exceptions;

namespace BradaTro.TS
{
	/// <summary>
	/// Provides (Session Scope) Ticketing Services.
	/// The Service keeps Ticket Collection in file, and is not thread safe.
	/// </summary>
	public class TicketService: MarshalByRefObject, IRemotingComponent
	{
		const string settingsFile = "Tickets.xml";

		const string _cat = "TicketServices"; 

		/// <summary>
		/// Set by the first constructor call only; CreateInstance hands it out instead of building
		/// another.
		/// </summary>
		static TicketService INSTANCE = null;
		string path;
		TicketsCollection tc;

		public TicketService()
		{
			if (INSTANCE == null)
			{
				INSTANCE = this;
			}
		}

		/// <summary>
		///Obtains a lifetime service object to control the lifetime 
		///policy for this instance.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Infrastructure=true)]
		public override Object InitializeLifetimeService()
		{
			//Returns null to specify an infinite lifetime.
			return null;
		}

		public static TicketService CreateInstance()
		{
			if (INSTANCE != null)
				return INSTANCE;
			else 
				return new TicketService();
		}

		public	bool	Init(string configDir)
		{
			try 
			{
				this.path = Path.Combine(configDir, settingsFile);
				Trace.WriteLine("Initializing from: " + this.path, _cat);
				if (!File.Exists(this.path))
				{
					Trace.WriteLine("File does not exist, create empty one", _cat);
					TicketsCollection _tc = new TicketsCollection();
					// Writing an empty collection first lets the following Load work the same way
					// for a new file and an existing one.
					Save(this.path, _tc);
				}
				this.tc = Load(this.path);
				Trace.WriteLine("Tickets loaded ok", _cat);
			} 
			catch (Exception ex)
			{
				Trace.WriteLine("Error: - " + ex.Message, _cat);
				// Any failure, including a failed first save, surfaces as LoadFailed with the
				// original exception inside.
				throw new TicketException(TicketError.LoadFailed, ex );
			}
			return true;
		}

		public void UnInit()
		{
		}

		public string CreateTicket()
		{
			Trace.WriteLine("Create ticket", _cat);
			if (this.tc == null)
			{
				Trace.WriteLine("Error: collection missing", _cat);
				throw new TicketException(TicketError.CreateFailed, null );
			}
			Ticket t = new Ticket();
			TraceSwitch _ts = new TraceSwitch("Global", "All purpose switch");
			if (_ts.TraceVerbose)
			{
				Trace.WriteLine("Ticket created: " + t.TicketId + ", ttl: " + t.Ttl.TotalSeconds + " (sec)", _cat);
			}
			else
			{
				Trace.WriteLine("Ticket created, ttl: " + t.Ttl.TotalSeconds + " (sec)", _cat);
			}
			// The ticket is added before saving, so if the save fails it stays in memory while the
			// file lacks it.
			lock (this.tc.SyncRoot)
			{
				this.tc.Add(t);
				try 
				{
					Save(this.path, this.tc);
				} 
				catch (Exception ex)
				{
					Trace.WriteLine("Error: IO - " + ex.Message, _cat);
					throw new TicketException(TicketError.SaveFailed, ex );
				}
			}
			return t.TicketId.ToString();
		}

		public bool VerifyTicket(string ticket)
		{
			return this.VerifyTicket( ticket, true );
		}

		public bool VerifyTicket(string ticket, bool remove)
		{
			Trace.WriteLine("Verify ticket", _cat);
			if (this.tc == null)
			{
				Trace.WriteLine("Error: collection missing", _cat);
				throw new TicketException(TicketError.CreateFailed, null );
			}
			Guid tid;
			try
			{
				tid = new Guid(ticket);
			}
			catch 
			{
				Trace.WriteLine("Warning: ticket is in incorrect format", _cat);
				return false;
			}
			// we are here - ticket format is ok
			bool updated  = false;
			bool verified = false;
			lock (this.tc.SyncRoot)
			{
				for (int i=0; i < this.tc.Count; i++)
				{
					// The expiry test comes first, so an expired ticket with the requested ID is
					// removed and reported as not verified.
					if ( !tc[i].IsValid )
					{
						Trace.WriteLine("Removing expired ticket: " + tc[i].TicketId, _cat);
						tc.RemoveAt( i );
						// Stepping back keeps the index on the element that shifted into the
						// removed slot.
						i--;
						updated = true;
					}
					else if ( tc[i].TicketId == tid )
					{
						if (remove)
						{
							Trace.WriteLine("Ticket located, removing", _cat);
							tc.RemoveAt( i );
							updated = true;
						}
						verified = true;
					}
				}
				if (updated)
				{
					Save(this.path, this.tc);
				}
			}
			if (!verified)
			{
				Trace.WriteLine("Ticket not found", _cat);
			}
			return verified;
		}

		private TicketsCollection Load(string path) 
		{
			Trace.WriteLine("Loading from: " + path, _cat);
			TicketsCollection _tc;
			XmlSerializer _ser = new XmlSerializer( typeof(TicketsCollection) );
			XmlTextReader _rdr = null;
			try
			{
				_rdr = new XmlTextReader(path);
				// With no resolver, external entities or DTDs referenced by the file are not
				// fetched.
				_rdr.XmlResolver = null;
				Trace.WriteLine("Deserializing", _cat);
				_tc = (TicketsCollection)_ser.Deserialize(_rdr);
			}
			finally
			{
				if (_rdr != null)
					_rdr.Close();
			}
			Trace.WriteLine("Loaded ok", _cat);
			return _tc;
		}

		private void Save(string path, TicketsCollection tc)
		{
			Trace.WriteLine("Saving to: " + path, _cat);
			XmlSerializer _ser = new XmlSerializer( typeof(TicketsCollection) );
			XmlTextWriter _wtr = null;
			try
			{
				// The file is overwritten from scratch; Close in finally releases it even when
				// serialization throws.
				_wtr = new XmlTextWriter(path, Encoding.UTF8);
				Trace.WriteLine("Serializing", _cat);
				_ser.Serialize(_wtr, tc);
			}
			finally
			{
				if (_wtr != null)
					_wtr.Close();
			}
			Trace.WriteLine("Saved ok", _cat);
		}
	}
}
