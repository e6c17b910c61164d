using System.Diagnostics;
using System.Collections.Generic;

using BradaTro.Enveloping;

namespace BradaTro.Logging
{
  /// <summary>
  /// envelope direction
  /// </summary>
  public class DirectionFilter : ILogFilter
  {
    /// <summary>
    /// Each case only ANDs into the incoming flag, so this filter can clear Archive but never set
    /// it, and a false from an earlier filter survives.
    /// </summary>
    const string _cat = "LogFilters";

    #region Constructors
    /// <summary>
    /// Default constructor
    /// </summary>
    public DirectionFilter()
    {
    }
    #endregion

    #region ILogFilter Members
    /// <summary>
    /// filter initialization
    /// </summary>
    /// <param name="baseDir">storage base directory</param>
    /// <returns>not used</returns>
    public bool Init(string baseDir) { return true; }

    /// <summary>
    /// apply filter archiving configuration
    /// </summary>
    /// <param name="envelopes">list of envelopes to process</param>
    /// <param name="configuration">current archiving configuration</param>
    /// <returns>list of email guid and archiving decision</returns>
    /// <remarks>
    /// NOTE: IMPORTANT: 
    /// each successive filter SHOULD preserve an envelope Archive flag unless it overrides the direction
    /// </remarks>
    public Dictionary<string, bool> Process(Dictionary<string, Envelope> envelopes, BradaTro.CS.CSArchiving configuration)
    {
      Trace.WriteLine("DirectionFilter - process", _cat);
      Dictionary<string, bool> result = new Dictionary<string, bool>(envelopes.Count);

      // The configuration represents what is archived
      // An envelope.Archive = false overrides configuration.ArchiveXXX = true
      string envGuid;
      Envelope envelope;
      foreach (string guid in envelopes.Keys)
      {
        envGuid = guid;
        envelope = envelopes[guid];
        Trace.WriteLine("Processing: " + envGuid, _cat);
        Trace.WriteLine("Direction: " + envelope.Header.Direction, _cat);
        switch (envelope.Header.Direction)
        {
          case EmailDirection.Inbound:
            envelope.Archive = envelope.Archive && configuration.ArchiveIncoming;
            break;
          case EmailDirection.Outbound:
            envelope.Archive = envelope.Archive && configuration.ArchiveOutgoing;
            break;
          case EmailDirection.Internal:
            envelope.Archive = envelope.Archive && configuration.ArchiveInternal;
            break;
          case EmailDirection.Mixed:
            envelope.Archive = envelope.Archive && (configuration.ArchiveInternal || configuration.ArchiveOutgoing);
            break;
          // Any other direction value leaves the flag as it came in.
          default :
            break;
        }

        Trace.WriteLine("DirectionFilter - result - Archive: " + envelope.Archive, _cat);
        // The flag is also written back onto the shared Envelope, so filters run later start from
        // this value.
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
