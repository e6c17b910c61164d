using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BradaTro.Enveloping;
using BradaTro.Utilities;

namespace BradaTro.Logging
{
  /// <summary>
  /// envelope signer
  /// </summary>
  public class SignatureFilter : ILogFilterSecurity, ILogFilter
  {
    const string _cat = "LogFilters";
    private string algotightmName = "HMACSHA1";

    #region Constructors
    /// <summary>
    /// Default constructor
    /// </summary>
    public SignatureFilter()
    {}
    #endregion

    #region ILogFilter Members

    /// <summary>
    /// apply filter archiving configuration
    /// </summary>
    /// <param name="envelopes">list of envelopes to process</param>
    /// <param name="configuration">current archiving configuration</param>
    /// <param name="configSecurity">current security configuration</param>
    /// <returns>list of email guid and use envelope flags</returns>
    public Dictionary<string, bool> Process
      (Dictionary<string, Envelope> envelopes, 
      BradaTro.CS.CSArchiving configuration,
      BradaTro.CS.CSSecurity configSecurity)
    {
      Trace.WriteLine("SignatureFilter - process", _cat);
      Dictionary<string, bool> result =
        new Dictionary<string, bool>(envelopes.Count);

      string envGuid;
      Envelope envelope;
      foreach (string guid in envelopes.Keys)
      {
        envGuid = guid;
        envelope = envelopes[guid];
        Trace.WriteLine("Processing: " + envGuid, _cat);

        // An envelope with no readable source file passes through unsigned. Like every path here
        // it still reports true, so this filter never changes the archiving decision.
        if(envelope.Source == null ||
          envelope.Source.File == null ||
          !File.Exists(envelope.Source.File) )
        {
          Trace.WriteLine("Signing - source was not found", _cat);
          result[envGuid] = true;
          continue;
        }

        string sFileName = envelope.Source.File;

        // setup crypto
        byte[] bKey = configSecurity.SecurityKey;
        // A new HMACSHA1 instance, keyed with the configured security key, is created for each
        // envelope.
        KeyedHashAlgorithm hashAlgo =
          KeyedHashAlgorithm.Create(algotightmName);
        hashAlgo.Key = bKey;
        
        // source file stream 
        FileStream fsSource = null;
        // decoded stream
        ENStream encStream = null;
        // sign data
        byte[] sign = null;		
        
        try
        {
          // compute hash off a fileStream
          Trace.WriteLine("Opening source", _cat);
          // can use FileStream,because HashAlgorithm.ComputeHash 
          // accepts Stream type
          fsSource = new FileStream
            (sFileName, FileMode.Open, FileAccess.Read, FileShare.Read, 2048);
          // The hash is taken from the ENStream wrapper, so the signature depends on the Encoded
          // flag as well as on the file contents.
          encStream = new ENStream(fsSource, envelope.Source.Encoded);

          Trace.WriteLine("Signing", _cat);
          sign = hashAlgo.ComputeHash(encStream);
          Trace.WriteLine("Done. Hash size: " + sign.Length, _cat);

          string sSignCertificate =
            "SIMPLE SIGNATURE\r\n" +
            "ALGORITHM: {0}\r\n" +
            "KEYSIZE: {1}\r\n" +
            "MACHINE: {2}\r\n" +
            "DATE: {3}\r\n";
          // DateTime.Now is local time, formatted with the current culture, so the certificate
          // text differs between machines and locales.
          sSignCertificate = String.Format(sSignCertificate,
            algotightmName, guid.Length, 
            Environment.MachineName, DateTime.Now);


          // add a signature
          EmailSignature sig = new EmailSignature();
          // Encoding.Default is the system ANSI code page, and whoever reads the certificate must
          // decode it the same way.
          sig.Certificate =
            Encoding.Default.GetBytes(sSignCertificate);
          sig.Signature = sign;
          envelope.SourceSignature = sig;
        }
        catch(Exception ex)
        {
          // A failure while reading or hashing only leaves SourceSignature as it was, and the
          // batch carries on.
          Trace.WriteLine(
            "Warning: signing failed: " + ex.Message, _cat);
        }
        finally
        {
          // The wrapper is closed before the file stream it reads from.
          if (encStream != null)
          {
            encStream.Close();
            encStream = null;
          }

          if (fsSource != null)
          {
            fsSource.Close();
            fsSource = null;
          }
        }

        result[envGuid] = true;
      }

      return result;
    }


    /// <summary>
    /// apply filter archiving configuration
    /// </summary>
    /// <param name="envelopes">list of envelopes to process</param>
    /// <param name="configuration">current archiving configuration</param>
    /// <returns>list of email guid and use envelope flags</returns>
    Dictionary<string, bool> ILogFilter.Process
      (Dictionary<string, Envelope> envelopes, 
       BradaTro.CS.CSArchiving configuration)
    {
      // This overload is reached only through an ILogFilter reference. Callers must use the
      // three-argument Process with a security configuration.
      throw new NotImplementedException("That's a security-only filter");
    }

    /// <summary>
    /// filter cleanup
    /// </summary>
    public void Terminate() {}

    /// <summary>
    /// filter initialization
    /// </summary>
    /// <param name="baseDir">storage base directory</param>
    /// <returns>not used</returns>
    public bool Init(string baseDir) { return true; }

    #endregion
  }
}
