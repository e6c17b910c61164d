using System;
using System.Diagnostics;
using System.Collections.Generic;

using BradaTro.Enveloping;
using BradaTro.TS;

namespace BradaTro.Logging
{
  /// <summary>
  /// envelope access ticket inspector
  /// </summary>
  public class TicketFilter : ILogFilter
  {
    const string _cat = "LogFilters";

    // definition of filter conditions
    TicketService ts;

    #region Constructors
    /// <summary>
    /// Default constructor
    /// </summary>
    public TicketFilter()
    {
    }
    #endregion

    #region ILogFilter Members

    /// <summary>
    /// filter initialization
    /// </summary>
    /// <param name="baseDir">storage base directory</param>
    /// <returns>true on success, false otherwise</returns>
    // not used here
    public bool Init(string baseDir)
    {
      try
      {
        // If this fails, ts stays null. Process then throws inside its try for every ticketed
        // envelope, and that is logged with the flag left unchanged.
        ts = TicketService.CreateInstance();
      }
      catch(Exception ex)
      {
        Trace.WriteLine("Error: TicketFilter failed to create TicketService - " + 
          ex.Message, _cat);
        return false;
      }

      return true;
    }

    /// <summary>
    /// apply filter archiving to email
    /// </summary>
    /// <param name="envelopes">list of envelopes to process</param>
    /// <param name="configuration">current archiving configuration</param>
    /// <returns>list of email guid and use envelope flags</returns>
    public Dictionary<string, bool> Process(Dictionary<string, Envelope> envelopes, BradaTro.CS.CSArchiving configuration)
    {
      Trace.WriteLine("TicketFilter - process", _cat);
      Dictionary<string, bool> result = new Dictionary<string, bool>(envelopes.Count);

      // go through all envelopes, applying filtering
      string envGuid;
      Envelope envelope;
      foreach (string guid in envelopes.Keys)
      {
        envGuid = guid;
        envelope = envelopes[guid];
        Trace.WriteLine("Processing: " + envGuid, _cat);
        
        // A null or empty ticket leaves the envelope as it is.
        if (envelope.Header.Ticket != null && envelope.Header.Ticket.Length > 0)
        {
          Trace.WriteLine("TicketFilter. Ticket detected", _cat);
          // A verified ticket suppresses archiving. An invalid ticket or a verification error
          // leaves the flag unchanged, so this filter can clear Archive but never set it.
          try
          {
            // can throw in thiss code (ex. int overflow)
            if (ts.VerifyTicket(envelope.Header.Ticket))
              envelope.Archive = false;
            else
              Trace.WriteLine("Warning: ticket is not valid", _cat);
          }
          catch (Exception ex)
          {
            Trace.WriteLine("Warning: TicketFilter failed to verify - " + ex, _cat);
          }            
        }
        
        Trace.WriteLine("TicketFilter - result - Archive: " + envelope.Archive, _cat);
        result[envGuid] = envelope.Archive;
      }
      
      return result;
    }

    /// <summary>
    /// filter cleanup
    /// </summary>
    public void Terminate() {}

    #endregion
  }
}
