/*
 * Takes a batch of envelopes and sends the ones marked for archiving to an Ada agent as one
 * binary-serialized hashtable, inside a TransactionScope. Init must run before Process, because
 * Init creates the stop event and the list of open scopes. Process retries with a random wait when
 * the store reports a lock or the IPC connection fails. It returns per-envelope success flags, or
 * null once a stop is requested. Terminate can be called from another thread: it sets the stop
 * event and disposes the open scopes so that a running Process unwinds.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.Transactions;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using BradaTro.CS;
using BradaTro.Enveloping;
using BradaTro.Exceptions;
using BradaTro.Ada;
using BradaTro.Ada.Security;

using DLE;
using DLE.Base;

namespace BradaTro.Logging
{
	public class LogSubmit2 : ILogFilter, IDisposable
	{
		private const string _cat = "LogSubmit2";

		private const string applicationID = "LANDETRO.MAR";
		private const string tranTypeEmail = "EML";

		/// <summary>
		/// 81920 bytes is under the 85000-byte size at which .NET puts arrays on the large object
		/// heap, so each chunk buffer stays on the normal heap.
		/// </summary>
		private const int MAX_NON_LOH = 81920;

		private const string templateFailed = @"http://templates.landetro.com/mailarchiver/transferfailed";
		private const string templateVersion = @"http://templates.landetro.com/mailarchiver/transferversion";
		private const string templateSchema  = @"http://templates.landetro.com/mailarchiver/transferschema";

		private ManualResetEvent stopEvent;

		/// <summary>
		/// Shared by Process and Terminate, which may run on different threads; every access is
		/// guarded by lock (scopes).
		/// </summary>
		private volatile List<TransactionScope> scopes;
		private bool terminating;

		/// <summary>
		/// Starts true so that Dispose does nothing on an instance that was never initialized; Init
		/// sets it to false.
		/// </summary>
		private bool disposed = true;

		/// <summary>
		/// In minutes; the SubmitTransactionTimeout app setting overrides the default of 30.
		/// </summary>
		private double transactionTimeout = 30;

		public LogSubmit2()
		{
		}

		public bool Init(string baseDir)
		{
			Trace.WriteLine("Init", _cat);

			disposed = false;


			stopEvent = new ManualResetEvent(false);

			if (!String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["SubmitTransactionTimeout"]))
			{
				transactionTimeout = double.Parse(System.Configuration.ConfigurationManager.AppSettings["SubmitTransactionTimeout"]);
			}
			Trace.WriteLine("Transaction timeout: " + transactionTimeout + " minutes", _cat);

			scopes = new List<TransactionScope>();

			return true;
		}

		public Dictionary<string, bool> Process(Dictionary<string, Envelope> envelopes, CSArchiving configuration)
		{
			Trace.WriteLine("Process", _cat);

			// Reset on each call; once Terminate sets it, failures in this call return null
			// instead of throwing.
			terminating = false;

			if (stopEvent.WaitOne(0, true))
			{
				Trace.WriteLine("Stop requested!", _cat);
				return null;
			}

			Dictionary<string, bool> result = new Dictionary<string, bool>(envelopes.Count);
			Hashtable transfer = new Hashtable();

			try
			{
				int entries = 0;
				foreach (string envelopeName in envelopes.Keys)
				{
					Envelope envelope = envelopes[envelopeName];

					// Envelopes not marked for archiving count as successful without being sent.
					if (!envelope.Archive)
					{
						Trace.WriteLine("Item will not be archived:" + envelopeName, _cat);
						result[envelopeName] = true;
						continue;
					}

					transfer.Add(envelopeName, envelope);
					entries += 1;
				}

				using (AdaCallContext context = AdaCallContext.Enter(false))
				{
					Agent agent = Agent.CreateInstance();
					
					DLE.Base.DataItem rare = new DLE.Base.DataItem(applicationID, tranTypeEmail);
					TransactionScope scope = null;
					bool retry;
					do
					{
						retry = false;
						if (stopEvent.WaitOne(0, true))
						{
							Trace.WriteLine("Stop requested!", _cat);
							return null;
						}

						try
						{
							Trace.WriteLine("Beginning transaction. Items: " + entries, _cat);
							// A new scope is created on each attempt, so a retry starts a fresh
							// transaction.
							scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.FromMinutes(transactionTimeout));
							// Registered so that Terminate can dispose it mid-transfer.
							lock (scopes)
							{
								scopes.Add(scope);
							}
							try
							{
								// Mono cannot serialize a Transaction (and has no DTC to carry it to the Store's
								// process), so a remote agent gets none and commits in its own transaction.
								AgentTransaction transaction = agent.BeginTransaction(rare, System.Runtime.Remoting.RemotingServices.IsTransparentProxy(agent) ? null : Transaction.Current);

								BinaryFormatter formatter = new BinaryFormatter();
								using (MemoryStream stream = new MemoryStream())
								{
									formatter.Serialize(stream, transfer);
									stream.Position = 0;

									int chunk;
									// Example: a 200000-byte stream gives chunk 81920 and reads of
									// 81920, 81920 and 36160 bytes. The last read is copied into a
									// 36160-byte array so the agent receives only real data.
									if (stream.Length > MAX_NON_LOH)
									{
										chunk = MAX_NON_LOH;
									}
									else
									{
										chunk = (int)stream.Length;
									}
									byte[] buffer = new byte[chunk];

									int read;
									while ((read = stream.Read(buffer, 0, chunk)) > 0)
									{
										if (read == chunk)
										{
											transaction.WriteObjectStream(buffer);
										}
										else
										{
											byte[] remain = new byte[read];
											Array.Copy(buffer, remain, read);
											transaction.WriteObjectStream(remain);
										}
									}
								}

								if (stopEvent.WaitOne(0, true))
								{
									Trace.WriteLine("Stop requested!", _cat);
									return null;
								}

								Trace.WriteLine("Commiting", _cat);

								// Transfer replaces transfer with the table the agent returns.
								// Only the keys in that table are marked true; archived envelopes
								// missing from it get no entry in result.
								if (transaction.Transfer(out transfer))
								{
									Trace.WriteLine("Transfer finished", _cat);
									foreach (DictionaryEntry entry in transfer)
									{
										result[entry.Key.ToString()] = true;
									}

									// Complete is called only after a successful transfer;
									// otherwise disposing the scope leaves the transaction
									// uncommitted.
									scope.Complete();
									Trace.WriteLine("Commited", _cat);
								}
								else
								{
									Trace.WriteLine("Error: Transfer failed", _cat);
									throw new LoggingException(LogError.SubmitFailed, new ApplicationException("Upload failed"));
								}
							}
							finally
							{
								lock (scopes)
								{
									scopes.Remove(scope);
								}
							}
						}
						catch (global::Store.Core.DataStoreCoreException dex)
						{
							// The code treats event log ID 3107 as a lock and retries; any other
							// ID is rethrown and then wrapped by the outer catch.
							if (dex.GetMessageEventLogID() == 3107)
							{
								Trace.WriteLine("Warning: Lock detected, retry required", _cat);
								retry = true;
							}
							else
							{
								Trace.WriteLine("Error: upload exception " + dex.Message, _cat);
								if (dex.InnerException != null)
								{
									throw dex.InnerException;
								}
								throw;
							}
						}
						catch (System.Runtime.Remoting.RemotingException rex)
						{
							Trace.WriteLine("warning: external .NET remoting error, retry required: " + rex.ToString(), _cat);
							// happens when service shuts down
							if (rex.StackTrace.Contains("System.Runtime.Remoting.Channels.Ipc.IpcPort.Connect"))
							{
								retry = true;
							}
							else
							{
								throw;
							}
						}
						finally
						{
							try
							{
								// Disposing may throw, for example after Terminate has already
								// disposed the scope; the exception is only traced so the retry or
								// the original exception proceeds.
								if (scope != null)
								{
									scope.Dispose();
									scope = null;
								}
							}
							catch (Exception ex)
							{
								Trace.WriteLine("Warning: Release exception 2:" + ex.ToString(), _cat);
							}
						}

						if (retry)
						{
							// Seeded with the thread id, giving a wait of 0 to 9999 ms; waiting on
							// stopEvent lets Terminate cut the wait short.
							Random r = new Random(Thread.CurrentThread.ManagedThreadId);
							int wait = r.Next(10000);

							Trace.WriteLine("Waiting for: " + wait + " msec", _cat);

							if (stopEvent.WaitOne(wait, true))
							{
								Trace.WriteLine("Stop requested!", _cat);
								return null;
							}
						}

					} while (retry);
				}
			}
			catch (LoggingException)
			{
				// After Terminate, errors caused by the torn-down scopes are reported as a null
				// result rather than thrown.
				if (!terminating)
				{
					throw;
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error: failed to submit. Message:" + ex.ToString(), _cat);
				if (!terminating)
				{
					throw new LoggingException(LogError.SubmitFailed, ex);
				}
				else
				{
					return null;
				}
			}

			Trace.WriteLine("Done", _cat);

			return result;
		}

		public void Terminate()
		{
			Trace.WriteLine("Terminate", _cat);

			terminating = true;

			if (stopEvent != null)
			{
				stopEvent.Set();
			}

			if (scopes == null)
			{
				return;
			}

			lock (scopes)
			{
				// Disposing another thread's scope ends its transaction; exceptions are ignored so
				// that every registered scope gets disposed.
				foreach (TransactionScope scope in scopes)
				{
					try
					{
						scope.Dispose();
					}
					catch
					{
					}
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool disposing)
		{
			// Repeated calls are harmless; the finalizer path passes false and leaves the event
			// alone.
			if (!disposed)
			{
				if (disposing)
				{
					if (stopEvent != null)
					{
						stopEvent.Close();
					}
				}
			}
			disposed = true;
		}

		~LogSubmit2()
		{
			Dispose(false);
		}



	}
}
