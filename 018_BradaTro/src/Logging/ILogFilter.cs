/*
 * Log filter contract: setup from a base directory, processing of keyed envelopes under archiving
 * settings into string-keyed flags, and termination.
 */
using BradaTro.CS;
using BradaTro.Enveloping;
using System.Collections.Generic;

namespace BradaTro.Logging
{
    public interface ILogFilter
    {
        bool Init(string baseDir);
        Dictionary<string, bool> Process(Dictionary<string, Envelope> envelopes, CSArchiving configuration);
        void Terminate();
    }
}
