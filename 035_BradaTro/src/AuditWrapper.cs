/*
 * Wraps one request's audit trail. A constructor gets the current audit ID from CacheTest, finds
 * the previous sequence GUID (from view state, a request value or a cookie-keyed cache entry) and
 * registers a fresh sequence GUID with AuditCallContext. The Log methods then send user, DLP or
 * configuration entries to AuditDataUpload, chained to the previous sequence. On a
 * ConnectionFailed audit error, each public Log method resets the audit ID and sequences once and
 * retries. Every other failure is only traced, so auditing never stops the page, and Dispose
 * releases the call context the constructor set up.
 */
using System;
using System.Web;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Configuration;
using System.Collections;
using System.Web.UI;
using Store.Audit;
using BradaTro.CS;
using BradaTro.Web;
using BradaTro.Exceptions;
using BradaTro.Store;

public class AuditWrapper : IDisposable
{
	/// <summary>
	/// Trace category used by every Trace.WriteLine in this class.
	/// </summary>
	private const string _cat = "AuditWrapper";

	/// <summary>
	/// Null means the request cannot be audited. The constructors then stop early, auditContext
	/// stays null, and every Log call does nothing.
	/// </summary>
	private Nullable<long> currentAuditId = null;
	/// <summary>
	/// Set only once SetAuditData has run. The private log methods use it as the gate for writing
	/// entries, and Dispose releases it.
	/// </summary>
	private AuditCallContext auditContext;
	/// <summary>
	/// The sequence new entries are chained to. It stays Guid.Empty when none was found, when it
	/// failed verification, or after ResetStatus.
	/// </summary>
	private Guid prevSeqGuid;
	/// <summary>
	/// Fresh for each wrapper. It is registered with the call context and, when branching, passed
	/// on through view state so the next postback uses it as its previous sequence.
	/// </summary>
	private Guid newSeqGuid;
	private HttpContext context;
	/// <summary>
	/// When true and a view state is supplied, the new sequence is written to view state under
	/// "seqGuid", both in the constructor and in ResetStatus.
	/// </summary>
	private bool branchSequence;
	private StateBag viewState;

	public Guid NewSeqGuid
	{
		get { return newSeqGuid; }
		// Assigning here does not change the registered call context. Call EnsureContext
		// afterwards to register the new value.
		set { newSeqGuid = value; }
	}

	/// <summary>
	/// Eg. use for Pages_email_details, which inherits from Page_data_search
	/// </summary>
	/// <param name="context"></param>
	/// <param name="viewState"></param>
	public AuditWrapper(HttpContext context, StateBag viewState) : this(context, viewState, true)
	{ }

	//If you need the sequence id or a full-fledged audit trial wrapper, you can use this constructure.  Remember to clean up on your side after use.
	public AuditWrapper(HttpContext context, out Guid seqGuid)
	{
		// Stays Guid.Empty whenever auditing is disabled or no audit ID is available, so callers
		// can test it for that.
		seqGuid = Guid.Empty;

		// The comparison is exact and case-sensitive: only the string "true" disables auditing,
		// "True" does not.
		if (ConfigurationManager.AppSettings["NoAuditing"] == "true")
			return;

		Trace.WriteLine("Setup wrapper", _cat);

		// This constructor never reads a previous sequence, so prevSeqGuid stays Guid.Empty and
		// its entries start a new chain.
		newSeqGuid = Guid.NewGuid();

		this.context = context;

		currentAuditId = CacheTest.GetAuditId(context);

		//if the process can't be audited, do nothing
		if (currentAuditId == null)
			return;

		seqGuid = newSeqGuid;
		auditContext = AuditCallContext.SetAuditData(currentAuditId.Value, newSeqGuid);

		Trace.WriteLine("New seq: " + newSeqGuid.ToString(), _cat);
	}

