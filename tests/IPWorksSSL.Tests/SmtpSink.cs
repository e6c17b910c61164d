using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IPWorksSSL.Tests
{
	/// <summary>
	/// A small SMTP server on 127.0.0.1: keeps every mail it takes; refuses recipients listed in
	/// RefuseRecipient with 550.
	/// </summary>
	public class SmtpSink : IDisposable
	{
		public class Mail
		{
			public string From;
			public List<string> To = new List<string>();
			public byte[] Data;
		}

		private readonly TcpListener listener;
		private readonly Thread thread;
		private volatile bool stopping;
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		public readonly List<Mail> Received = new List<Mail>();
		public readonly List<string> Commands = new List<string>();
		public string RefuseRecipient;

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

		private static string ReadLine(Stream stream)
		{
			MemoryStream line = new MemoryStream();
			int x;
			while ((x = stream.ReadByte()) != -1)
			{
				if (x == '\n')
					break;
				line.WriteByte((byte)x);
			}
			if (x == -1 && line.Length == 0)
				return null;
			return Latin1.GetString(line.ToArray()).TrimEnd('\r');
		}

		private static void Write(Stream stream, string text)
		{
			byte[] data = Latin1.GetBytes(text + "\r\n");
			stream.Write(data, 0, data.Length);
		}

		private void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			Write(stream, "220 sink ready");
			Mail mail = null;
			string line;
			while ((line = ReadLine(stream)) != null)
			{
				lock (Commands)
					Commands.Add(line);
				string upper = line.ToUpperInvariant();
				if (upper.StartsWith("EHLO") || upper.StartsWith("HELO"))
					Write(stream, "250 sink");
				else if (upper.StartsWith("RSET"))
				{
					mail = null;
					Write(stream, "250 OK");
				}
				else if (upper.StartsWith("MAIL FROM:"))
				{
					mail = new Mail { From = line.Substring(10).Trim() };
					Write(stream, "250 OK");
				}
				else if (upper.StartsWith("RCPT TO:"))
				{
					string to = line.Substring(8).Trim();
					if (RefuseRecipient != null && to.Contains(RefuseRecipient))
						Write(stream, "550 no such user");
					else
					{
						mail.To.Add(to);
						Write(stream, "250 OK");
					}
				}
				else if (upper == "DATA")
				{
					Write(stream, "354 go ahead");
					MemoryStream data = new MemoryStream();
					while ((line = ReadLine(stream)) != null && line != ".")
					{
						byte[] bytes = Latin1.GetBytes((line.StartsWith("..") ? line.Substring(1) : line) + "\r\n");
						data.Write(bytes, 0, bytes.Length);
					}
					mail.Data = data.ToArray();
					lock (Received)
						Received.Add(mail);
					Write(stream, "250 queued");
				}
				else if (upper == "QUIT")
				{
					Write(stream, "221 bye");
					return;
				}
				else
					Write(stream, "502 not implemented");
			}
		}

		public void Dispose()
		{
			stopping = true;
			listener.Stop();
		}
	}
}
