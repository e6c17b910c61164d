using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;

using BradaTro.Enveloping;
using BradaTro.Utilities;

namespace BradaTro.Logging
{
  /// <summary>
  /// envelope archive compressor
  /// </summary>
  public class CompressionFilter : ILogFilter, IDisposable
  {
    const string _cat = "LogFilters";

    // stop event for monitor thread
    private ManualResetEvent stopEvent = null;
    private string compressedExt = ".emc";

    #region Constructors
    /// <summary>
    /// default ctor
    /// </summary>
    public CompressionFilter()
    {}
    #endregion

    #region ILogFilter Members

    /// <summary>
    /// filter initialization
    /// </summary>
    /// <param name="baseDir">storage base directory</param>
    /// <returns>not used</returns>
    public bool Init(string baseDir)
    {
      // disposed starts as true, so Dispose before Init does nothing. Init recreates the event and
      // clears the flag, so calling it after Dispose makes the filter usable again.
      stopEvent = new ManualResetEvent(false);
      disposed = false;
      return true;
    }

    /// <summary>
    /// apply filter archiving configuration
    /// </summary>
    /// <param name="envelopes">list of envelopes to process</param>
    /// <param name="configuration">current archiving configuration</param>
    /// <returns>list of email guid and use envelope flags</returns>
    public Dictionary<string, bool> Process(Dictionary<string, Envelope> envelopes, BradaTro.CS.CSArchiving configuration)
    {
      Trace.WriteLine("CompressionFilter - process", _cat);
      Dictionary<string, bool> result = new Dictionary<string, bool>(envelopes.Count);

      // check configuration first
      // if compression is off - return true for each envelope
      if (!configuration.Compress)
      {
        Trace.WriteLine("Compression is disabled", _cat);
        // With compression off every envelope is still reported as archivable.
        foreach (string gu in envelopes.Keys)
          result[gu] = true;

        return result;
      }

      // go through all envelopes, compressing their streams
      string envGuid;
      Envelope envelope;
      foreach (string guid in envelopes.Keys)
      {
        envGuid = guid;
        envelope = envelopes[guid];
        Trace.WriteLine("Processing: " + envGuid, _cat);

        // look for stop request
        if (stopEvent.WaitOne(0, true))
        {
            // Terminate sets the stop event, and it is polled without blocking. On stop the
            // partial result is returned, holding only the envelopes handled before it.
            Trace.WriteLine("Stop requested!", _cat);
          return result;
        }

        // This is set before any skip below, so a skipped or failed compression keeps the envelope
        // archivable with its original source, and this filter never changes the decision.
        result[envGuid] = true;

        string sourceFile = envelope.Source.File;
        if (envelope.Source.File == "")
        {
          Trace.WriteLine("Warning: Source is not included", _cat);
          continue;
        }

        FileInfo fs = new FileInfo(sourceFile);
        if (!fs.Exists)
        {
          Trace.WriteLine("Warning: source cannot be found", _cat);
          continue;
        }

        int sSize = (int)fs.Length;
        string newFileSource = "";
        try
        {
          int iNewSize;
          // On failure, including a stop request mid-copy, a partial .emc file may exist and is
          // removed.
          if (!this.CompressDisk(sourceFile, envelope.Source.Encoded, out newFileSource, out iNewSize ))
          {
            Trace.WriteLine("Warning: compression failed", _cat);
            if (File.Exists(newFileSource))
              File.Delete(newFileSource);

            continue;
          }

          // Compression is kept only if it saves at least 5 percent, in integer arithmetic: 10000
          // bytes down to 9600 gives 4 and the .emc file is deleted; down to 9500 gives 5 and it
          // is kept.
          Trace.WriteLine("Compression results. Source: " + sSize +", compressed: " + iNewSize, _cat);
          // check if compression is efficient
          if ((sSize - iNewSize) * 100 / sSize < 5)
          {
            Trace.WriteLine("Compression is inefficient", _cat);
            if (File.Exists(newFileSource))
              File.Delete(newFileSource);
            continue;
          }
          // thus do not change source and result
        }
        catch(Exception ex)
        {
          Trace.WriteLine("Error: compression error - " + ex.Message, _cat);
          File.Delete(newFileSource);
          continue;
        }

        // Only here does the envelope switch to the compressed copy. The original source file is
        // not deleted by this filter.
        envelope.Source.Compressed = true;
        envelope.Source.File = newFileSource;
      }

      return result;
    }