	/// <summary>
	/// Looks for the previous sequence in order: view state "seqGuid", then a "seqGuid" request
	/// value, then a "pticket" cookie whose value is a cache key holding the GUID text. Example: a
	/// first request has none of these, so the previous sequence is Empty and new sequence A goes
	/// to view state; on postback the previous sequence is A and a new B is stored.
	/// </summary>
	public AuditWrapper(HttpContext context, StateBag viewState, bool branchSequence)
	{
		if (ConfigurationManager.AppSettings["NoAuditing"] == "true")
			return;

		Trace.WriteLine("Setup wrapper", _cat);
		newSeqGuid = Guid.NewGuid();

		this.context = context;
		this.branchSequence = branchSequence;
		this.viewState = viewState;

		currentAuditId = CacheTest.GetAuditId(context);

		//if the process can't be audited, do nothing
		if (currentAuditId == null)
			return;

		// A sequence taken from view state is used as is, without calling VerifySequenceId.
		if(viewState != null && viewState["seqGuid"] != null)
		{
			prevSeqGuid = (Guid)viewState["seqGuid"];
			Trace.WriteLine("PrevSeq loaded from ViewState", _cat);
		}
		else
		{
			try
			{
				string seqTicket = null;
				// The HttpRequest indexer searches the query string, form, cookies and server
				// variables, so any of these can supply the value.
				if (!string.IsNullOrEmpty(context.Request["seqGuid"]))
				{
					prevSeqGuid = new Guid(context.Request["seqGuid"]);
					Trace.WriteLine("PrevSeq loaded from request", _cat);
				}
				else if (context.Request.Cookies["pticket"] != null && !string.IsNullOrEmpty(context.Request.Cookies["pticket"].Value))
				{
					seqTicket = context.Request.Cookies["pticket"].Value;
					// If the ticket is not in the cache, prevSeqGuid keeps its default of
					// Guid.Empty.
					if (seqTicket != null && context.Cache[seqTicket] != null)
					{
						prevSeqGuid = new Guid(context.Cache[seqTicket].ToString());
						Trace.WriteLine("PrevSeq found in request and cache: " + prevSeqGuid, _cat);
					}
				}
				else
				{
					prevSeqGuid = Guid.Empty;
				}

				// VerifySequenceId also writes currentAuditId through its out parameter, so the
				// audit ID used below can be replaced here.
				if (prevSeqGuid != Guid.Empty && !CacheTest.VerifySequenceId(context, prevSeqGuid, out currentAuditId))
				{
					prevSeqGuid = Guid.Empty;
					Trace.WriteLine(String.Format("Warning: PrevSeq is invalid, audit ID is reset {0}", currentAuditId), _cat);
				}
			}
			catch
			{
				// A malformed GUID string makes the Guid constructor throw. It lands here, and the
				// request simply starts without a previous sequence.
				prevSeqGuid = Guid.Empty;
			}
		}

		Trace.WriteLine(String.Format("Current audit id: {0}", currentAuditId.Value), _cat);
		auditContext = AuditCallContext.SetAuditData(currentAuditId.Value, newSeqGuid);
		Trace.WriteLine("Prev seq: " + prevSeqGuid.ToString(), _cat);
		Trace.WriteLine("New seq: " + newSeqGuid.ToString(), _cat);
		// Without branching, view state keeps whatever sequence it already held.
		if (branchSequence && viewState != null)
			//generate new seq for the next
			viewState["seqGuid"] = newSeqGuid;
	}

	public void EnsureContext()
	{
		// Registers the current audit ID and newSeqGuid again. Does nothing when no audit ID was
		// obtained.
		if (currentAuditId.HasValue)
			auditContext = AuditCallContext.SetAuditData(currentAuditId.Value, newSeqGuid);
	}

	/// <summary>
	/// The LogDBAction overloads and LogSearchAction are shorthands for LogAction that pass null
	/// for fields that do not apply. LogSearchAction also passes Guid.Empty as the database GUID.
	/// </summary>
	public void LogDBAction(AuditAction action, Guid dbGuid, string dbName, string inetMsgId, bool success, params object[] metaData)
	{
		LogAction(action, dbGuid, dbName, inetMsgId, null, null, success, metaData);
	}

	public void LogDBAction(AuditAction action, Guid dbGuid, string dbName, string inetMsgId, string emailAddress, bool success, params object[] metaData)
	{
		LogAction(action, dbGuid, dbName, inetMsgId, emailAddress, null, success, metaData);
	}

	public void LogSearchAction(string searchQuery, bool success, params object[] metaData)
	{
		LogAction(AuditAction.Search, Guid.Empty, null, null, null, searchQuery, success, metaData);
	}

