/*
 * Runs a background worker that polls a configured pickup directory every ten seconds and moves
 * files through three stages. Each .bix file whose .bin does not yet exist is written through
 * ENStream into that .bin and then deleted. Each .bin starting with the gzip magic bytes is
 * decompressed into a .q file and deleted, and any other .bin is renamed to .raw. Each .q is then
 * renamed to .raw. Init must run before Start, because it creates the stop event and reads the
 * pickup path, and Stop signals that same event and waits for the worker. Each stage handles at
 * most batchSize entries per pass.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Configuration;
using System.Threading;
using ML.Svc;
using BradaTro.Utilities;

namespace WELBETRA
{
    /// <summary>
    /// Derives from MarshalByRefObject so the host can call it by reference across application
    /// domains; see InitializeLifetimeService for how long that reference stays valid.
    /// </summary>
    public class BixPlugin : MarshalByRefObject, IServicePlugin
    {
        private static string CATEGORY = "BixPlugin";
        /// <summary>
        /// Shared by the worker and Stop: it is the ten-second sleep timer between passes and also
        /// the cancellation signal checked between files.
        /// </summary>
        private ManualResetEvent mreStop;
        private IServiceHost host;
        private Thread processThread;
        /// <summary>
        /// Caps how many directory entries each stage takes per pass; with 250 waiting .bix files
        /// and 100 here, they are converted over three passes, about thirty seconds.
        /// </summary>
        private int batchSize = 100;
        /// <summary>
        /// Set in Init from the DSTargetDir setting; all inputs and outputs live directly in this
        /// directory.
        /// </summary>
        string  pickupPath;

        public BixPlugin()
        {
        }

        void Process()
        {
            Trace.WriteLine(">> Starting process", CATEGORY);

            FileEnumerator.WIN32_FIND_DATA   dir;
            // WaitOne returns false on timeout, so a pass runs after each ten-second wait and the
            // loop ends once mreStop is set; the first pass only starts ten seconds after Start.
            int         sleepTime=  10*1000;
            string      outputFile;
            string      inputFile;
            // Declared outside the loop so they can be disposed after it; they are reassigned for
            // every .bix file in stage one.
            FileStream  streamIn= null;
            FileStream  streamOut=null;
            ENStream    streamEN=null;
            int         nBytes= 0;
            // One 80 KB buffer is reused for the .bix copy in stage one and for decompression in
            // stage two.
            byte[]      inBuf= new byte[80*1024];

            while(!mreStop.WaitOne(sleepTime, false))
            {
                Trace.WriteLine("Processing...", CATEGORY);
                
                try
                {
                    bool        result;
                    FileEnumerator dirs= null;
                    FileEnumerator files= null;
                    int         n;


                    //
                    //  First, we go through all available .bix files and write each
                    //  of them through ENStream into a .bin file. A .bix file whose
                    //  .bin file already exists is left alone.
                    //
                    // do the ones in the current directory    
                    using(dirs= new FileEnumerator(pickupPath, "*.bix"))
                    {
                        // WaitOne with a zero timeout only polls the stop event, so a Stop request
                        // ends the batch between files without blocking.
                        for (n=0; n<batchSize && !mreStop.WaitOne(0, false); n++)
                        {
                            // An entry with an empty name means the enumeration is exhausted,
                            // which ends this stage through the break below.
                            dir= dirs.GetSystemEntry();
                            if(!String.IsNullOrEmpty(dir.cFileName))
                            {
                                // Skips directories whose names happen to match the pattern.
                                if((dir.dwFileAttributes & System.IO.FileAttributes.Directory) == 0)
                                {
                                    // Stays false when the file was converted, so the .bix is
                                    // deleted; set to true when it was skipped, so it is kept.
                                    result= false;
                                    inputFile=  Path.Combine(pickupPath, dir.cFileName);
                                    outputFile= Path.Combine(pickupPath, Path.ChangeExtension(dir.cFileName, "bin"));

                                    //  if .bin file exists already skip to the next one
                                    if(File.Exists(inputFile) && !File.Exists(outputFile))
                                    {
                                        
                                        Trace.WriteLine("Processing " + inputFile, CATEGORY);
                                        // CreateNew throws if the .bin appeared after the
                                        // existence check; that exception reaches the outer catch
                                        // and ends the whole pass.
                                        streamIn=   File.Open (inputFile,       FileMode.Open);
                                        streamOut=  File.Open (outputFile,      FileMode.CreateNew);
                                        streamEN=   new ENStream(streamOut as Stream, true);
                                        nBytes= 0;
                                        try
                                        {
                                            do
                                            {
                                                // Copies until Read returns 0, so the last iteration
                                                // passes a zero-length write to ENStream.
                                                nBytes=  streamIn.Read(inBuf, 0, inBuf.Length);
                                                streamEN.Write(inBuf, 0, nBytes);
                                            }while(nBytes > 0);
                                        }
                                        finally
                                        {
                                            // Closes all three streams even when the copy throws,
                                            // and the exception still propagates to the outer
                                            // catch.
                                            if(streamIn != null)
                                            {
                                                streamIn.Close();
                                            }
                                            if(streamOut!= null)
                                            {
                                                streamOut.Close();
                                            }
                                            if(streamEN != null)
                                            {
                                                streamEN.Close();
                                                streamEN.Dispose();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        result= true;
                                    }

                                    // Reached only when the copy finished; after a failure the
                                    // .bix is kept, but its .bin now exists, so later passes skip
                                    // it.
                                    if(!result)
                                        File.Delete(inputFile);
                                }
                            }
                            else
                                break;

                            // Advances for every entry, including directories and skipped files,
                            // so each one counts against batchSize.
                            dirs.MoveNext();
                        }//  for .... m
                    }


                    //
                    // Now pass over all .bin files and check if they are gzip compressed. Compressed files
                    // are uncompressed into .q files, the others are renamed to .raw files.
                    // 
                    using(dirs= new FileEnumerator(pickupPath, "*.bin"))
                    {
                        // This scan also sees the .bin files produced by stage one in this same
                        // pass.
                        for (n=0; n<batchSize && !mreStop.WaitOne(0, false); n++)
                        {
                            dir= dirs.GetSystemEntry();
                            if(!String.IsNullOrEmpty(dir.cFileName))
                            {
                                if((dir.dwFileAttributes & System.IO.FileAttributes.Directory) == 0)
                                {
                                    inputFile  = Path.Combine(pickupPath, dir.cFileName);
                                    outputFile = Path.ChangeExtension(inputFile, "q");
                                    try
                                    {
                                        //check if file is compressed
                                        using(Stream streamTest= File.Open(inputFile, FileMode.Open))
                                        {
                                            // Gzip data begins with the bytes 0x1f 0x8b; because
                                            // of the short-circuit the second byte is only read
                                            // when the first matches, and an empty file yields -1
                                            // and is treated as uncompressed.
                                            result= (streamTest.ReadByte() == 0x1f && streamTest.ReadByte() == (byte)0x8b);
                                        }
                                        
                                        if(result)
                                        {
                                            //write uncompressed file to temp directory
                                            Trace.WriteLine(inputFile + " will be uncompressed.", CATEGORY);
                                            // The GZipStream owns the inner FileStream, so
                                            // disposing it also closes the .bin.
                                            using(GZipStream stream = new GZipStream(File.Open(inputFile, FileMode.Open), CompressionMode.Decompress))
                                            {
                                                // FileMode.Create overwrites any .q left over with
                                                // the same name.
                                                using(FileStream tmp= new FileStream(outputFile, FileMode.Create))
                                                {
                                                    nBytes= 0;
                                                    do
                                                    {
                                                        nBytes= stream.Read(inBuf, 0, inBuf.Length);
                                                        tmp.Write(inBuf, 0, nBytes);
                                                    }while(nBytes > 0);
                                                    
                                                    tmp.Close();
                                                    stream.Close();
                                                }
                                            }
                                            // Deleted only after both using blocks have released
                                            // their handles on the file.
                                            File.Delete(inputFile);
                                        }
                                        else
                                        {
                                            Trace.WriteLine(inputFile + " is not compressed.", CATEGORY);
                                            // File.Move throws when the .raw already exists; the
                                            // catch below logs it and the .bin stays to be tried
                                            // again next pass.
                                            File.Move(inputFile, Path.ChangeExtension(inputFile, "raw"));
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        // A per-file catch, so one bad .bin does not stop the rest
                                        // of the batch.
                                        Trace.WriteLine("error: Failed to process " + inputFile + " - " + ex.Message, CATEGORY);
                                    }
                                }
                            }
                            else
                                break;
                            dirs.MoveNext();
                        }//  for .... m
                    }


                    //
                    // Now pass over all .q files and rename them to .raw files
                    //
                    using(files = new FileEnumerator(pickupPath, "*.q"))
                    {
                        // Picks up the .q files written by stage two in this same pass.
                        for (n=0; n<batchSize && !mreStop.WaitOne(0, false); n++)
                        {
                            dir = files.GetSystemEntry();
                            if(!String.IsNullOrEmpty(dir.cFileName))
                            {
                                if((dir.dwFileAttributes & System.IO.FileAttributes.Directory) == 0)
                                {
                                    inputFile  = Path.Combine(pickupPath, dir.cFileName);
                                    outputFile = Path.ChangeExtension(inputFile, "raw");
                                    // File.Move throws if the .raw file already exists; that only
                                    // skips this file, so the rest of the batch is still renamed.
                                    try
                                    {
                                        File.Move(inputFile, outputFile);
                                    }
                                    catch(Exception ex)
                                    {
                                        Trace.WriteLine("error: Failed to rename " + inputFile + " - " + ex.Message, CATEGORY);
                                    }
                                }
                            }
                            else
                                break;
                            files.MoveNext();
                        }//  for .... m
                    }

                }
                catch(Exception ex)
                {
                    // Catches failures from stage one or from opening an enumerator; the rest of
                    // that pass is skipped and the loop waits ten seconds before the next one.
                    Trace.WriteLine("warning: Process() - " + ex.Message, CATEGORY);
                }

            }//  while mreStop.WaitOne

            // These fields hold the last streams opened in stage one, which the finally block has
            // already closed.
            if(streamIn != null)
                streamIn.Dispose();
            if(streamOut != null)
                streamOut.Dispose();
            if(streamEN != null)
                streamEN.Dispose();
        
            Trace.WriteLine("<<Exit process", CATEGORY);
        }

        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting infrastructure never expires this object while the
            // host holds it.
            return null;
        }

        #region IServicePlugin Members

        public string GetPluginName()
        {
            return ".bix files plug-in";
        }

        public bool Init(IServiceHost host)
        {
            Trace.WriteLine("Init.", CATEGORY);
            this.host = host;
            mreStop = new ManualResetEvent(false);
            // The AppSettings indexer returns null for a missing key, and calling ToString on it
            // then throws from Init instead of returning false.
            pickupPath  =    ConfigurationManager.AppSettings["DSTargetDir"].ToString();

            // GetFullPath resolves a relative setting against the process's current directory,
            // which is what the worker's relative paths use as well.
            Trace.WriteLine("Pickup path: " + Path.GetFullPath(pickupPath), CATEGORY);
            

            Trace.WriteLine("Init complete.", CATEGORY);
            return true;
        }

        public bool Start()
        {
            Trace.WriteLine(">>> Starting bix file plug-in...", CATEGORY);
            try
            {
                // Clears a stop signal left over from a previous Stop so the plug-in can be
                // restarted.
                mreStop.Reset();
                processThread = new Thread(new ThreadStart(Process));
                processThread.Name = "Worker thread for bix file plug-in";
                processThread.Start();
                
            } catch(Exception ex)
            {
                Trace.WriteLine("error: Start failed. - " + ex.Message, CATEGORY);
            }
            // Returns true even when starting the thread failed; that failure is only traced.
            return true;	// return true if no problems
        }

        public void Stop()
        {
            Trace.WriteLine("<<< Stopping bix file plug-in ...", CATEGORY);
            try
            {
                // Wakes the worker out of its ten-second wait and makes the batch loops exit at
                // their next check.
                mreStop.Set();

                if(processThread!= null)
                {
                    // Wait for worker thread to exit gracefully.
                    if(!processThread.Join(TimeSpan.FromSeconds(10)))
                    {
                        Trace.WriteLine("error: The processing thread did not stop in timely fashion, aborting...", CATEGORY);
                        // Reached when the worker has not returned within ten seconds of the
                        // signal, for example during a long file copy.
                        processThread.Abort();
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(String.Format("error: failed to stop processing threads[{0}]", ex.Message), CATEGORY);
                if(host != null)
                {
                    // Besides tracing, reports the failure to the host under this plug-in's name,
                    // wrapping the original exception.
                    host.LogException(GetPluginName(), new ApplicationException("Failed to stop processing threads", ex));
                }
            }
            Trace.WriteLine("Stop: <<", CATEGORY);
        }


        #endregion
    }
}
