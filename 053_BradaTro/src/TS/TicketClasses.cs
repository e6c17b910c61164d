/*
 * Defines a ticket (a GUID with a UTC creation time and a lifetime) and an ArrayList-backed ticket
 * collection that the XML serializer can write and read. A new ticket takes its lifetime in
 * minutes from the ticketTTL app setting, or 30 minutes when the setting is missing or empty.
 * Validity is checked against the current UTC time.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Configuration;

namespace BradaTro.TS
{
	/// <summary>
	/// Summary description for Ticket.
	/// </summary>
	[Serializable()]
	public class Ticket
	{
		private Guid ticketId = new Guid();
		private DateTime timeStamp = new DateTime();
		private TimeSpan ttl = new TimeSpan();

		public Ticket()
		{
			this.ticketId  = Guid.NewGuid();
			this.timeStamp = DateTime.UtcNow;
			if (ConfigurationSettings.AppSettings["ticketTTL"] != null && ConfigurationSettings.AppSettings["ticketTTL"].Length > 0)
			{
				// configured TTL
				this.ttl       = TimeSpan.FromMinutes( double.Parse( ConfigurationSettings.AppSettings["ticketTTL"] ) );
			}
			else
			{
				// default TTL - 30 minutes
				this.ttl       = TimeSpan.FromMinutes(30);
			}
		}

		public Guid TicketId
		{
			get 
			{
				return ticketId;
			}
			set 
			{
				ticketId = value;
			}
		}

		public DateTime TimeStamp
		{
			get 
			{
				return timeStamp;
			}
			set 
			{
				timeStamp = value;
			}
		}

		/// <summary>
		/// Excluded from XML, so a ticket read back from file gets its lifetime from the
		/// constructor's current configuration rather than from the file. A zero value is replaced
		/// by the configured or default lifetime on first read.
		/// </summary>
		[XmlIgnore()] 
		public TimeSpan Ttl
		{
			get
			{
				if (ttl.Ticks == 0)
				{
					// load from config file
					if (ConfigurationSettings.AppSettings["ticketTTL"] != null && ConfigurationSettings.AppSettings["ticketTTL"].Length > 0)
					{
						// configured TTL
						this.ttl       = TimeSpan.FromMinutes( double.Parse( ConfigurationSettings.AppSettings["ticketTTL"] ) );
					}
					else
					{
						// default TTL - 30 minutes
						this.ttl       = TimeSpan.FromMinutes(30);
					}
				}
				return ttl;
			}
			set 
			{
				ttl = value;
			}
		}

		/// <summary>
		/// Expiry is exclusive: with TimeStamp 10:00 UTC and Ttl 30 minutes, the ticket is valid up
		/// to but not including 10:30.
		/// </summary>
		[XmlIgnore()] 
		public bool IsValid
		{
			get 
			{
				return ( DateTime.UtcNow < TimeStamp + Ttl );
			}
		}
	}

	[Serializable()]
	public class TicketsCollection : ICollection
	{
		#region Private Members
		private ArrayList InnerList = new ArrayList();
		#endregion

		#region Constructors
		public TicketsCollection()
		{
		}
		#endregion

		#region Public Properties
		public Ticket this[int index]
		{
			get 
			{ 
				return (Ticket)InnerList[index]; 
			}

			set 
			{
				InnerList[index] = value; 
			}
		}
		#endregion

		public void CopyTo(Array a, int index)
		{
			InnerList.CopyTo (a, index);
		}
		public int Count
		{
			get {return InnerList.Count; }
		}
		/// <summary>
		/// Returns the collection itself, which the service locks around every change.
		/// </summary>
		public object SyncRoot
		{
			get { return this; }
		}
		public bool IsSynchronized
		{
			get { return false; }
		}
		public IEnumerator GetEnumerator()
		{
			return InnerList.GetEnumerator();
		}

		public void Add(Ticket newEntry)
		{
			InnerList.Add (newEntry);
		}
		public void Sort(IComparer comparer)
		{
			InnerList.Sort (comparer);
		}
		public void Remove(Ticket newEntry)
		{
			InnerList.Remove (newEntry);
		}
		public void RemoveAt(int index)
		{
			InnerList.RemoveAt (index);
		}
	}

}