	/// <summary>
	/// Only an AuditException whose message equals the ConnectionFailed name, ignoring case, gets a
	/// reset and a single retry. Any other AuditException is dropped without a trace, and other
	/// exceptions are traced.
	/// </summary>
	public void LogAction(AuditAction action, Guid dbGuid, string dbName, string inetMsgId, string emailAddress, string searchQuery, bool success, params object[] metaData)
	{
		try
		{
			_LogAction(action, dbGuid, dbName, inetMsgId, emailAddress, searchQuery, success, metaData);
		}
		catch (AuditException err)
		{
			// reset status when db got detached, then retry
			if (err.Message.Equals(AuditError.ConnectionFailed.ToString(), StringComparison.InvariantCultureIgnoreCase))
			{
				try
				{
					ResetStatus();
					_LogAction(action, dbGuid, dbName, inetMsgId, emailAddress, searchQuery, success, metaData);
				}
				catch (Exception e)
				{
					Trace.WriteLine("Warning: Failed to add the audit entry: " + e, _cat);
				}
			}
		}
		catch (Exception err)
		{
			Trace.WriteLine("Warning: Failed to add the audit entry: " + err, _cat);
			//audit failures should not interrup the current process
		}
	}

	/// <summary>
	/// Same retry-once scheme as LogAction, but it writes DLP entries.
	/// </summary>
	public void LogDLPAction(AuditAction action, Guid dbGuid, string dbName, string inetMsgId, string emailAddress, bool success, params object[] metaData)
	{
		try
		{
			_LogDLPAction(action, dbGuid, dbName, inetMsgId, emailAddress, success, metaData);
		}
		catch (AuditException err)
		{
			// reset status when db got detached, then retry
			if (err.Message.Equals(AuditError.ConnectionFailed.ToString(), StringComparison.InvariantCultureIgnoreCase))
			{
				try
				{
					ResetStatus();
					_LogDLPAction(action, dbGuid, dbName, inetMsgId, emailAddress, success, metaData);
				}
				catch (Exception e)
				{
					Trace.WriteLine("Warning: Failed to add the audit entry: " + e, _cat);
				}
			}
		}
		catch (Exception err)
		{
			Trace.WriteLine("Warning: Failed to add the audit entry: " + err, _cat);
			//audit failures should not interrup the current process
		}
	}

	/// <summary>
	/// Same retry-once scheme. A null newConfig throws at GetType inside the private method and
	/// ends up traced here.
	/// </summary>
	public void LogConfigurationAction(object newConfig, object prevConfig, CSType section)
	{
		try
		{
			_LogConfigurationAction(newConfig, prevConfig, section);
		}
		catch (AuditException err)
		{
			// reset status when db got detached, then retry
			if (err.Message.Equals(AuditError.ConnectionFailed.ToString(), StringComparison.InvariantCultureIgnoreCase))
			{
				try
				{
					ResetStatus();
					_LogConfigurationAction(newConfig, prevConfig, section);
				}
				catch (Exception e)
				{
					Trace.WriteLine("Warning: Failed to add the audit entry: " + e, _cat);
				}
			}
		}
		catch (Exception err)
		{
			Trace.WriteLine("Warning: Failed to add the audit entry: " + err, _cat);
			//audit failures should not interrup the current process
		}
	}

	/// <summary>
	/// Releases only the call context. When auditing was disabled or no audit ID existed, there is
	/// nothing to dispose.
	/// </summary>
	public void Dispose()
	{
		if (auditContext != null)
			auditContext.Dispose();
	}

	/// <summary>
	/// Replaces each Password element in the bradatro namespace with the Base64 SHA-256 of its UTF-16
	/// text, so changes stay detectable without storing the value.
	/// </summary>
	private string RemovePasswordsFromXml(string xml)
	{
		HashAlgorithm hashAlg = new SHA256Managed();

		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xml);

		XmlNamespaceManager mgr = new XmlNamespaceManager(doc.NameTable);
		mgr.AddNamespace("ns", "http://www.landetro.com/bradatro");

