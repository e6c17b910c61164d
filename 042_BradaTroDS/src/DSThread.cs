/*
 * Runs the periodic processing loop for one configured data location. ThreadProc returns at once
 * if the location is inactive or its server tag differs from the local one; otherwise it waits on
 * the terminate event with the schedule as its timeout, and each timeout triggers one run: a
 * licensing check, a folder gate, creating a provider from the factory, processing, and teardown.
 * Signalling the terminate event ends the loop, and through a thread-pool wait registration it
 * also calls Terminate on a provider that is mid-run. Failures are traced and passed to the
 * parent's hsParent logger when one is set, and the loop goes on to the next run.
 */
#define DEBUG
#define TRACE

using System;
using System.Configuration;
using System.Linq;

using System.Threading;
using System.Diagnostics;
using ML.Svc;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Diagnostics.CodeAnalysis;
using BradaTro.Exceptions;
using BradaTro.Licensing;

namespace BradaTro.DS
{
    class DSThread
    {
        /// <summary>
        /// Category passed to every Trace.WriteLine call, so output from all location threads is
        /// grouped under the scheduler's name.
        /// </summary>
        const string _cat = "DSScheduler";
        BradaTro.CS.Location loc;
        ManualResetEvent terminateEvent;
        /// <summary>
        /// Used as the WaitOne timeout, so the first run starts only after one full interval has
        /// elapsed.
        /// </summary>
        TimeSpan schedule;
        DSScheduler parent;

        public DSThread(BradaTro.CS.Location loc, TimeSpan schedule, ManualResetEvent terminateEvent, DSScheduler parent)
        {
            this.loc = loc;
            this.schedule = schedule;
            this.terminateEvent = terminateEvent;
            this.parent = parent;
        }

