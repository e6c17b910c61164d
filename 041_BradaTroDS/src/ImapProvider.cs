/*
 * Downloads the messages of one IMAP mailbox into streams supplied by an IStreamProvider. Each
 * downloaded message is deleted from the server. Process connects, selects the mailbox and walks
 * message sequence numbers up to the batch limit. For each message it issues raw FETCH commands.
 * The component echoes every protocol line to imap_OnPITrail, which reads the reply according to
 * the shared _stage field and fills _messageSize, _flags and iNumBytesRetrieved, and writes
 * message bytes into _stream. Terminate only sets a flag, which the loops check between messages
 * and between chunks.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using nsoftware.IPWorksSSL;

using LANDETRO.Common;
using BradaTro.Exceptions;

namespace BradaTro.DS
{
	public class ImapProvider : IProvider, IDisposable
	{
		private const string _cat = "ImapProvider";

		/// <summary>
		/// Matches the header of a partial BODY[] fetch reply; group 1 is the literal length, for
		/// example "5" in "* 3 FETCH (BODY[]&lt;0&gt; {5}".
		/// </summary>
		private static Regex _regex = new Regex("^\\*\\s[0-9]+\\sFETCH\\s\\(.*?BODY\\[\\]<[0-9]+>\\s{([0-9]+)}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled);
		
		/// <summary>
		/// Same idea for a whole-message RFC822 fetch reply; group 1 is the byte count inside the
		/// braces.
		/// </summary>
		private static Regex _regexOnePiece = new Regex("^\\*\\s[0-9]+\\sFETCH\\s\\(.*?RFC822\\s{([0-9]+)}",
			RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private static Regex _rxMsgSize = new Regex("RFC822\\.SIZE\\s+([0-9]+)",
			RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private static Regex _rxMsgFlags = new Regex("FLAGS\\s+(\\(.*?\\))",
			RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Created with the provider and disposed and set to null at the end of Process, so one
		/// instance serves one Process run.
		/// </summary>
		private Imaps imap = new Imaps();

		private ImapLocation _location;
		private int _iBatchSize;
		private int _iTimeout;
		private Stream _stream;
		/// <summary>
		/// Set by Terminate; once true, the loops stop and errors are no longer reported through
		/// InternalException.
		/// </summary>
		private bool _bStopNow;
		private int _messageSize;
		private string _flags = string.Empty;
		/// <summary>
		/// Tells imap_OnPITrail which parser to apply to incoming lines; StageDontCare makes it
		/// ignore them.
		/// </summary>
		private DownloadStage _stage;
		/// <summary>
		/// Written by the trail handler: the literal length of the last parsed reply, or -1 when
		/// extraction failed.
		/// </summary>
		private int iNumBytesRetrieved;

		public ImapProvider(ImapLocation location, int iBatchSize, int iTimeout)
		{
			_location = location;
			_iBatchSize = iBatchSize;
			_iTimeout = iTimeout;

			// The handler is removed again in the finally block of Process.
			imap.OnSSLServerAuthentication += new Imaps.OnSSLServerAuthenticationHandler(imap_OnSSLServerAuthentication);
		}

		/// <summary>
		/// Only logs a rejected certificate; it leaves e.Accept unchanged, so the component's own
		/// decision stands.
		/// </summary>
		private void imap_OnSSLServerAuthentication(object sender, ImapsSSLServerAuthenticationEventArgs e)
		{
			if (!e.Accept)
			{
				Trace.WriteLine("ERROR: server certificate rejected: " + e.Status, _cat);
			}
		}

		/// <summary>
		/// Builds an IMAP quoted string by escaping backslashes and quotes and then wrapping the
		/// result: a"b\c becomes "a\"b\\c".
		/// </summary>
		private string EscapeCredentials(string s)
		{
			string ret = "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			return ret;
		}

		public void Process(IStreamProvider streamProvider)
		{
			Trace.WriteLine("Process: >>", _cat);
			try
			{
				Trace.WriteLine(string.Format("Process: creating imap connection[{0}:{3}/{1}/{2}]...", _location.Server, _location.User, _location.Mailbox, _location.Port), _cat);
				imap.MailServer = _location.Server;
				imap.MailPort = _location.Port;
				imap.User = EscapeCredentials(_location.User);
				imap.Password = EscapeCredentials(_location.Password);
				imap.SSLStartMode = _location.UseSSL ? ImapsSSLStartModes.sslAutomatic : ImapsSSLStartModes.sslNone;

				Trace.WriteLine("Process: connecting...", _cat);
				imap.Timeout = _iTimeout;
				imap.Connect();

				// The mailbox name is quoted so that names with spaces are sent as one argument.
				imap.Mailbox = "\"" + _location.Mailbox + "\"";
				Trace.WriteLine(string.Format("Process: selecting mailbox[{0}]...", imap.Mailbox), _cat);
				imap.SelectMailbox();
				Trace.WriteLine("Process: selecting mailbox...ok", _cat);
			}
			catch (IPWorksSSLImapsException e)
			{
				// A failure caused while stopping is expected and is only cleaned up, not
				// reported.
				if (!_bStopNow)
				{
					Trace.WriteLine("ERROR: Process: exception while connecting: " + e.Message, _cat);
					OnInternalException( new InternalExceptionEventArgs(new 
						DSException(DSError.SourceOpenFailed, new ApplicationException(e.Message))) );
				}
				if (imap != null)
				{
					if (imap.Connected)
						imap.Disconnect();
					imap.Dispose();
				}
				Trace.WriteLine("Process: <<", _cat);
				return;
			}
			catch(Exception e)
			{
				if (!_bStopNow)
				{
					Trace.WriteLine("ERROR: Process: exception while connecting: " + e.Message, _cat);
					OnInternalException( new InternalExceptionEventArgs(new 
						DSException(DSError.SourceOpenFailed, e)) );
				}
				if (imap != null)
				{
					if (imap.Connected)
						imap.Disconnect();
					imap.Dispose();
				}
				Trace.WriteLine("Process: <<", _cat);
				return;
			}

			// From here on the server's lines reach imap_OnPITrail, which acts only while _stage
			// is set to a download or size stage.
			imap.OnPITrail += new Imaps.OnPITrailHandler(imap_OnPITrail);

			try
			{
				// ImapBatchSize caps the work of one run; if it is unset, the builder passes
				// int.MaxValue and every message is processed.
				int iMaxMessageCount = Math.Min( imap.MessageCount, _iBatchSize );
			
				int iPurgeCounter = 0;
				int totalPurged = 0;
				
				Trace.WriteLine("Process: number of messages to process: " + iMaxMessageCount, _cat);

				for(int i=1;i<=iMaxMessageCount;i++,iPurgeCounter++,totalPurged++)
				{
					if (_bStopNow)
					{
						Trace.WriteLine("Process: stop requested, breaking main loop...", _cat);
						break;
					}
					//purge in order to keep the order in the queues: oldest on top
					if (iPurgeCounter >= 500)
					{
						Trace.WriteLine(string.Format("Process: purging after [{0}] messages...", totalPurged), _cat);
						imap.ExpungeMailbox();
						Trace.WriteLine("Process: purging finished", _cat);
						// Expunging removes the messages downloaded and deleted so far, and the
						// later sequence numbers shift down: after 500 messages, i=501 becomes 1
						// and a limit of 1000 becomes 500.
						i -= iPurgeCounter;
						iMaxMessageCount -= iPurgeCounter;
						iPurgeCounter = 0;
					}

					try
					{
						imap.MessageSet = i.ToString();
						// The stage must be set before Command, because the reply is parsed by the
						// trail handler while the command runs.
						_stage = DownloadStage.StageMessageSize;
						imap.Command = "fetch " + (i).ToString() + " (RFC822.SIZE FLAGS)";
						_stage = DownloadStage.StageDontCare;

						const string strDeleted = "\\deleted";
						// A message already flagged \Deleted is skipped rather than downloaded
						// again.
						if (_flags.ToLower().IndexOf(strDeleted) >= 0)
						{
							Trace.WriteLine(string.Format("Process: item {0} is deleted, skipping...", i), _cat);
							continue;
						}
					}
					catch (Exception e)
					{
						Trace.WriteLine(string.Format("ERROR: Process: failed to fetch message info[{0}], err[{1}]", i, e.Message), _cat);
						continue;
					}

					// _messageSize comes from the RFC822.SIZE reply and is 0 when the size could
					// not be read.
					_stream = streamProvider.GetNewStream(_messageSize);
					// The setting is read again for every message; only "true" in any letter case
					// selects the single-fetch path.
					string strDisableImapChunks = ConfigurationManager.AppSettings["DisableImapChunks"];
					if (!string.IsNullOrEmpty(strDisableImapChunks) 
						&& strDisableImapChunks.Equals("true", StringComparison.OrdinalIgnoreCase))
					{
						DownloadOnePiece(streamProvider);
					}
					else
					{
						DownloadChunks(streamProvider);
					}
				}
			}
			catch (IPWorksSSLImapsException e)
			{
				if (!_bStopNow)
				{
					Trace.WriteLine("ERROR: Process: imap exception while processing messages: " + e, _cat);
					OnInternalException( new InternalExceptionEventArgs(new 
						DSException(DSError.MessageOpenFailed, new ApplicationException(e.Message))) );
				}
			}
			catch (DSException e)
			{
				// This event-log ID is treated as a normal end of the run: it is logged and no
				// InternalException is raised.
				if (e.GetMessageEventLogID() == 6208)
				{
					Trace.WriteLine("Process: destination queue full, stopping processing", _cat);
				}
				else
				{
					if (!_bStopNow)
					{
						Trace.WriteLine("ERROR: Process: DS exception while processing messages: " + e, _cat);
						OnInternalException( new InternalExceptionEventArgs(new 
							DSException(DSError.MessageOpenFailed, e)) );
					}
				}
			}
			catch (Exception e)
			{
				if (!_bStopNow)
				{
					Trace.WriteLine("ERROR: Process: exception while processing messages: " + e, _cat);
					OnInternalException( new InternalExceptionEventArgs(new 
						DSException(DSError.MessageOpenFailed, e)) );
				}
			}
			finally
			{
				imap.OnPITrail -= new Imaps.OnPITrailHandler(imap_OnPITrail);
				imap.OnSSLServerAuthentication -= new Imaps.OnSSLServerAuthenticationHandler(imap_OnSSLServerAuthentication);
				
				Trace.WriteLine("Process: finished processing messages, committing changes...", _cat);
				try
				{
					// Closing the selected mailbox lets the server remove the messages flagged as
					// deleted, which commits the downloads.
					imap.CloseMailbox();
				}
				catch (Exception ex)
				{
					Trace.WriteLine("ERROR: Process: failed to close mailbox: " + ex.Message, _cat);
				}
				Trace.WriteLine("Process: disconnecting...", _cat);
				try
				{
					imap.Disconnect();
				}
				catch (Exception ex)
				{
					Trace.WriteLine("ERROR: Process: failed to disconnect: " + ex.Message, _cat);
				}
				imap.Dispose();
				imap = null;
			}
			Trace.WriteLine("Process: <<", _cat);
		}

		/// <summary>
		/// Fetches the current message in 51200-byte partial fetches. It then commits the stream
		/// and flags the message deleted, or rolls the stream back on stop or on error.
		/// </summary>
		void DownloadChunks(IStreamProvider streamProvider)
		{
			try
			{
				_stage = DownloadStage.StageMessageDownload;
				int nextRetPosition = 0;
				
				//retrieve the item not deleted, if deleted skip it
				while (true)
				{
					if (_bStopNow)
					{
						Trace.WriteLine("Process: stop requested, breaking downloading loop...", _cat);
						break;
					}
					// Reset so that a reply the handler does not match counts as a short chunk and
					// ends the loop.
					iNumBytesRetrieved = 0;
					// For message 7 at the second pass this sends "fetch 7 body[]<51200.51200>".
					imap.Command = "fetch " + imap.MessageSet + " body[]<" + nextRetPosition 
						+ "." + DownloadChunkSize + ">";

					//if something short returned from the previous call
					//then it is the end of the message, interrupt loop
					if (iNumBytesRetrieved < DownloadChunkSize)
						break;
					
					//get the next chunk
					nextRetPosition += DownloadChunkSize;
				}
				if (iNumBytesRetrieved < 0)
					throw new ApplicationException("failed to extract message data");
				_stage = DownloadStage.StageDontCare;

				//finish the operation
				if (!_bStopNow)
				{
					streamProvider.CommitStream(_stream);
					// The message is deleted only after the stream has been committed, so a failed
					// commit leaves it on the server.
					imap.DeleteFromMailbox();
				}
				else
				{
					//gracefully stop
					streamProvider.RollbackStream(_stream);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(string.Format("ERROR: Exception caught while downloading a message[{0}]", e.Message), _cat);
				//destroy any stream created
				streamProvider.RollbackStream(_stream);
			}
			finally
			{
				_stage = DownloadStage.StageDontCare;
			}
		}

		/// <summary>
		/// Fetches the whole message with one RFC822 command and finishes like DownloadChunks.
		/// </summary>
		void DownloadOnePiece(IStreamProvider streamProvider)
		{
			try
			{
				_stage = DownloadStage.StageMessageDownloadOnePiece;
				// Starts at -1 so that a reply the handler never matched is treated as a failure
				// and the stream is rolled back.
				iNumBytesRetrieved = -1;
				imap.Command = "fetch " + imap.MessageSet + " rfc822";
				if (iNumBytesRetrieved < 0)
					throw new ApplicationException("failed to extract message data");

				//finish the operation
				if (!_bStopNow)
				{
					streamProvider.CommitStream(_stream);
					imap.DeleteFromMailbox();
				}
				else
				{
					//gracefully stop
					streamProvider.RollbackStream(_stream);
				}
			}
			catch (Exception e)
			{
				//destroy any stream created
				streamProvider.RollbackStream(_stream);
				Trace.WriteLine(string.Format("ERROR: Process: failed to download message in one piece[{0}]", e.Message), _cat);
			}
		}

		/// <summary>
		/// Does not interrupt a running command; the flag takes effect at the next check in Process
		/// or DownloadChunks.
		/// </summary>
		public void Terminate()
		{
			Trace.WriteLine("Terminate: >>", _cat);
			_bStopNow = true;
			Trace.WriteLine("Terminate: <<", _cat);
		}

		#region Methods

		void imap_OnPITrail(object sender, ImapsPITrailEventArgs e)
		{
			// Acts only on lines starting with '*', the untagged IMAP responses, that arrive with
			// Direction 1.
			if (e.Message.Length > 0 && e.Message[0] == '*' && e.Direction == 1)
			{
				if (_stage == DownloadStage.StageMessageDownload)
				{
					try
					{
						Match match = _regex.Match(e.Message);
						if (!match.Success)
						{
							return;
						}

						// The literal data follows the matched header after two characters, the
						// line break: for "...{5}" plus CRLF plus "hello", the Substring call
						// takes the 5 characters "hello".
						int iMatchLen = match.Groups[0].Length;
						iNumBytesRetrieved = int.Parse(match.Groups[1].Value);

						// Latin-1 turns the line back into bytes (Encoding.Default is UTF-8 under Mono). This relies on the
						// trail text mapping one character to one byte of message data.
						byte[] rgbBuff = Encoding.GetEncoding(28591).GetBytes(e.Message.Substring(iMatchLen+2, iNumBytesRetrieved));
						_stream.Write(rgbBuff, 0, rgbBuff.Length);
					}
					catch (Exception exc)
					{
						Trace.WriteLine("ERROR: exception while extracting data: " + exc.Message, _cat);
						iNumBytesRetrieved = -1;
					}
				}
				else if (_stage == DownloadStage.StageMessageSize)
				{
					try
					{
						Match match = _rxMsgSize.Match(e.Message);
						if (match.Success)
						{
							_messageSize = int.Parse(match.Groups[1].Value);
							// The stage is cleared after a match, so later lines of the same
							// command cannot overwrite the parsed value.
							_stage = DownloadStage.StageDontCare;
						}
						else 
							_messageSize = 0;

						//get the message flags
						match = _rxMsgFlags.Match(e.Message);
						if (match.Success)
						{
							_flags = match.Groups[1].Value;
							_stage = DownloadStage.StageDontCare;
						}
						else 
							_flags = string.Empty;
					}
					catch (Exception ex)
					{
						Trace.WriteLine("ERROR: failed to determine message size: " + ex.Message, _cat);
						_messageSize = 0;
					}
				}
				else if (_stage == DownloadStage.StageMessageDownloadOnePiece)
				{
					try
					{
						Match match = _regexOnePiece.Match(e.Message);
						if (!match.Success)
						{
							return;
						}

						int iMatchLen = match.Groups[0].Length;
						iNumBytesRetrieved = int.Parse(match.Groups[1].Value);

						byte[] rgbBuff = Encoding.GetEncoding(28591).GetBytes(e.Message.Substring(iMatchLen+2, iNumBytesRetrieved));
						_stream.Write(rgbBuff, 0, rgbBuff.Length);
					}
					catch (Exception exc)
					{
						Trace.WriteLine("ERROR: exception while extracting data in one piece: " + exc.Message, _cat);
						iNumBytesRetrieved = -1;
					}
					// Cleared in every case, so only the first untagged line of the one-piece
					// reply is parsed.
					_stage = DownloadStage.StageDontCare;
				}
			}
		}
		#endregion //Methods

		/// <summary>
		/// Chunk length used both as the fetch size and as the test for the last chunk.
		/// </summary>
		private const int DownloadChunkSize = 51200; //50 K

		#region Events

		private InternalExceptionEventHandler _onInternalException;

		/// <summary>
		/// The Synchronized accessors lock on the instance, so subscribers can be added and removed
		/// from other threads.
		/// </summary>
		public event InternalExceptionEventHandler InternalException
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_onInternalException += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_onInternalException -= value;
			}
		}

		/// <summary>
		/// Raised on the thread that runs Process; with no subscribers, the error is only traced.
		/// </summary>
		private void OnInternalException(InternalExceptionEventArgs e)
		{
			if (_onInternalException != null)
			{
				_onInternalException(this, e);
			}
		}

		#endregion //Events

		#region IDisposable Members

		/// <summary>
		/// Has nothing to release here; the IMAP component is disposed at the end of Process.
		/// </summary>
		public void Dispose()
		{
		}

		#endregion
	}

	/// <summary>
	/// The values let imap_OnPITrail choose a parser for the reply of the command that is running.
	/// </summary>
	internal enum DownloadStage
	{
		StageDontCare = 0,
		StageMessageSize,
		StageMessageDownload,
		StageMessageDownloadOnePiece,
	}
}