		// Matches elements named Password in that namespace at any depth. A Password element in
		// another namespace is left unchanged.
		foreach (XmlNode node in doc.SelectNodes("//ns:Password", mgr))
		{
			XmlElement element = node as XmlElement;

			if (element != null)
			{
				UnicodeEncoding enc = new UnicodeEncoding();
				byte[] passwordBytes = enc.GetBytes(element.InnerText);

				byte[] passwordHash = hashAlg.ComputeHash(passwordBytes);

				element.InnerText = Convert.ToBase64String(passwordHash);
			}
		}
		return doc.OuterXml;
	}

	/// <summary>
	/// Runs only after a ConnectionFailed error. It fetches a new audit ID, starts a new sequence
	/// with no previous one and registers the call context again.
	/// </summary>
	private void ResetStatus()
	{
		// get the current audit ID
		currentAuditId = CacheTest.ResetAuditId(context);
		// reset all sequences
		newSeqGuid = Guid.NewGuid();
		prevSeqGuid = Guid.Empty;
		// recreate audit call context
		auditContext = AuditCallContext.SetAuditData(currentAuditId.Value, newSeqGuid);
		// keep the view sequence for consistency
		if (branchSequence && viewState != null)
			viewState["seqGuid"] = newSeqGuid;
		Trace.WriteLine("Prev seq: " + prevSeqGuid.ToString(), _cat);
		Trace.WriteLine("New seq: " + newSeqGuid.ToString(), _cat);
	}
	private void _LogAction(AuditAction action, Guid dbGuid, string dbName, string inetMsgId, string emailAddress, string searchQuery, bool success, params object[] metaData)
	{
		if (ConfigurationManager.AppSettings["NoAuditing"] == "true")
			return;

		// make sure we are within the context
		if (auditContext == null)
			return;

		Trace.WriteLine("Log action: " + action, _cat);
		// format any eventual meta data
		string meta = FormatMeta(metaData);
		// Config and Search entries are always written with Guid.Empty as the previous sequence,
		// so they never join a chain. All other actions pass prevSeqGuid.
		AuditDataUpload.AddUserActionAuditTrail(((action == AuditAction.Config || action == AuditAction.Search)) ? Guid.Empty : prevSeqGuid, action, success, meta, dbGuid, dbName, inetMsgId, emailAddress, searchQuery);
	}

	private void _LogDLPAction(AuditAction action, Guid dbGuid, string dbName, string inetMsgId, string emailAddress, bool success, params object[] metaData)
	{
		if (ConfigurationManager.AppSettings["NoAuditing"] == "true")
			return;

		// make sure we are within the context
		if (auditContext == null)
			return;

		Trace.WriteLine("Log action: " + action, _cat);
		// format any eventual meta data
		string meta = FormatMeta(metaData);

		// Unlike _LogAction, this passes prevSeqGuid for every action.
		AuditDataUpload.AddDLPAuditTrail(prevSeqGuid, action, success, meta, dbGuid, dbName, inetMsgId, emailAddress);
	}

	private void _LogConfigurationAction(object newConfig, object prevConfig, CSType section)
	{
		if (ConfigurationManager.AppSettings["NoAuditing"] == "true")
			return;

		// make sure we are within the context
		if (auditContext == null)
			return;

		Trace.WriteLine("Log CS change: " + section, _cat);
		StringWriter newConfigWriter = new StringWriter();
		StringWriter oldConfigWriter = new StringWriter();
		try
		{
			// The serializer is built from newConfig's type and reused for prevConfig, so both
			// objects must be of that type. Both are written in the same namespace
			// RemovePasswordsFromXml searches, so their Password elements get hashed.
			XmlSerializer s = new XmlSerializer(newConfig.GetType(), "http://www.landetro.com/bradatro");
			s.Serialize(oldConfigWriter, prevConfig);
			s.Serialize(newConfigWriter, newConfig);

			//start: remove password from the xml
			string prev = RemovePasswordsFromXml(oldConfigWriter.ToString());
			string curr = RemovePasswordsFromXml(newConfigWriter.ToString());
			//end: remove password from the xml

			AuditDataUpload.AddConfigAuditTrail(curr, prev, section);

			oldConfigWriter.Dispose();
			newConfigWriter.Dispose();
		}
		finally
		{
			newConfigWriter.Dispose();
			oldConfigWriter.Dispose();
		}
	}

	/// <summary>
	/// Treats the arguments as key/value pairs: even positions end with ": " and odd ones with ";".
	/// Lists are written as their item count, nulls as "[]", and backslash, colon and semicolon in
	/// strings are escaped with a backslash. Example: ("user", "a:b", a 3-item list, null) gives
	/// user: a\:b;3: [];
	/// </summary>
	private string FormatMeta(params object[] metaData)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < metaData.Length; i++)
		{
			object obj = metaData[i];
			if (obj != null)
			{
				if (obj is IList)
					sb.AppendFormat("{0}{1}", ((IList)obj).Count, i % 2 == 0 ? ": " : ";");
				else
				{
					if (obj is string)
					{
						// Backslashes are doubled first, so the escapes added on the next lines
						// are not escaped a second time.
						obj = ((string)obj).Replace("\\", "\\\\");
						obj = ((string)obj).Replace(":", "\\:");
						obj = ((string)obj).Replace(";", "\\;");
					}

					sb.AppendFormat("{0}{1}", obj, i % 2 == 0 ? ": " : ";");
				}
			}
			else
				sb.AppendFormat("[]{0}", i % 2 == 0 ? ": " : ";");
		}
		return sb.ToString();
	}
}