        public void ThreadProc()
        {
            string xml = loc.Type.ToString();
            string s = loc.Config.OuterXml;
            string n = loc.DatasourceName;

            Trace.WriteLine("Location name: " + n + ", type: " + xml, _cat);

            if (!loc.Active)
            {
                Trace.WriteLine("Location is inactive", _cat);
                return;
            }

            // The fallback to the machine name means serverTag is never empty here, so the match
            // below is skipped only when the location itself has no tag.
            string serverTag = System.Configuration.ConfigurationManager.AppSettings["ServerTag"];
            if (string.IsNullOrEmpty(serverTag))
                serverTag = Environment.MachineName;

            if (!string.IsNullOrEmpty(loc.ServerTag) && !string.IsNullOrEmpty(serverTag))
            {
                Trace.WriteLine("Location server tag is: " + loc.ServerTag + " local server tag is: " + serverTag, _cat);
                
                // Invariant, case-insensitive comparison: a location tag of "NODE1" matches a
                // local tag of "node1".
                if (!serverTag.Equals(loc.ServerTag, StringComparison.InvariantCultureIgnoreCase))
                {
                    Trace.WriteLine("Location will be ignored", _cat);
                    return;
                }
            }

            if (terminateEvent != null)
            {
                bool expired = false;
                // Holds the default value until the first query; run 0 always queries, because 0 %
                // skip is 0.
                LicensingMode lmode = default(LicensingMode);
                int runs = 0;
                // The licence is queried only on runs 0, skip, 2*skip and so on, and the cached
                // lmode is reused in between: with the default of 5, runs 0, 5 and 10 query
                // licInfo. Configured values outside 1..19 fall back to 5.
                int skip = 5;
                if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["LicensingRunSkip"]))
                {
                    skip = int.Parse(System.Configuration.ConfigurationManager.AppSettings["LicensingRunSkip"]);
                    if (skip >= 20 || skip <= 0)
                        skip = 5;
                }
                // WaitOne returns true once the event is signalled, which ends the loop; a timeout
                // returns false and starts a run.
                while (!terminateEvent.WaitOne(schedule, false))
                {
                    try
                    {
                        try
                        {
                            // check license
                            if ((runs % skip) == 0)
                            {
                                lmode = parent.licInfo.SoftwareMode;
                                Trace.WriteLine("Licensing mode: " + lmode.ToString(), _cat);
                            }
                            ++runs;
                            if (lmode == LicensingMode.Expired)
                            {
                                // The expired flag makes the warning print once per expired
                                // stretch. The loop keeps polling, so a later licence query that
                                // returns another mode resumes processing.
                                if (!expired)
                                {
                                    Trace.WriteLine("Warning: Product is in expired mode, exiting", _cat);
                                    expired = true;
                                }
                                continue;
                            }
                        }
                        catch (Exception licEx)
                        {
                            Trace.WriteLine("Error: Licensing failed: " + licEx.Message, _cat);
                            // ++runs has not executed when the query throws, so the next run
                            // queries the licence again instead of using the cached mode.
                            continue;
                        }
                        
                        expired = false;

                        // due to bug with LogRecordsExist check that we have folder to process
                        if (!parent.AllowFolderProcessing())
                            continue;

                        Trace.WriteLine("Creating provider", _cat);

                        IProvider provider = null;
                        try
                        {
                            // A new provider is built for each run from the location type name and
                            // its config XML.
                            provider = parent.providersFactory.CreateProvider(loc.Type.ToString(), loc.Config.OuterXml);
                        }
                        catch (BradaTro.Exceptions.DSException dse)
                        {
                            Trace.WriteLine("Error. builder failed: " + dse.Message, _cat);
                            if (parent.hsParent != null)
                                parent.hsParent.LogException(parent, dse);
                            continue;
                        }

                        // One-shot registration with an infinite timeout: if terminate is
                        // signalled while Process is blocking, StopProvider runs on a pool thread
                        // with this provider as its state.
                        RegisteredWaitHandle rwh = ThreadPool.RegisterWaitForSingleObject(terminateEvent, StopProvider, provider, -1, true);

                        try
                        {
                            provider.InternalException += provider_InternalException;
                            Trace.WriteLine("Process>>", _cat);
                            provider.Process(parent);
                            Trace.WriteLine("Done<<", _cat);
                        }
                        catch (BradaTro.Exceptions.DSException dse)
                        {
                            Trace.WriteLine("Error. provider failed: " + dse.Message, _cat);
                            if (parent.hsParent != null)
                                parent.hsParent.LogException(parent, dse);
                            // The finally block below still runs before continue takes effect, so
                            // the provider is always cleaned up.
                            continue;
                        }
                        catch(Exception ex)
                        {
                            Trace.WriteLine("Error. Other, provider failed: " + ex.Message, _cat);
                            if (parent.hsParent != null)
                                parent.hsParent.LogException(parent, ex);
                            continue;
                        }
                        finally
                        {
                            // Detaching the handler stops the provider from keeping a reference
                            // back to this thread object.
                            provider.InternalException -= this.provider_InternalException;

                            if (rwh != null)
                                rwh.Unregister(null);

                            try
                            {
                                if (provider is IDisposable)
                                    ((IDisposable)provider).Dispose();
                            }
                            catch
                            {
                                // Dispose errors are only traced, so they do not reach the outer
                                // catch.
                                Trace.WriteLine("Error: provider dispose failed", _cat);
                            }
                        }

                    }
                    catch(Exception ex)
                    {
                        Trace.WriteLine("Error: unexpected exception, location failed: " + ex.Message, _cat);
                        if (parent.hsParent != null)
                            parent.hsParent.LogException(parent, new BradaTro.Exceptions.DSException(BradaTro.Exceptions.DSError.Unknown, ex));
                    }
                    Trace.WriteLine("Location done", _cat);

                }
            }
            else
                Trace.WriteLine("Error: event is null", _cat);
            Trace.WriteLine("Thread stopped", _cat);

        }

        /// <summary>
        /// timedOut is always false here, because the registration uses an infinite timeout. Errors
        /// are caught because an unhandled exception on a thread-pool thread would end the process.
        /// </summary>
        private void StopProvider(object state, bool timedOut)
        {
            Trace.WriteLine("Stop provider", _cat);
            try
            {
                IProvider provider = state as IProvider;
                if (provider != null)
                    provider.Terminate();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Warning: provider.Terminate failed: " + ex.Message, _cat);
            }
        }

        /// <summary>
        /// Receives the provider's non-fatal error reports during Process and logs them without
        /// interrupting the run.
        /// </summary>
        private void provider_InternalException(object sender, InternalExceptionEventArgs e)
        {
            Trace.WriteLine("Warning: Processing - error message from provider: " + e.Exception.Message, _cat);
            if (parent != null && parent.hsParent != null)
                parent.hsParent.LogException(parent, e.Exception);
        }

    }
}
