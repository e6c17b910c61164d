/*
 * Extends the log filter contract with a Process overload that also takes security settings.
 */
using BradaTro.CS;
using BradaTro.Enveloping;
using System.Collections.Generic;

namespace BradaTro.Logging
{
    public interface ILogFilterSecurity : ILogFilter
    {
        Dictionary<string, bool> Process(Dictionary<string, Envelope> envelopes, CSArchiving configArchiving, CSSecurity configSecurity);
    }
}
