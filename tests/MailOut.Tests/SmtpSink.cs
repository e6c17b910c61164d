using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MailOut.Tests
{
	/// <summary>
	/// A small SMTP server on 127.0.0.1 for the tests: takes every mail (or refuses every DATA
	/// with 554 while Refuse is set) and keeps what it took.
	/// </summary>
	public class SmtpSink : IDisposable
	{
		public class Mail
		{
			public string From;
			public List<string> To = new List<string>();
			public string Data;
		}

		private readonly TcpListener listener;
		private readonly Thread thread;
		private volatile bool stopping;

		public readonly List<Mail> Received = new List<Mail>();
		public int Refused;
		public volatile bool Refuse;

		public SmtpSink()
		{
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			thread = new Thread(Run) { IsBackground = true };
			thread.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		private void Run()
		{
			while (!stopping)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Serve(client);
				}
				catch (Exception)
				{
				}
				finally
				{
					client.Close();
				}
			}
		}

		private void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			StreamReader reader = new StreamReader(stream, Encoding.ASCII);
			StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
			writer.WriteLine("220 sink ready");
			Mail mail = null;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
				switch (verb)
				{
					case "EHLO":
					case "HELO":
						writer.WriteLine("250 sink");
						break;
					case "MAIL":
						mail = new Mail { From = line.Substring(line.IndexOf(':') + 1).Trim() };
						writer.WriteLine("250 ok");
						break;
					case "RCPT":
						if (mail != null)
							mail.To.Add(line.Substring(line.IndexOf(':') + 1).Trim());
						writer.WriteLine("250 ok");
						break;
					case "DATA":
						writer.WriteLine("354 go on");
						StringBuilder data = new StringBuilder();
						while ((line = reader.ReadLine()) != null && line != ".")
							data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
						if (Refuse)
						{
							Interlocked.Increment(ref Refused);
							writer.WriteLine("554 refused by the test");
						}
						else
						{
							mail.Data = data.ToString();
							lock (Received)
								Received.Add(mail);
							writer.WriteLine("250 queued");
						}
						mail = null;
						break;
					case "QUIT":
						writer.WriteLine("221 bye");
						return;
					default:
						// RSET, NOOP and anything else.
						mail = verb == "RSET" ? null : mail;
						writer.WriteLine("250 ok");
						break;
				}
			}
		}

		public void Dispose()
		{
			stopping = true;
			listener.Stop();
		}
	}
}