    /// <summary>
    /// filter cleanup
    /// </summary>
    public void Terminate()
    {
      if (stopEvent != null)
        stopEvent.Set();
    }

    #endregion

    /// <summary>
    /// compress source file using gzip
    /// </summary>
    /// <param name="sourceFile">source file path</param>
    /// <param name="compressedFile">new compressed file path</param>
    /// <returns>true on success</returns>
    // on disk compress here 
    private bool CompressDisk
      (string sourceFile, bool encoded,
      out string compressedFile, out Int32 iSize)
    {
      bool bResult;
      FileStream fsCompressed = null;
      FileStream fs = null;
      GZipStream gs = null;
      ENStream encStream = null;

      // The output goes to the same directory with the same base name and a new extension:
      // C:\arc\m1.eml becomes C:\arc\m1.emc.
      compressedFile =
        Path.Combine
          (Path.GetDirectoryName(sourceFile),
          Path.GetFileNameWithoutExtension(sourceFile) +
          compressedExt);

      Trace.WriteLine("On-disk compression. From:" + sourceFile +
        ", to: " + compressedFile, _cat);
      iSize = 0;

      try
      {
        // look for stop request
        if (stopEvent.WaitOne(0, true))
        {
            Trace.WriteLine("Stop requested!", _cat);
          return false;
        }

        fsCompressed = new FileStream
          (compressedFile, FileMode.Create, FileAccess.Write);
        fs = new FileStream
          (sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, 2048);
        encStream = new ENStream(fs, encoded);

        // The GZipStream is opened with leaveOpen true, so disposing it does not close
        // fsCompressed, and the finally block closes that stream itself.
        Byte[] b = new Byte[2048];
        // create GZipStream in Compress mode with fsCompressed inside
        gs = new GZipStream
          (fsCompressed, CompressionMode.Compress, true);

        // compress in a loop
        int iRead;
        while ((iRead = encStream.Read(b, 0, 2048)) > 0)
        {
          // look for stop request
          if (stopEvent.WaitOne(0, true))
          {
              Trace.WriteLine("Stop requested!", _cat);
            return false;
          }

          gs.Write(b, 0, iRead);
        }

        gs.Flush();
        // Disposing writes what the compressor still holds and the gzip footer (Mono's Flush
        // writes nothing yet), so the size read below is that of the whole .emc file.
        gs.Dispose();
        gs = null;
        bResult = true;
        // The length is read from the file's end after Dispose and is reported to the caller as the
        // compressed size.
        iSize = (int)fsCompressed.Seek(0, SeekOrigin.End);
      }
      catch(Exception ex)
      {
        Trace.WriteLine("Warning: disk compression failed: " + ex.Message, _cat);
        bResult = false;
      }
      finally
      {
        // The GZipStream is disposed before fsCompressed so its remaining output reaches the file
        // before that stream is closed.
        if (gs != null)
        {
          gs.Dispose();
        }
		
        if (encStream != null)
        {
            encStream.Dispose();
        }

        if (fs != null)
        {
          fs.Dispose();
        }

        if (fsCompressed != null)
        {
          fsCompressed.Dispose();
        }
      }

      return bResult;
    }

    #region IDisposable Members

    /// <summary>
    /// Implementation of IDisposable
    /// </summary>
    public void Dispose()
    {
      // True - developer's call
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
    
    bool disposed = true;

    /// <summary>
    /// perform all cleanup
    /// </summary>
    /// <param name="disposing">True - called from developer code
    /// false - called from GC
    /// </param>
    protected void Dispose(bool disposing)
    {
      if (disposed)
        return;

      //IMPORTANT: manage only resources created in this object --> do not destroy classes passed by reference
      if (disposing)
      {
        if (this.stopEvent != null)
          this.stopEvent.Close();
      }

      disposed = true;
    }

    #endregion
  }
}
