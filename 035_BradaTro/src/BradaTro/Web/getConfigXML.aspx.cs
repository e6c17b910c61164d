/*
 * Writes a stored XML document as text/xml, chosen by the flag query value. "config" returns the
 * previous or the new version of a configuration change, and "action" returns the search query of
 * a user action. Page_Load checks and parses the parameters, then calls getConfigurationXML or
 * getActionSearchXML, each of which opens an AdaCallContext around an AuditDataRetrieval call. It
 * then clears the response and writes the XML. Any invalid or failing input is only traced under
 * _cat, and the method returns without writing XML.
 */
using System;
using System.Diagnostics;
using BradaTro.Ada.Security;
using BradaTro.Store;

namespace BradaTro.Web {
	public class auditing_getconfigxml : System.Web.UI.Page {
		private const string _cat = "auditXML";
		private const string _subcat = "XML";
		protected void Page_Load(object sender, EventArgs e) {
			try {
				// A missing flag ends the request quietly, leaving only a warning trace.
				if (Request.QueryString["flag"] == null) { // null returned
					System.Diagnostics.Trace.WriteLine("Warning: Null value returned for flag [XML]: ", _cat);
					return;
				}
				if (Request.QueryString["flag"] == "config") { // display config XML
					long configID = -1;
					bool prev = false;
					try {
						System.Diagnostics.Trace.WriteLine("Config XML started [XML]: ", _cat);
						// Both configid and prev are required, and each must be non-blank.
						if(Request.QueryString["configid"]==null || Request.QueryString["prev"]==null) {
							System.Diagnostics.Trace.WriteLine("Error: Null or empty config ID passed [XML]: ", _cat);
							return;
						}
						if(Request.QueryString["configid"].Trim()=="" || Request.QueryString["prev"].Trim()=="") {
							System.Diagnostics.Trace.WriteLine("Error: Empty config ID passed [XML]: ", _cat);
							return;
						}
						try {
							configID = long.Parse(Request.QueryString["configid"]);
						} catch(Exception exce) {
							System.Diagnostics.Trace.WriteLine("Error: Could not parse to long config ID: " + Request.QueryString["configid"] + " passed [XML]: " +exce.Message, _cat);
							return;
						}
						try {
							// bool.Parse accepts only "true" or "false" in any case, so values
							// such as "1" or "yes" throw and end the request.
							prev = bool.Parse(Request.QueryString["prev"]);
						} catch(Exception exce) {
							System.Diagnostics.Trace.WriteLine("Error: Could not parse to bool prev: " + Request.QueryString["prev"] + " passed [XML]: " +exce.Message, _cat);
							return;
						}
						string prevConfigXML = "";
						string newConfigXML = "";
						// If retrieval fails, both out values come back null; the Replace below
						// then throws, and the catch of this branch traces it, so nothing is
						// written.
						getConfigurationXML(configID, out prevConfigXML, out newConfigXML);
						// clear the output buffer
						Response.ClearContent();
						// Clearing content and headers drops anything already buffered, so only
						// the XML is sent.
						Response.ClearHeaders();
						Response.Clear();
						// set the appropriate http headers
						Response.ContentType = "text/xml";
						if(prev) {
							// Replace rewrites every "utf-16" in the text, including the one in
							// the XML declaration, so the document declares utf-8. Data containing
							// that sequence changes too.
							Response.Write(prevConfigXML.Replace("utf-16", "utf-8"));
						} else {
							Response.Write(newConfigXML.Replace("utf-16", "utf-8"));
						}
						return;
					} catch(Exception exce) {
						System.Diagnostics.Trace.WriteLine("Error: while parsing parameters for configID: " + configID + " [XML]: " +exce.Message, _cat);
						return;
					}
				} else if(Request.QueryString["flag"] == "action") { // display action XML
					long actionId = -1;
					try {
						System.Diagnostics.Trace.WriteLine("Action XML started [XML]: ", _cat);
						if(Request.QueryString["actionid"]==null) {
							System.Diagnostics.Trace.WriteLine("Error: Null action ID passed [XML]: ", _cat);
							return;
						}
						if(Request.QueryString["actionid"].Trim()=="") {
							System.Diagnostics.Trace.WriteLine("Error: Empty action ID passed [XML]: ", _cat);
							return;
						}
						try {
							actionId = long.Parse(Request.QueryString["actionid"]);
						} catch(Exception exce) {
							System.Diagnostics.Trace.WriteLine("Error: Could not parse to long action ID: " + Request.QueryString["actionid"] + " passed [XML]: " +exce.Message, _cat);
							return;
						}
						// getActionSearchXML returns null on failure; Replace then throws into the
						// catch below.
						string searchXML = getActionSearchXML(actionId);
						// clear the output buffer
						Response.ClearContent();
						Response.ClearHeaders();
						Response.Clear();
						// set the appropriate http headers
						Response.ContentType = "text/xml";
						Response.Write(searchXML.Replace("utf-16", "utf-8"));
						return;
					} catch(Exception exce) {
						System.Diagnostics.Trace.WriteLine("Error: while parsing parameters for ActionID: " + actionId + " [XML]: " +exce.Message, _cat);
						return;
					}
				} else {
					System.Diagnostics.Trace.WriteLine("Warning: Flag not defined [XML]: ", _cat);
				}
			} catch(Exception exce) {
				System.Diagnostics.Trace.WriteLine("Error: while parsing parameters For action of config [XML]: " + exce.Message, _cat);
			}
		}

		/// <summary>
		/// The out parameters must be set on every path, which is why the catch assigns null to
		/// both.
		/// </summary>
		private void getConfigurationXML(long configID, out string prevConfig, out string newConfig) {
			// gets XML for config
			try {
				using( AdaCallContext.Enter( false ) ) {
					new global::RetentionBL();
					AuditDataRetrieval adr = AuditDataRetrieval.CreateInstance();
					adr.GetConfigChanges(configID, out prevConfig, out newConfig);
				}
			} catch(Exception exce) {
				System.Diagnostics.Trace.WriteLine("Error: could not get action search XML for configID: " + configID + " [XML]: " + exce.Message, _cat);
				prevConfig = null;
				newConfig = null;
			}
		}

		/// <summary>
		/// Returns the SearchQuery of the action. Any exception, such as a null result from
		/// GetUserActionData, is traced and gives null.
		/// </summary>
		private string getActionSearchXML(long actionId) {
			// gets search XML for action
			try {
				using( AdaCallContext.Enter( false ) ) {
					AuditDataRetrieval adr = AuditDataRetrieval.CreateInstance();
					string xml = adr.GetUserActionData(actionId).SearchQuery;
					return xml;
				}
			} catch(Exception exce) {
				System.Diagnostics.Trace.WriteLine("Error: could not get action search XML for actionID: " + actionId + " [XML]: " + exce.Message, _cat);
				return null;
			}
		}
	} 
} //EOF
